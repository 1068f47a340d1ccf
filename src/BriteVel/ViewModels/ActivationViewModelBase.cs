/*
 * Shared base for the activation dialog's per-license-type view models. The constructor resolves
 * the license validator, event aggregator and view manager from ServiceFactory once, and the class
 * reaches the dialog shell only by sending events through the aggregator. RunAsync wraps a license
 * operation in a busy and idle event pair, runs it on a worker thread and turns exceptions into
 * timestamped messages. Subclasses override Validate, LoadParameters, Cancel and OnClose, which
 * the shell calls when their view is shown or closed. A process helper counts running suite
 * modules and ends processes this one started.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Valdetra.Common.Events;
using Valdetra.Common.Helpers;
using Valdetra.Common.Properties;
using Valdetra.Common.Services;
using Valdetra.Common.Views;
using BriteVel.Common;
using BriteVel.Core.Validators;
using BriteVel.Events;
using BriteVel.Services;
using BriteVel.Views;


namespace BriteVel.ViewModels
{
    internal class ActivationViewModelBase : Notifier
    {
        protected readonly BaseValdetraLicenseValidator LicenseValidator;
        protected readonly EventAggregator EventAggregator;
        protected readonly ViewManagerService ViewManager;

        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();
        private readonly CancellationToken cancellationToken;

        public virtual bool IsConnected { get; protected set; }
        public RelayCommand CloseCommand { get; }

        public RelayCommand DisplayFeaturesCommand { get; }

        protected ActivationViewModelBase()
        {
            LicenseValidator = ServiceFactory.Get<BaseValdetraLicenseValidator>();
            EventAggregator = ServiceFactory.Get<EventAggregator>();
            ViewManager = ServiceFactory.Get<ViewManagerService>();
            cancellationToken = tokenSource.Token;
            
            CloseCommand = new RelayCommand(OnClose);
            DisplayFeaturesCommand = new RelayCommand(OnDisplayFeatures);
        }

        public virtual void Validate()
        {
        }

        public virtual void LoadParameters()
        {

        }

        /// <summary>
        /// Returns true only when the action finishes without throwing. Any exception becomes a
        /// message and a false result, so callers never see it propagate.
        /// </summary>
        protected async Task<bool> RunAsync(Action action)
        {
            // Busy is sent before the work and idle after it on every path, because exceptions are
            // caught inside the task. canCancel stays false here.
            SetBusyStatus(true);

            // The action runs on a thread-pool thread, not the UI thread, and reports back through
            // OnMessage and OnProgress.
            bool result = await Task.Run(() =>
            {
                try
                {
                    action.Invoke();
                    return true;
                }
                catch (LmFloatingException e)
                {
                    OnMessage(e.Message);
                }
                catch (LicenseManagerException lex)
                {
                    OnMessage(lex.Message);
                }
                catch (Exception ex)
                {
                    OnMessage("Unexpected Error: " + ex.Message);
                }

                return false;
            }, cancellationToken);

            SetBusyStatus(false);

            return result;
        }

        internal virtual void Cancel()
        {
            
        }

        #region Events

        protected void OnProgress(string message)
        {
            EventAggregator.SendMessage(new ActivationViewProgressEvent(message));
        }

        protected void SetBusyStatus(bool isBusy, bool canCancel = false)
        {
            EventAggregator.SendMessage(new ActivationViewMessageBusyEvent(isBusy, canCancel));
        }

        /// <summary>
        /// Null or empty messages are dropped. Others get the local time as a prefix, so "Failed"
        /// sent at 14:05:09 becomes "14:05:09-Failed". The icon defaults to Error.
        /// </summary>
        protected virtual void OnMessage(string message, MessageIcon icon = MessageIcon.Error)
        {
            if (!string.IsNullOrEmpty(message))
            {
                EventAggregator.SendMessage(new ActivationViewMessageEvent
                {
                    Message = DateTime.Now.ToString("HH:mm:ss") + "-" + message,
                    Icon = icon
                });
            }
        }

        protected virtual void OnClose(object obj)
        {
            EventAggregator.SendMessage<ActivationViewCloseEvent>();
        }

        private void OnDisplayFeatures(object obj)
        {
            // GetFeatureNames returns one newline-separated string, and each line becomes one list
            // entry, so a trailing newline adds an empty last item. The list opens modally, owned
            // by the activation window, and blocks until it is closed.
            var featureListView = new FeatureListView(LicenseValidator.GetFeatureNames().Split('\n').ToList())
            {
                Owner = ViewManager.GetWindow<ActivationView>()
            };

            featureListView.ShowDialog();
        }

        /// <summary>
        /// Returns the number of running terrain.exe, Location.exe and survey.exe apps
        /// </summary>
        /// <returns></returns>
        public int FindActiveRoadEngModules()
        {
            // Adds up the matching process counts for all three names, and includes the current
            // process if its name matches.
            int keyfileInUseCount = 0;

            // determine if any modules are active
            string[] processNames = new string[] { "Location", "Terrain", "survey" };

            foreach (string procName in processNames)
            {
                Process[] processes = Process.GetProcessesByName(procName);

                // Child processes of this process are ended only when a name has more than one
                // running instance, once for each instance other than this one.
                if(processes.Length > 1)
                {
                    using Process thisProcess = Process.GetCurrentProcess();
                    foreach (Process process in processes)
                    {
                        if (thisProcess.Id != process.Id)
                        {
                            KillProcessesSpawnedBy((uint)thisProcess.Id);
                        }
                    }
                }

                foreach (Process process in processes)
                    process.Dispose();

                keyfileInUseCount += processes.Length;
            }

            return keyfileInUseCount;
        }

        /// <summary>
        /// Kill all the subprocesses
        /// </summary>
        /// <param name="parentProcessId"></param>
        /// <returns></returns>
        private static int KillProcessesSpawnedBy(uint parentProcessId)
        {
            int killedCount = 0;

            // NOTE: Process Ids are reused!
            string query = $"SELECT * FROM Win32_Process WHERE ParentProcessId={parentProcessId}";

            // WMI lists every Win32_Process whose ParentProcessId equals the given id, so a match
            // may have been started by an earlier process that held the same id. Such a match
            // started before the parent and is left running.
            using ManagementObjectSearcher search = new ManagementObjectSearcher(query);
            using ManagementObjectCollection moc = search.Get();
            using Process parent = Process.GetProcessById((int)parentProcessId);
            using Process current = Process.GetCurrentProcess();

            if (moc.Count > 0)
            {
                foreach (ManagementObject mo in moc)
                {
                    // WMI reports ProcessId as a uint. The current process is skipped so it never
                    // ends itself. A process that has exited in the meantime is passed over.
                    uint processId = (uint)mo["ProcessId"];
                    if ((int)processId != current.Id)
                    {
                        try
                        {
                            using Process process = Process.GetProcessById((int)processId);
                            if (process.StartTime < parent.StartTime)
                                continue;

                            process.Kill();
                            killedCount++;
                        }
                        catch (ArgumentException) { }
                        catch (InvalidOperationException) { }
                        catch (Win32Exception) { }
                    }
                }
            }

            return killedCount;
        }

        #endregion
    }
}
