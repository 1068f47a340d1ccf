using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valdetra.Common.Events;
using Valdetra.Common.Helpers;
using Valdetra.Common.Services;
using Valdetra.Common.Views;
using BriteVel.Common;
using BriteVel.Core.Validators;
using BriteVel.Views;

/// <summary>
/// The base view model for all activation related views
/// </summary>
internal class LicenseViewModelBase : Notifier
{
    private readonly RelayCommand closeContentCommand;
    protected readonly LicenseValidator Validator;
    protected readonly EventAggregator EventBus;
    protected readonly ViewRegistry Views;

    private readonly CancellationToken CancellationToken;
    private readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

    private bool isConnected;

    protected LicenseViewModelBase()
    {
        Validator = ServiceFactory.Get<LicenseValidator>();
        closeContentCommand = new RelayCommand(ExecuteActivation);
        Views = ServiceFactory.Get<ViewRegistry>();

        displayFeaturesCommand = new RelayCommand(DisplayLicenseFeatures);

        // Create a cancellation token source and use it. 
        CancellationToken = CancellationTokenSource.Token;

        EventBus = ServiceFactory.Get<EventAggregator>();
    }

    public virtual bool IsConnected
    {
        get { return isConnected; }
        protected set { isConnected = value; }
    }

    public virtual void OnActivated()
    {
    }

    public virtual void OnDeactivated()
    {
    }

    /// <summary>
    /// Run a task asynchronously.  Here we wrap the task sequence in an outer try..catch block
    /// so that we can catch and handle all exceptions that the runner throws.  The busy state
    /// is signalled before the task starts and cleared once it has finished.
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    protected async Task<bool> RunLicenseCheckAsync(Action action)
    {
        SendBusyState(true);

        // Task.Run executes the methods asynchronously on a separate thread. 
        var result = await Task.Run(() =>
        {
            try
            {
                action();

                return true;
            }
            catch (LmFloatingException ex)
            {
                SendError(ex.Message);
            }
            catch (LicenseManagerException ex)
            {
                SendError(ex.Message);
            }
            catch (Exception ex)
            {
                SendError(@"Internal error: " + ex.Message);
            }

            return false;
        }, CancellationToken);

        SendBusyState(false);

        return result;
    }

    internal virtual void OnRefresh()
    {
    }

    protected void SendStatus(string message)
    {
        EventBus.SendMessage(new MessageContent(message));
    }

    protected void SendBusyState(bool message, bool showCancel = false)
    {
        EventBus.SendMessage(new BusyIndicatorState(message, showCancel));
    }

    protected void SendError(string message, BinaryState state = BinaryState.Off)
    {
        if (!string.IsNullOrEmpty(message))
        {
            var messageEvent = new MessageBoxOptions();
            messageEvent.Message = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss") + @" : " + message;
            messageEvent.State = state;

            EventBus.SendMessage(messageEvent);
        }
    }

    /// <summary>
    /// Bound to the close command of the view; asks the dialog to close.
    /// </summary>
    /// <param name="obj"></param>
    protected virtual void ExecuteActivation(object obj)
    {
        EventBus.SendMessage<DialogPlaceholder>();
    }

    private readonly RelayCommand displayFeaturesCommand;

    private void DisplayLicenseFeatures(object obj)
    {
        var features = Validator.GetFeaturesFromFile();
        var view = new FeatureListView(features.Split(new[] { ',' }).ToList());

        view.Owner = Views.GetWindow<ActivationView>(); 
        
        view.ShowDialog();
    }

    public RelayCommand CloseCommand
    {
        get { return closeContentCommand; }
    }

    public RelayCommand DisplayFeaturesCommand
    {
        get { return displayFeaturesCommand; }
    }
}
