/*
 * Holds the license dialog's state and picks what it shows first: the activation method that fits
 * the validator's license type, or the license type list when several types and at least three
 * methods exist. After that it changes its content in response to event bus messages. Setting
 * CurrentActivationMethod goes through CurrentView, which shows and reloads the view and then sets
 * the license type list's visibility. The busy, message and progress handlers set bindable
 * properties that raise change notifications, and a DialogPlaceholder message closes the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Valdetra.Common.Events;
using Valdetra.Common.Helpers;
using Valdetra.Common.Services;
using BriteVel.Common;
using BriteVel.Core;
using BriteVel.Core.Validators;
using BriteVel.Views;
using Visibility = System.Windows.Visibility;

internal class LicenseDialogViewModel : Notifier,
    IListener<BusyIndicatorState>,
    IListener<MessageBoxOptions>,
    IListener<ViewChangeMessage>,
    IListener<DialogPlaceholder>,
    IListener<MessageContent>
{
    private static readonly string Infobar = "";
    private static readonly string Information = "";

    /// <summary>
    /// Closes the dialog; bound to the close command.
    /// </summary>
    private readonly RelayCommand closeContentCommand;

    /// <summary>
    /// Called to close the view
    /// </summary>
    private readonly Action closeMainWindow;

    /// <summary>
    /// The license type view, where one can select the activation method (e.g. standalone, float, cloud etc.)
    /// </summary>
    private readonly LicenseTypeView licenseTypeView;

    /// <summary>
    /// The currently selected activation method
    /// </summary>
    private LicenseMethod currentActivationMethod;

    /// <summary>
    /// Current view in the content control
    /// </summary>
    private LicenseViewBase currentView;

    /// <summary>
    /// Busy status of current view - toggles the spinner
    /// </summary>
    private bool isBusy;

    /// <summary>
    /// Controls the visibility of the error panel
    /// </summary>
    private Visibility errorPanelVisibility;

    /// <summary>
    /// Controls the visibility of the license type selection
    /// </summary>
    private Visibility licenseTypeVisibility;

    private string messageText;
    private string progressText;
    private bool canCancel;
    private string messageIcon;

    private List<LicenseMethod> activationMethods;
    private readonly RelayCommand changeLicenseTypeCommand;
    private readonly RelayCommand cancelCommand;
    private string title;
    private readonly string productVersion;

    /// <summary>
    /// The constructor registers with the event aggregator and stores the close callback before it
    /// chooses the start view. Messages raised while that view activates therefore reach the
    /// handlers below.
    /// </summary>
    public LicenseDialogViewModel(Action closeMainWindow)
    {
        messageIcon = Information;

        errorPanelVisibility = Visibility.Collapsed;

        var validator = ServiceFactory.Get<LicenseValidator>();

        var mainExecutable = Paths.MainExecutable;

        // When the main executable is missing, the validator's default version is used. Version
        // reads this same field, so the check below prefixes whichever value was chosen. For
        // example, "1.2.3" becomes "Version: 1.2.3".
        if (File.Exists(mainExecutable))
            productVersion = FileVersionInfo.GetVersionInfo(mainExecutable).ProductVersion;
        else
            productVersion = validator.DefaultProductVersion.ToString();

        if (!string.IsNullOrEmpty(Version))
        {
            productVersion = @"Version: " + Version;
        }

        // Floating titles show MajorVersion plus one. For example, a MajorVersion of 4 produces
        // "<ProductName> - Floating License Version: 5". Title raises no change notification, so
        // it has to be set here before binding.
        Title = validator.IsFloating
            ? string.Format("{0} - Floating License Version: {1}", LicenseInformation.ProductName,
                validator.MajorVersion + 1)
            : LicenseInformation.ProductName;

        // The list is materialised once, because Count and First are used repeatedly below and in
        // the message handlers. First throws on an empty list.
        ActivationMethods = validator.GetActivationMethods().ToList();

        ProgressText = Defaults.ProgressText;

        ServiceFactory.Get<EventAggregator>().Register(this);

        this.closeMainWindow = closeMainWindow;

        licenseTypeView = new LicenseTypeView();

        var licenseTypes = validator.GetLicenseTypes();

        switch (licenseTypes)
        {
            case LicenseTypes.Both:
                // With two methods, the first is selected directly and its setter hides the type
                // list. With three or more, the user chooses from the list.
                if (ActivationMethods.Count < 3)
                    CurrentActivationMethod = ActivationMethods.First();
                else
                    CurrentView = licenseTypeView;

                break;
            default:
                // SingleOrDefault throws if two methods share the license type. When no method
                // matches, the first method is used.
                var activationMethod = ActivationMethods.SingleOrDefault(p => p.LicenseType == licenseTypes) 
                    ?? ActivationMethods.First();

                CurrentActivationMethod = activationMethod;
                break;
        }

        closeContentCommand = new RelayCommand(CloseWindow);
        changeLicenseTypeCommand = new RelayCommand(SendChangeLicenseTypeView);
        cancelCommand = new RelayCommand(Cancel);
    }

    /// <summary>
    /// Unlike a ShowLicenseTypes message, this command always shows the type list, whatever the
    /// method count.
    /// </summary>
    private void SendChangeLicenseTypeView(object obj)
    {
        CurrentView = licenseTypeView;
    }

    private void CloseWindow(object obj)
    {
        closeMainWindow();
    }

    /// <summary>
    /// Lets the current view's model stop its work and hides the spinner and error panel.
    /// </summary>
    /// <param name="obj"></param>
    private void Cancel(object obj)
    {
        // OnDeactivated gives the active view's model the chance to stop its work. Nothing is
        // called when there is no view or no view model.
        var view = CurrentView;

        if (view != null)
        {
            var viewModel = view.ViewModel;

            if (viewModel != null)
                viewModel.OnDeactivated();
        }

        // The spinner and error panel are reset here directly, without waiting for a
        // BusyIndicatorState message from the view model.
        IsBusy = false;
        ErrorPanelVisibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The activation methods available for this product
    /// </summary>
    public List<LicenseMethod> ActivationMethods
    {
        get { return activationMethods; }
        set { activationMethods = value; }
    }

    /// <summary>
    /// Shows the view of the selected activation method.
    /// With fewer than three activation methods the license type selection is hidden.
    /// </summary>
    public LicenseMethod CurrentActivationMethod
    {
        get { return currentActivationMethod; }
        set
        {
            // The field is stored before the null check, so null clears the selection but leaves
            // the current view and panels unchanged.
            currentActivationMethod = value;

            if (currentActivationMethod != null)
            {
                ErrorPanelVisibility = Visibility.Collapsed;

                OnPropertyChanged("CurrentActivationMethod");

                // The CurrentView setter shows and reloads the view before Activate runs on the
                // method.
                CurrentView = currentActivationMethod.View;

                currentActivationMethod.Activate();

                // This overrides the IsConnected-based visibility that the CurrentView setter has
                // just applied, so with fewer than three methods the list stays hidden.
                if (ActivationMethods.Count < 3)
                    LicenseTypeVisibility = Visibility.Collapsed;
            }
        }
    }

    public bool IsBusy
    {
        get { return isBusy; }
        set
        {
            isBusy = value;
            OnPropertyChanged("IsBusy");
        }
    }

    /// <summary>
    /// Error panel visibility - used to show/hide the error panel
    /// </summary>
    public Visibility ErrorPanelVisibility
    {
        get { return errorPanelVisibility; }
        set
        {
            errorPanelVisibility = value;
            OnPropertyChanged("ErrorPanelVisibility");
        }
    }

    /// <summary>
    /// License Type Visibility - used to show/hide the license types list
    /// </summary>
    public Visibility LicenseTypeVisibility
    {
        get { return licenseTypeVisibility; }
        set
        {
            licenseTypeVisibility = value;
            OnPropertyChanged("LicenseTypeVisibility");
        }
    }

    /// <summary>
    /// Activation message.  New messages are appended on a new line.
    /// </summary>
    public string MessageText
    {
        set
        {
            // Messages accumulate. Setting "A" and then "B" gives "A" + NewLine + "B". Once the
            // text is non-empty, this setter cannot clear it, and assigning an empty string adds a
            // blank line.
            if (string.IsNullOrEmpty(messageText))
                messageText = value;
            else
                messageText = messageText + Environment.NewLine + value;

            OnPropertyChanged("MessageText");
        }
        get { return messageText; }
    }

    public string ProgressText
    {
        set
        {
            progressText = value;
            OnPropertyChanged("ProgressText");
        }
        get { return progressText; }
    }

    public bool CanCancel
    {
        get { return canCancel; }
        set
        {
            canCancel = value;
            OnPropertyChanged("CanCancel");
        }
    }

    public string MessageIcon
    {
        set
        {
            messageIcon = value;
            OnPropertyChanged("MessageIcon");
        }
        get { return messageIcon; }
    }

    /// <summary>
    /// The setter raises no PropertyChanged, so a change after binding is not shown.
    /// </summary>
    public string Title
    {
        get { return title; }
        set { title = value; }
    }

    /// <summary>
    /// Version has no separate backing field, so during construction it returns the raw version
    /// that the prefix check reads.
    /// </summary>
    public string Version
    {
        get { return productVersion; }
    }

    public RelayCommand CloseCommand
    {
        get { return closeContentCommand; }
    }

    public RelayCommand ChangeLicenseTypeCommand
    {
        get { return changeLicenseTypeCommand; }
    }

    public RelayCommand CancelCommand
    {
        get { return cancelCommand; }
    }

    /// <summary>
    /// View shown in the content control
    /// </summary>
    public LicenseViewBase CurrentView
    {
        set
        {
            // The view is shown and reloaded before bindings are notified, so it displays
            // refreshed data when it appears.
            currentView = value;

            if (currentView != null)
                currentView.Show();

            if (currentView != null)
                currentView.Reload();

            OnPropertyChanged("CurrentView");

            // The type list view hides the separate list and the error panel and stops here. For
            // any other view, the list is visible only while its view model reports no connection.
            if (currentView == licenseTypeView)
            {
                LicenseTypeVisibility = Visibility.Collapsed;
                ErrorPanelVisibility = Visibility.Collapsed;
                return;
            }

            LicenseTypeVisibility = currentView.ViewModel.IsConnected ? Visibility.Collapsed : Visibility.Visible;
        }
        get { return currentView; }
    }

    /// <summary>
    /// Each busy change resets the progress text to the default. The error panel is hidden while
    /// busy and becomes visible whenever busy ends.
    /// </summary>
    public void Handle(BusyIndicatorState arg)
    {
        CanCancel = arg.CanCancel;
        IsBusy = arg.IsBusy;

        ProgressText = Defaults.ProgressText;

        ErrorPanelVisibility = IsBusy ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Each message is appended to the existing text and shows the error panel. Off and On select
    /// the icon, and any other state keeps the previous icon.
    /// </summary>
    public void Handle(MessageBoxOptions message)
    {
        MessageText = message.Message;

        ErrorPanelVisibility = Visibility.Visible;

        if (message.State == BinaryState.Off)
        {
            MessageIcon = Infobar;
            return;
        }

        if (message.State == BinaryState.On)
            MessageIcon = Information;
    }

    /// <summary>
    /// Changes to the license type view, to the requested activation method or to the requested view
    /// </summary>
    /// <param name="message"></param>
    public void Handle(ViewChangeMessage message)
    {
        // With fewer than three methods, the first method is shown instead of the type list, which
        // matches the constructor's choice.
        if (message.ShowLicenseTypes)
        {
            if (ActivationMethods.Count < 3)
            {
                CurrentActivationMethod = ActivationMethods.First();
                return;
            }

            CurrentView = licenseTypeView;
            LicenseTypeVisibility = Visibility.Collapsed;
            return;
        }

        // MethodName takes priority over View. An unknown name is ignored, and duplicate names
        // make SingleOrDefault throw.
        if (message.MethodName != null)
        {
            var activationMethod = ActivationMethods.SingleOrDefault(p => p.Name == message.MethodName);

            if (activationMethod != null)
                CurrentActivationMethod = activationMethod;
        }
        else if (message.View != null)
        {
            CurrentView = message.View;
        }
        else
        {
            // With neither a name nor a view given, the current method is assigned to itself. This
            // re-runs the setter, which shows, reloads and activates its view again. If no method
            // is selected, nothing changes.
            CurrentActivationMethod = CurrentActivationMethod;
        }
    }

    /// <summary>
    /// LicenseViewModelBase.ExecuteActivation sends this message when a view's close command runs.
    /// </summary>
    public void Handle(DialogPlaceholder message)
    {
        closeMainWindow();
    }

    public void Handle(MessageContent arg)
    {
        // A null or empty message restores the default progress text.
        ProgressText = string.IsNullOrEmpty(arg.Message) ? Defaults.ProgressText : arg.Message;
    }
}
