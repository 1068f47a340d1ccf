/*
 * Runs the floating network licence screen. It lists stored and discovered licence servers, lets
 * the user pick one, and connects, borrows, returns or releases a licence through the shared
 * LicenseValidator.FloatingLicense object. Validate rebuilds LicenseList from stored entries and
 * revalidates, ScanNetwork merges servers found by a LicenseDiscovery into the same list and saves
 * it, and selecting an entry copies its host and port into the display fields. The IsConnected
 * setter alone recomputes every button visibility, the status icon and text, and command states,
 * so each action ends by setting it before raising ActivationViewRefreshEvent.
 */
using Valdetra.Common.Helpers;
using Valdetra.Common.Properties;
using BriteVel.Common;
using BriteVel.Core.Validators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BriteVel.ViewModels
{
    using Core;
    using Events;
    using Models;
    using System.Threading.Tasks;
    using Views;

    internal class NetworkActivationViewModel : ActivationViewModelBase
    {
        private bool isConnected;
        private bool isDisconnectVisible;
        private bool isReturnLicenseVisible;
        private bool isBorrowLicenseVisible;
        private string imageSource;
        private string statusText;
        /// <summary>
        /// Starts Collapsed and is set to Hidden whenever a licence is selected, so in this class
        /// the support period area never becomes visible, though Hidden still keeps its layout
        /// space.
        /// </summary>
        public Visibility SupportPeriodVisibility
        {
            get
            {
                return supportPeriodVisibility;
            }

            set
            {
                supportPeriodVisibility = value;
                OnPropertyChanged(nameof(SupportPeriodVisibility));
            }
        }

        /// <summary>
        /// Every set recomputes the dependent flags. Connect and Disconnect are opposites, Return
        /// follows the floating licence's pending-return state, and Borrow needs a connection with
        /// no pending return. For example, connected with no pending return shows Disconnect and
        /// Borrow, while disconnected with a pending return shows Connect and Return.
        /// </summary>
        public override bool IsConnected
        {
            get => isConnected;
            protected set
            {
                isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
                // Reads LicenseValidator.FloatingLicense, so this property must not be set while
                // that object is null.
                IsReturnLicenseVisible = LicenseValidator.FloatingLicense.NeedsToReturnLicense;
                IsDisconnectVisible = IsConnected;
                IsConnectVisible = !IsConnected;
                IsBorrowLicenseVisible = !IsReturnLicenseVisible && IsConnected;
                if (isConnected)
                {
                    ImageSource = "/Valdetra.Common;component/Resources/Check.png";
                    StatusText = "You are connected";
                }
                else
                {
                    ImageSource = "/Valdetra.Common;component/Resources/Disconnect.png";
                    StatusText = "You are Offline";
                }
                // Re-queries every command's CanExecute and notifies ConnectCommand directly,
                // because CanConnect depends on IsConnected.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                this.ConnectCommand.OnCanExecuteChanged();
            }
        }

        public bool IsDisconnectVisible
        {
            get => isDisconnectVisible;
            set
            {
                isDisconnectVisible = value;
                OnPropertyChanged(nameof(IsDisconnectVisible));
            }
        }

        /// <summary>
        /// Starts true so the Connect button shows before IsConnected is first set.
        /// </summary>
        private bool isConnectVisible = true;
        public bool IsConnectVisible
        {
            get => isConnectVisible;
            set
            {
                isConnectVisible = value;
                OnPropertyChanged(nameof(IsConnectVisible));
            }
        }

        public bool IsBorrowLicenseVisible
        {
            get => isBorrowLicenseVisible;
            set
            {
                isBorrowLicenseVisible = value;
                OnPropertyChanged(nameof(IsBorrowLicenseVisible));
            }
        }

        public bool IsReturnLicenseVisible
        {
            get => isReturnLicenseVisible;
            set
            {
                isReturnLicenseVisible = value;
                OnPropertyChanged(nameof(IsReturnLicenseVisible));
            }
        }

        private string errorMsg;
        private string selectedIpAddress;
        private string selectedLicenseName;
        private string selectedPort;
        private string supportPeriod;
        private Visibility supportPeriodVisibility = Visibility.Collapsed;
        private NetworkLicense selectedLicense;
        /// <summary>
        /// Any set, including null, raises the change and then refreshes the host and port fields.
        /// A null selection leaves the previous host and port on screen, which is why deleting the
        /// last entry blanks them itself.
        /// </summary>
        public NetworkLicense SelectedLicense
        {
            get => this.selectedLicense;
            set
            {
                this.selectedLicense = value;
                OnPropertyChanged(nameof(SelectedLicense));
                OnChangeNetworkLicense();
            }
        }

        /// <summary>
        /// Persisted through SaveStoredLicenses after a scan or an add. Scanning treats name, host
        /// and port together as the duplicate test, while adding by hand compares the name only.
        /// </summary>
        public ThreadSafeObservableCollection<NetworkLicense> LicenseList { get; } = new ThreadSafeObservableCollection<NetworkLicense>();

        public string ErrorMessage
        {
            get => this.errorMsg;
            set
            {
                this.errorMsg = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public string ImageSource
        {
            get => this.imageSource;
            set
            {
                this.imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        public string StatusText
        {
            get => this.statusText;
            set
            {
                this.statusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }

        public string SelectedIpAddress
        {
            get => this.selectedIpAddress;
            set
            {
                this.selectedIpAddress = value;
                OnPropertyChanged(nameof(SelectedIpAddress));
            }
        }

        public string SelectedPort
        {
            get => this.selectedPort;
            set
            {
                this.selectedPort = value;
                OnPropertyChanged(nameof(SelectedPort));
            }
        }

        public string SelectedLicenseName
        {
            get => this.selectedLicenseName;
            set
            {
                this.selectedLicenseName = value;
                OnPropertyChanged(nameof(SelectedLicenseName));
            }
        }

        public string SupportPeriod
        {
            get => this.supportPeriod;
            set
            {
                this.supportPeriod = value;
                OnPropertyChanged(nameof(SupportPeriod));
            }
        }

        public RelayCommand ConnectCommand { get; }
        public RelayCommand DisconnectCommand { get; }
        public RelayCommand BorrowLicenseCommand { get; }
        public RelayCommand ReturnLicenseCommand { get; }
        public RelayCommand ScanCommand { get; }
        public RelayCommand DeleteStoredLicenseCommand { get; }
        public RelayCommand AddNewLicenseCommand { get; }

        /// <summary>
        /// Connect is enabled only with a selection while disconnected, and Delete only with a
        /// selection; the other commands are always enabled.
        /// </summary>
        public NetworkActivationViewModel():base()
        {
            this.ConnectCommand = new RelayCommand(this.Connect, this.CanConnect);
            this.DisconnectCommand = new RelayCommand(this.Disconnect);
            this.BorrowLicenseCommand = new RelayCommand(this.BorrowLicense);
            this.ReturnLicenseCommand = new RelayCommand(this.ReturnLicense);
            this.ScanCommand = new RelayCommand(OnScanNetwork);
            this.DeleteStoredLicenseCommand = new RelayCommand(this.OnDeleteStoredLicense, OnCanDeleteLicense);
            this.AddNewLicenseCommand = new RelayCommand(OnAddNewLicense);
        }

        /// <summary>
        /// Rebuilds the list from the floating licence's stored entries on every call, so manual
        /// edits that were not saved are lost. It then revalidates and mirrors the connection state
        /// into the view.
        /// </summary>
        public override void Validate()
        {
            var fLicense = LicenseValidator.FloatingLicense;
            if (fLicense != null)
            {
                if (fLicense.StoredLicenses.Count > 0)
                {
                    LicenseList.Clear();
                    foreach (var kv in fLicense.StoredLicenses)
                    {
                        LicenseList.Add(new NetworkLicense(kv.Value, kv.Key));
                    }
                    // Picks the entry matching the floating licence's current name, host and port;
                    // with duplicate matches the last one wins, and with no match the first entry
                    // is used.
                    SelectedLicense = LicenseList.LastOrDefault(l => l.Name.Equals(fLicense.LicenseName) && l.Uri.Host.Equals(fLicense.ServerIpAddress) && l.Uri.Port.Equals(fLicense.ServerPort));
                    if (SelectedLicense == null)
                    {
                        SelectedLicense = LicenseList.First();
                    }
                    SelectedLicenseName = fLicense.LicenseName;
                }
                else
                {
                    SelectedLicense = null;
                }
                // Revalidation runs after the list is rebuilt and before IsConnected is copied, so
                // the setter sees the fresh connection and pending-return state.
                fLicense.ValidateLicense(1);
                IsConnected = fLicense.IsConnected;
            }

            if (this.IsConnected)
            {
                // The licence type is written only when it is not already Network, so repeated
                // validation doesn't store it again.
                if (LicenseValidator.QlmLicenseType != LicenseTypes.Network)
                {
                    LicenseValidator.StoreLicenseType();
                }
                this.OnMessage(Resources.YouAreConnected, MessageIcon.Success);
            }
            else
            {
                // The floating licence's own error text is preferred over the generic offline
                // message.
                if (string.IsNullOrEmpty(fLicense.ErrorMessage))
                {
                    this.OnMessage(Resources.YouAreOffline, MessageIcon.Error);
                }
                else
                {
                    this.OnMessage(fLicense.ErrorMessage, MessageIcon.Error);
                }
            }
        }

        /// <summary>
        /// async void wrapper so the Task-returning scan can be bound to a RelayCommand.
        /// </summary>
        private async void OnScanNetwork(object obj)
        {
            await ScanNetwork();
        }

        /// <summary>
        /// The discovery object is created once and reused, so its Progress handler is attached
        /// only once. Exceptions from Search are discarded, so whatever NetworkLicenses holds
        /// afterwards is still merged. Each found server, keyed by its host and port with the
        /// licence name as value, is added unless an equal entry exists. Then the first entry is
        /// selected and the whole list saved. Always returns true.
        /// </summary>
        private async Task<bool> ScanNetwork()
        {
            FloatingLicenseValidator fLicense = LicenseValidator.FloatingLicense;
            if (this.licenseDiscovery == null)
            {
                this.licenseDiscovery = new LicenseDiscovery(fLicense);
                this.licenseDiscovery.Progress += this.LicenseDiscoveryProgress;
            }
            SetBusyStatus(isBusy: true, canCancel: true);
            try
            {
                await this.licenseDiscovery.Search();
            }
            catch (Exception)
            {
            }
            // When discovery produced no collection or an empty one, the comparison is false, so
            // the list, selection and stored licences are left untouched.
            if (this.licenseDiscovery?.NetworkLicenses?.Count > 0)
            {
                foreach (var license in this.licenseDiscovery.NetworkLicenses)
                {
                    if (!this.LicenseList.Any(l => l.Name.Equals(license.Value) && l.Uri.Host.Equals(license.Key.Host) && l.Uri.Port.Equals(license.Key.Port)))
                    {
                        this.LicenseList.Add(new NetworkLicense(license.Value, license.Key));
                    }
                }
                // Selecting the first entry may replace the user's earlier choice.
                this.SelectedLicense = this.LicenseList.FirstOrDefault();
                fLicense.SaveStoredLicenses(this.LicenseList);
            }
            // Reached even when Search threw, because the exception is caught above, so the busy
            // state is always cleared.
            SetBusyStatus(isBusy: false, canCancel: false);
            return true;
        }

        private LicenseDiscovery licenseDiscovery;
        /// <summary>
        /// The message shows how many licences have been found so far in the current search.
        /// </summary>
        private void LicenseDiscoveryProgress(object sender, EventArgs e)
        {
            OnProgress(string.Format(Resources.FoundNetworkLicense, this.licenseDiscovery.NetworkLicenses.Count));
        }

        /// <summary>
        /// Does nothing until a scan has created the discovery object.
        /// </summary>
        internal override void Cancel()
        {
            this.licenseDiscovery?.Cancel();
        }

        /// <summary>
        /// Uri.Port gives the scheme's default port when the URI names none, so SelectedPort is
        /// never blank for a selected entry.
        /// </summary>
        private void OnChangeNetworkLicense()
        {
            if (SelectedLicense != null)
            {
                var uri = this.SelectedLicense.Uri;
                SelectedPort = uri.Port.ToString();
                SelectedIpAddress = uri.Host;
                SupportPeriodVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Connecting and returning the borrowed licence happen in one background step. Only if
        /// RunAsync reports success does the node reconnect and activate, Network become the stored
        /// licence type, and the view refresh.
        /// </summary>
        private async void ReturnLicense(object obj)
        {
            var fLicense = LicenseValidator.FloatingLicense;
            if (await RunAsync(() =>
            {
                fLicense.Connect();
                fLicense.ReturnLicense();
            }))
            {
                await RunAsync(() => fLicense.ConnectAndActivate());
                LicenseValidator.QlmLicenseType = LicenseTypes.Network;
                LicenseValidator.StoreLicenseType();
                EventAggregator.SendMessage<Events.ActivationViewRefreshEvent>();
            }
        }

        /// <summary>
        /// maintenancePlanEndDate is filled as an out argument inside the worker lambda and read
        /// after the await. It stays DateTime.MinValue if BorrowLicense is not reached. A
        /// successful borrow returns a key and handle that are activated offline, and the view then
        /// switches to the offline activation method.
        /// </summary>
        private async void BorrowLicense(object obj)
        {
            DateTime maintenancePlanEndDate = DateTime.MinValue;
            if (await RunAsync(() =>
            {
                if (LicenseValidator.FloatingLicense.BorrowLicense(out string publicKey, out string encryptedHandle, out maintenancePlanEndDate))
                {
                    LicenseValidator.ActivateKeyOffline(publicKey, encryptedHandle);
                }
            }))
            {
                // Set first so the setter re-reads the pending-return state now that a licence is
                // borrowed.
                IsConnected = false;
                LicenseValidator.QlmLicenseType = LicenseTypes.Offline;
                LicenseValidator.UpdateValidatorFile(true);
                LicenseValidator.UpdateValidatorFileMaintenancePlanEndDate(maintenancePlanEndDate);
                LicenseValidator.StoreLicenseType();
                var arg = new Events.ActivationViewRefreshEvent { ChangeToActivationType = typeof(Core.Methods.OfflineActivationMethod) };
                EventAggregator.SendMessage(arg);
            }
        }

        /// <summary>
        /// Release and reset run in one try, so a failure at any step skips the later ones and
        /// shows the validator's error text followed by the exception message. Because the catch is
        /// inside the lambda, no exception reaches RunAsync. The steps are: release, type
        /// NotDefined, validator file false, store the type, then Restore.
        /// </summary>
        private async void Disconnect(object obj)
        {
            var isSuccessful = await RunAsync(() =>
            {
                try
                {
                    LicenseValidator.FloatingLicense.ReleaseLicense();
                    LicenseValidator.QlmLicenseType = LicenseTypes.NotDefined;
                    LicenseValidator.UpdateValidatorFile(false);
                    LicenseValidator.StoreLicenseType();
                    LicenseValidator.Restore();
                }
                catch (Exception ex)
                {
                    OnMessage(LicenseValidator.ErrorMessage + ex.Message, MessageIcon.Error);
                }
            });
            // SendMessage events must be after IsConnected setter because it causes the controls to refresh prematurely
            IsConnected = false;
            // On success, the refresh event asks for the licence type view rather than refreshing
            // this screen.
            if (isSuccessful)
            {
                var arg = new Events.ActivationViewRefreshEvent { ChangeToLicenseTypeView = true };
                EventAggregator.SendMessage(arg);
            }
        }

        private bool CanConnect(object obj)
        {
            return SelectedLicense != null && !this.IsConnected;
        }

        /// <summary>
        /// Marks the view offline before trying, so the status shows Offline during the attempt.
        /// The worker connects to the selected host and port, and only after a successful connect
        /// does it activate the node.
        /// </summary>
        private async void Connect(object obj)
        {
            bool isSuccessful = false;
            this.IsConnected = false;
            if (this.SelectedLicense == null)
            {
                return;
            }
            bool ranThrough = await RunAsync(() =>
            {
                var uri = this.SelectedLicense.Uri;
                isSuccessful = LicenseValidator.FloatingLicense.Connect(uri.Host, uri.Port);
                if (isSuccessful)
                {
                    try
                    {
                        // Starts a fresh error buffer, so only the text appended below is shown if
                        // activation fails.
                        LicenseValidator.GetErrorMessageBuffer();
                        isSuccessful = LicenseValidator.FloatingLicense.ActivateNode();
                    }
                    catch (LmFloatingException ex)
                    {
                        // A floating-licence exception carries its own message; any other failure
                        // falls back to the floating licence's ErrorMessage.
                        LicenseValidator.AppendToErrorMessage(ex.Message);
                        this.OnMessage(LicenseValidator.GetErrorMessageBuffer(), MessageIcon.Error);
                    }
                    catch
                    {
                        LicenseValidator.AppendToErrorMessage(LicenseValidator.FloatingLicense.ErrorMessage);
                        this.OnMessage(LicenseValidator.GetErrorMessageBuffer(), MessageIcon.Error);
                    }
                }
            });
            // IsConnected is taken from the floating licence instead of being forced true, so the
            // buttons reflect the real connection.
            if (ranThrough && isSuccessful)
            {
                // SendMessage events must be after IsConnected setter because it causes the controls to refresh prematurely
                IsConnected = LicenseValidator.FloatingLicense.IsConnected;
                LicenseValidator.QlmLicenseType = LicenseTypes.Network;
                LicenseValidator.UpdateValidatorFile(true);
                LicenseValidator.StoreLicenseType();
                EventAggregator.SendMessage<Events.ActivationViewRefreshEvent>();
            }
            else
            {
                IsConnected = false;
            }
        }

        private bool OnCanDeleteLicense(object obj)
        {
            return this.SelectedLicense != null;
        }

        /// <summary>
        /// Removes the stored server entry keyed by the selected URI, drops it from the list, and
        /// selects the first remaining entry. When none remain, the fields are blanked explicitly
        /// because a null selection leaves them as they were.
        /// </summary>
        private void OnDeleteStoredLicense(object obj)
        {
            if (this.SelectedLicense == null)
            {
                return;
            }
            var fLicense = LicenseValidator.FloatingLicense;
            if (fLicense == null)
            {
                return;
            }
            // Requires the selected entry to be in the list before anything is deleted.
            if (this.LicenseList.Contains(this.SelectedLicense))
            {
                fLicense.DeleteStoredLicense(this.SelectedLicense.Uri);
                this.LicenseList.Remove(this.SelectedLicense);
                if (this.LicenseList.Count > 0)
                {
                    this.SelectedLicense = this.LicenseList.First();
                }
                else
                {
                    this.SelectedLicense = null;
                    this.SelectedIpAddress = string.Empty;
                    this.SelectedPort = string.Empty;
                    this.SupportPeriod = string.Empty;
                }
            }
        }

        /// <summary>
        /// Opens the add dialog modally, owned by the activation window. Only an explicit true
        /// result adds an entry, so closing the dialog changes nothing. Duplicates are judged by
        /// licence name alone, so a second server offering a licence with the same name is not
        /// added. The new entry is selected and the list is saved.
        /// </summary>
        private void OnAddNewLicense(object obj)
        {
            FloatingLicenseValidator fLicense = LicenseValidator.FloatingLicense;
            if (fLicense == null)
            {
                return;
            }
            var mainView = ViewManager.GetWindow<ActivationView>();
            AddNewNetworkLicenseView addNewLicView = new AddNewNetworkLicenseView(fLicense) { Owner = mainView };
            var result = addNewLicView.ShowDialog();
            if (result == true)
            {
                if (!this.LicenseList.Any(v => v.Name.Equals(addNewLicView.Model.LicenseName)))
                {
                    this.LicenseList.Add(new NetworkLicense(addNewLicView.Model.LicenseName, addNewLicView.Model.LicenseUri));
                    this.SelectedLicense = this.LicenseList.Last();
                    fLicense.SaveStoredLicenses(this.LicenseList);
                }
            }
        }
    }
}
