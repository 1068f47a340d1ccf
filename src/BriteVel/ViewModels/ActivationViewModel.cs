/*
 * Shell view model for the activation dialog: it owns the chosen activation method, the view
 * shown, and the shared busy, progress, message and error-panel state. Child view models never
 * reference it; they send events through the aggregator, and the Handle methods here turn those
 * into bindable property changes. The constructor reads the product version and title, registers
 * as a listener and picks a starting method from the stored license type. If several methods exist
 * and no type is stored, it shows the type-selection view instead. Setting CurrentActivationMethod
 * drives CurrentView, whose setter loads and validates the new view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Valdetra.Common.Events;
using Valdetra.Common.Helpers;
using Valdetra.Common.Properties;
using Valdetra.Common.Services;
using BriteVel.Core;
using BriteVel.Core.Methods;
using BriteVel.Core.Validators;
using BriteVel.Events;
using BriteVel.Views;


namespace BriteVel.ViewModels
{
    internal class ActivationViewModel : Notifier, IListener<ActivationViewMessageBusyEvent>, IListener<ActivationViewMessageEvent>,
        IListener<ActivationViewRefreshEvent>, IListener<ActivationViewCloseEvent>, IListener<ActivationViewProgressEvent>, IListener<ActivationViewDisplayMessageEvent>
    {
        private readonly LicenseTypeView licenseTypeView;
        private ActivationMethod currentActivationMethod;
        private ActivationViewBase currentView;
        private string messageText;
        private string progressText;
        private Visibility licenseTypeVisibility;
        private readonly Action closeAction;
        private bool isBusy;
        private bool canCancel;
        private static readonly string WarningIconUrl = "/Valdetra.Common;component/Resources/Warning2.png";
        private static readonly string CheckIconUrl = "/Valdetra.Common;component/Resources/Check.png";
        /// <summary>
        /// The message icon starts as the check image until a message event changes it.
        /// </summary>
        private string messageIcon = CheckIconUrl;
        private Visibility errorPanelVisibility = Visibility.Collapsed;

        public List<ActivationMethod> ActivationMethods { get; set; }

        public ActivationMethod CurrentActivationMethod
        {
            get => currentActivationMethod;

            // A null value is only stored and leaves the view unchanged. A non-null value hides
            // the error panel, lets the method build its view and shows it. Assigning the same
            // method again rebuilds and revalidates its view.
            set
            {
                currentActivationMethod = value;

                if (currentActivationMethod != null)
                {
                    ErrorPanelVisibility = Visibility.Collapsed;
                    currentActivationMethod.InitView();

                    CurrentView = currentActivationMethod.View;
                    OnPropertyChanged();
                    // With a single method there is nothing to switch to, so the selector is
                    // hidden. This overrides what the CurrentView setter just decided.
                    if (ActivationMethods.Count < 2)
                    {
                        LicenseTypeVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        public ActivationViewBase CurrentView
        {
            get { return currentView; }
            set
            {
                currentView = value;
                // LoadParameters runs before Validate so validation sees the loaded values. Both
                // are skipped for a null view.
                currentView?.LoadParameters();
                currentView?.Validate();
                OnPropertyChanged();

                // The type-selection view hides its own switch button and the error panel. Any
                // other view shows the switch button only while its model is not connected, which
                // needs a non-null view with a Model.
                if (Equals(currentView, licenseTypeView))
                {
                    LicenseTypeVisibility = Visibility.Collapsed;
                    ErrorPanelVisibility = Visibility.Collapsed;

                }
                else
                {
                    LicenseTypeVisibility = currentView.Model.IsConnected ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        public bool IsBusy { get => isBusy; set { isBusy = value; OnPropertyChanged(); } }

        public Visibility ErrorPanelVisibility { get => errorPanelVisibility; set { errorPanelVisibility = value; OnPropertyChanged(); } }

        public Visibility LicenseTypeVisibility { get => licenseTypeVisibility; set { licenseTypeVisibility = value; OnPropertyChanged(); } }

        public string MessageText
        {
            get { return messageText; }
            // The setter appends rather than replaces: each value goes on a new line after the
            // existing text, so "A" then "B" yields "A", a newline, then "B". Nothing in this
            // class clears the text.
            set
            {
                if (string.IsNullOrEmpty(messageText))
                {
                    messageText = value;
                }
                else
                {
                    messageText = messageText + Environment.NewLine + value;
                }

                OnPropertyChanged();
            }
        }

        public string ProgressText
        {
            get { return progressText; }
            set
            {
                progressText = value;
                OnPropertyChanged();
            }
        }

        public bool CanCancel { get => canCancel; set { canCancel = value; OnPropertyChanged(); } }

        public string MessageIcon { get => messageIcon; set { messageIcon = value;OnPropertyChanged(); } }

        public string Title { get; set; }

        public string Version { get; }

        public RelayCommand CloseCommand { get; }

        public RelayCommand ChangeLicenseTypeCommand { get; }

        public RelayCommand CancelCommand { get; }

        public ActivationViewModel(Action closeAction)
        {
            {
                var validator = ServiceFactory.Get<BaseValdetraLicenseValidator>();
                // The version comes from Terrain.exe in this assembly's folder when that file
                // exists. Otherwise it comes from the validator's default.
                var location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Terrain.exe";
                if (File.Exists(location))
                {
                    var versionInfo = FileVersionInfo.GetVersionInfo(location);
                    Version = versionInfo.ProductVersion;
                }
                else
                {
                    Version = validator.DefaultProductVersion.ToString();
                }

                // Formatting into the resource pattern is skipped when no version text was found.
                if (!string.IsNullOrEmpty(Version))
                {
                    Version = string.Format(Resources.AppVersion, Version);
                }

                // Server licenses show Id + 1 in the title, so Id 0 appears as [1].
                Title = validator.IsServerLicense ? $"{Resources.DialogTitle} [{validator.Id + 1}]" : Resources.DialogTitle;

                ProgressText = Resources.PleaseWaitProgress;
                this.closeAction = closeAction;

                ActivationMethods = validator.ActivationMethods.Methods;

                // Registration comes before the first view is chosen, so messages sent by a
                // child's Validate during construction already reach this instance.
                ServiceFactory.Get<EventAggregator>().AddListener(this);

                // Created before the initial selection because the CurrentView setter compares
                // against it.
                licenseTypeView = new LicenseTypeView();

                var licenseType = validator.QlmLicenseType;

                if (licenseType != LicenseTypes.NotDefined)
                {
                    // A stored type with no matching method falls back to the first method.
                    // SingleOrDefault throws if two methods share a type, and First throws on an
                    // empty list.
                    CurrentActivationMethod = ActivationMethods.SingleOrDefault(m => m.LicenseType == licenseType) ?? ActivationMethods.First();
                }
                else
                {
                    if (ActivationMethods.Count < 2)
                    {
                        CurrentActivationMethod = ActivationMethods.First();
                    }
                    else
                    {
                        CurrentView = licenseTypeView;
                    }
                }
            }

            CloseCommand = new RelayCommand(OnClose);
            ChangeLicenseTypeCommand = new RelayCommand(OnChangeLicenseType);
            CancelCommand = new RelayCommand(OnCancelCommand);
        }

        private void OnChangeLicenseType(object obj)
        {
            CurrentView = licenseTypeView;
        }

        private void OnClose(object obj)
        {
            closeAction.Invoke();
        }

        private void OnCancelCommand(object obj)
        {
            // Asks the current child model to stop its work, then clears the busy state and error
            // panel locally without waiting for an idle event.
            CurrentView?.Model?.Cancel();
            IsBusy = false;
            ErrorPanelVisibility = Visibility.Collapsed;
        }

        #region Events

        /// <summary>
        /// Busy hides the error panel and idle shows it. The progress text resets to the default
        /// each time, so text from an earlier run is not shown.
        /// </summary>
        public void Handle(ActivationViewMessageBusyEvent arg)
        {
            CanCancel = arg.CanCancel;
            IsBusy = arg.IsBusy;
            ProgressText = Resources.PleaseWaitProgress;
            ErrorPanelVisibility = IsBusy ? Visibility.Collapsed : Visibility.Visible;
        }

        public void Handle(ActivationViewMessageEvent message)
        {
            string displayMessage = message.Message;
            string valdetraUrl = "activation-host.example/qlmwebservice/QlmService.asmx";
            // The web service address inside a message is replaced with a neutral label before
            // display.
            if (displayMessage.Contains(valdetraUrl))
            {
                displayMessage = displayMessage.Replace(valdetraUrl, "CloudActivationHost");
            }
            MessageText = displayMessage;

            ErrorPanelVisibility = Visibility.Visible;

            // Icons other than Error and Success leave the previous icon in place.
            switch (message.Icon)
            {
                case BriteVel.Events.MessageIcon.Error:
                    MessageIcon = WarningIconUrl;
                    break;
                case BriteVel.Events.MessageIcon.Success:
                    MessageIcon = CheckIconUrl;
                    break;
            }
        }

        public void Handle(ActivationViewRefreshEvent message)
        {
            // Three requests are checked in turn: return to type selection, switch to a method by
            // its exact runtime type, or show a given view. With none of them set, the current
            // method is reassigned to rebuild its view.
            if (message.ChangeToLicenseTypeView)
            {
                if (ActivationMethods.Count < 2)
                {
                    CurrentActivationMethod = ActivationMethods.First();
                }
                else
                {
                    CurrentView = licenseTypeView;
                    // The selector stays hidden while the type-selection view is shown.
                    LicenseTypeVisibility = Visibility.Collapsed;
                }

                return;
            }

            if (message.ChangeToActivationType != null)
            {
                var activationMethod = ActivationMethods.SingleOrDefault(a => a.GetType() == message.ChangeToActivationType);
                // If no method has that exact type, the event is ignored.
                if (activationMethod != null)
                {
                    CurrentActivationMethod = activationMethod;
                    return;
                }

            }
            else
            {
                if (message.ChangeToView != null)
                {
                    CurrentView = message.ChangeToView;
                }
                else
                {
                    CurrentActivationMethod = CurrentActivationMethod;
                }
            }
        }

        public void Handle(ActivationViewDisplayMessageEvent message)
        {
            if (message.DisplayMessage)
            {
                ErrorPanelVisibility = Visibility.Visible;
            }
            else
            {
                ErrorPanelVisibility = Visibility.Collapsed;
            }

        }

        public void Handle(ActivationViewCloseEvent message)
        {
            closeAction.Invoke();
        }

        public void Handle(ActivationViewProgressEvent arg)
        {
            // An empty progress message restores the default wait text.
            ProgressText = string.IsNullOrEmpty(arg.Message) ? Resources.PleaseWaitProgress : arg.Message;
        }

        #endregion
    }
}
