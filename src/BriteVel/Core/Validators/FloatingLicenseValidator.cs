using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using BriteVel.Common;
using BriteVel.Data;
using BriteVel.Helper;
using BriteVel.Models;
using BriteVel.Services;
using Valdetra.Common.Helpers;
using Valdetra.Common;

namespace BriteVel.Core.Validators
{
    public class FloatingLicenseValidator
    {
        private string computerKey;

        private const string ServerUrl = "net.tcp://{0}:{1}/FloatingService/tcp";

        public bool IsConnected { get {
                return isConnected; }
        }
        public bool NeedsToReturnLicense { get { return needsToReturnLicense; }
            private set { needsToReturnLicense = value; }
        }

        private readonly BaseValdetraLicenseValidator licenseValidator;

        private static NetTcpBinding GetDefaultNetTcpBinding()
        {
            var netTcpBinding = new NetTcpBinding();
            netTcpBinding.Security.Mode = SecurityMode.None;
            netTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            netTcpBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
            netTcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            netTcpBinding.SendTimeout = TimeSpan.FromMinutes(40);
            netTcpBinding.ReceiveTimeout = TimeSpan.FromMinutes(40);
            netTcpBinding.OpenTimeout = TimeSpan.FromMinutes(40);
            netTcpBinding.CloseTimeout = TimeSpan.FromMinutes(40);
            netTcpBinding.TransferMode = TransferMode.Buffered;
            netTcpBinding.MaxReceivedMessageSize = int.MaxValue;
            netTcpBinding.MaxBufferSize = int.MaxValue;
            netTcpBinding.MaxBufferPoolSize = int.MaxValue;
            netTcpBinding.MaxConnections = 4096;
            netTcpBinding.ReaderQuotas.MaxArrayLength=int.MaxValue;
            netTcpBinding.ReaderQuotas.MaxBytesPerRead=int.MaxValue;
            netTcpBinding.ReaderQuotas.MaxStringContentLength=int.MaxValue;
            netTcpBinding.ReliableSession.Enabled = true;
            netTcpBinding.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(45);
            
            return netTcpBinding;
        }

        private readonly string username;
        private bool isConnected;
        private bool needsToReturnLicense;
        private string errorMessage;
        private string serverIpAddress = "";
        private string licenseName;
        private int[] features = new int[0];
        private int port = ConstantArrays.GetInt(5);
        private FloatingServiceClient serviceClient;
        private CancellationTokenSource cancellationTokenSource;

        public string ErrorMessage
        {
            get { return errorMessage; }
            private set { errorMessage = value; }
        }
        public string ServerIpAddress { get { return serverIpAddress; }
            internal set { serverIpAddress = value; }
        }
        public string LicenseName
        {
            get { return licenseName; }
            private set { licenseName = value; }
        }
        public int ServerPort
        {
            get { return port; }
            internal set { port = value; }
        }
        public int[] Features { get { return features; } }

        public Dictionary<Uri, string> StoredLicenses
        {
            get
            {
                return licenseValidator?.Settings?.StoredNetworkLicenses;
            }
        }

        public FloatingLicenseValidator(BaseValdetraLicenseValidator licenseValidator)
        {
            this.licenseValidator = licenseValidator;
            username = SecurityHelper.GetCurrentUserName();
        }

        public bool Connect(string ipAddress, int port)
        {
            Uri serverUri = null;

            isConnected = false;

            if (serviceClient != null)
                ShutDown();
            
            ServerIpAddress = ipAddress;
            ServerPort = port;

            if (!ipAddress.IsValidIpAddress())
                throw new Exception(FloatingError.InvalidIpAddress);

            if (!NetworkHelper.VerifyConnection(ipAddress, port, TimeSpan.FromSeconds(2)))
                throw new Exception(FloatingError.ServerNotFound);

            computerKey = null;

            var netTcpBinding = GetDefaultNetTcpBinding();
            if (cancellationTokenSource == null)
            {
                cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    Monitor(cancellationTokenSource.Token);
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    throw new Exception(ex.Message);
                }
            }

            var address = new EndpointAddress(string.Format(ServerUrl, ipAddress, port));

            serviceClient = new FloatingServiceClient(netTcpBinding, address);

            try
            {
                LicenseName = serviceClient.TestConnection();
                serverUri = new Uri(string.Format(ServerUrl, ipAddress, port));

                isConnected = true;

                if (StoredLicenses != null)
                {
                    if (!StoredLicenses.ContainsKey(serverUri))
                    {
                        StoredLicenses.Add(serverUri, LicenseName);

                        try
                        {
                            if (licenseValidator.Settings.Save(false) < 0)
                            {
                                ErrorMessage = string.Format(FloatingError.OnPremiseDirectConnect, string.Concat(licenseValidator.ProductName, licenseValidator.ProductVersion));
                                throw new Exception(ErrorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = ex.Message;
                            throw new Exception(string.Format(FloatingError.OnPremiseDirectConnect, string.Concat(licenseValidator.ProductName, licenseValidator.ProductVersion)), ex);
                        }
                    }
                }
            }
            catch
            {
                throw new Exception(FloatingError.CouldNotFindLicenseAvailable);
            }

            return true;
        }

        public bool ActivateNode()
        {
            NeedsToReturnLicense = false;

            string clientKey = string.Join("|", licenseValidator.GetCustomerInfo(), licenseValidator.Id.ToString(), MachineProcessIdentifier(), username, licenseValidator.ProductCode, computerKey);

            try
            {
                object[] response = serviceClient.ActivateNode(clientKey);

                if (response != null)
                {
                    if ((bool)response[0] == false)
                    {
                        ErrorMessage = (string)response[1];

                        if ((RequireAction)response[2] == RequireAction.AddLicense)
                            NeedsToReturnLicense = true;

                        isConnected = false;

                        throw new Exception(ErrorMessage);
                    }

                    LoadFeatures();

                    ErrorMessage = "";

                    return true;
                }
            }
            catch (CryptographicException ex)
            {
                ErrorMessage = ex.Message;
                throw new Exception(ex.Message, ex.InnerException);
            }
            catch (LmFloatingException ex)
            {
                ErrorMessage = ex.Message;
                throw new Exception(string.Concat(StringTable.GetString(40548), ex.Message, StringTable.GetString(40522)));
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                string message = string.Empty;

                if ((ex.Message.Contains(FloatingError.CouldNotConnect))|| (ex.Message.Contains(FloatingError.CouldNotConnectTheServerActively)))
                {
                    message = FloatingError.LicenseManagerNotRunningOrNoLicenses;
                }
                else
                {
                    message = FloatingError.CouldNotFindLicenseAvailable;
                }

                throw new Exception(message);
            }

            isConnected = false;
            return false;
        }

        public bool ReleaseLicense()
        {
            string clientKey = string.Join("|", MachineProcessIdentifier(), username, licenseValidator.ProductCode, computerKey);

            try
            {
                object[] response = serviceClient.ReleaseNode(clientKey);

                if (response != null)
                {
                    if ((bool)response[0] == false)
                    {
                        throw new Exception((string)response[1]);
                    }

                    isConnected = false;

                    return true;
                }
            }
            catch (LmFloatingException ex)
            {
                ErrorMessage = ex.Message;
                throw;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                throw new Exception(FloatingError.CouldNotFindLicenseAvailable);
            }

            return false;
        }

        /// <summary>
        /// Borrows the license and gives the maintenance plan end date, read before borrowing
        /// because the borrow ends the connection.
        /// </summary>
        public bool BorrowLicense(out string tempKey, out string computerKey, out DateTime maintenancePlanEndDate)
        {
            maintenancePlanEndDate = GetMaintenancePlanRenewalDate();
            return BorrowLicense(out tempKey, out computerKey);
        }

        public bool IsMaintenancePlanActive() => serviceClient != null && serviceClient.IsMaintenancePlanActive();

        public DateTime GetMaintenancePlanRenewalDate() => serviceClient?.GetMaintenancePlanRenewalDate() ?? DateTime.MinValue;

        public bool BorrowLicense(out string tempKey, out string computerKey)
        {
            tempKey = "";
            computerKey = "";
            string clientKey = string.Join("|", username, licenseValidator.ProductCode, this.computerKey);
            object[] response = serviceClient?.BorrowLicense(clientKey);

            if (response != null)
            {
                if ((bool)response[0])
                {
                    tempKey = (string)response[1];
                    computerKey = (string)response[2];
                    isConnected = false;
                    return true;
                }
                throw new Exception((string)response[1]);
            }

            return false;
        }

        public bool ReturnLicense()
        {
            string clientKey = string.Join("|", licenseValidator.ActivationKey, username, licenseValidator.ProductCode, computerKey);

            object[] response = serviceClient?.ReturnLicense(clientKey);

            if (response != null)
            {
                if ((bool)response[0]==false)
                {
                    throw new Exception((string)response[1]);
                }

                NeedsToReturnLicense = false;
                return true;
            }

            return false;
        }

        public bool VerifyNetworkLicenseAtStartup()
        {
            ErrorMessage = "";

            try
            {
                ConnectAndActivate();
            }
            catch
            {
                return false;
            }

            return ValidateLicense(1);
        }

        public bool VerifyNetworkLicense() => !IsConnected? false: ValidateLicense(2);

        public void Connect()
        {
            Connect(ServerIpAddress, ServerPort, false);
        }

        public void ConnectAndActivate()
        {
            Connect(ServerIpAddress, ServerPort, true);
        }

        public bool VerifyConnection(string address, int port, out string licenseName, out Uri uri)
        {
            bool result = false;

            try
            {
                var netTcpBinding = GetDefaultNetTcpBinding();

                var endPointAddress = new EndpointAddress(string.Format(ServerUrl, address, port));

                var client = new FloatingServiceClient(netTcpBinding, endPointAddress);

                licenseName = client.TestConnection();
                uri = endPointAddress.Uri;
                try { client.Close(); } catch { client.Abort(); }
                result = true;
            }
            catch
            {
                licenseName = string.Empty;
                uri = null;
                result = false;
            }

            return result;
        }

        private void Connect(string address, int port, bool activateOnConnection)
        {
            try
            {
                Connect(address, port);
            }
            catch (Exception ex)
            {
                isConnected = false;
                ErrorMessage = ex.Message;
                throw new Exception(ErrorMessage);
            }

            try
            {
                if (activateOnConnection)
                    ActivateNode();
            }
            catch (Exception ex)
            {
                isConnected = false;
                ErrorMessage = ex.Message;
                throw new Exception(ErrorMessage);
            }
        }

        public void Dispose()
        {
            if (cancellationTokenSource != null)
                cancellationTokenSource.Cancel();

            try
            {
                if ((serviceClient != null))
                {
                    if (IsConnected)
                    {
                        if (IsServiceAvailable())
                            ReleaseLicense();
                    }

                    ShutDown();
                }
            }
            catch (Exception)
            {
            }
        }

        public bool ValidateLicense(int numOfTry = 1)
        {
            bool result = false;

            if ((serviceClient != null))
            {
                if (IsConnected)
                {
                    for (int i = 0; i < numOfTry; i++)
                    {
                        // Check the connection before attempting to validate the license
                        if (IsServiceAvailable())
                        {
                            ErrorMessage = string.Empty;
                            string clientKey=string.Empty;
                            try
                            {
                                clientKey = string.Join("|", username, licenseValidator.ProductCode, computerKey);
                            }
                            catch (Exception ex)
                            {
                                ErrorMessage = ex.Message;
                                isConnected = false;
                                return false;
                            }
                            
                            try
                            {
                                var response = serviceClient.ValidateLicense(clientKey);

                                if (response != null)
                                {
                                    bool state = (bool)response[0];
                                    if (!state)
                                    {
                                        ErrorMessage = response.Length > 1 ? (string) response[1] : string.Empty;
                                        isConnected = false;
                                    }

                                    return state;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorMessage = ex.Message;

                                if (numOfTry > 1)
                                    Sleep(2);
                            }
                        }
                        else
                        {
                            ShutDown();

                            isConnected = false;
                            return false;
                        }
                    }
                    isConnected = false;
                    return false;
                }
            }

            return result;
        }

        public void DeleteStoredLicense(Uri licenseUri)
        {
            if (this.StoredLicenses.ContainsKey(licenseUri))
            {
                this.StoredLicenses.Remove(licenseUri);
                licenseValidator.Settings.Save(false);
            }
        }

        public void SaveStoredLicenses(ThreadSafeObservableCollection<NetworkLicense> networkLicenses)
        {
            this.StoredLicenses.Clear();

            foreach (var networkLicense in networkLicenses)
            {
                this.AddLicense(networkLicense.Uri, networkLicense.Name);
            }

            licenseValidator.Settings.Save(false);
        }
        
        /// <summary>
        /// Adds the license to the stored licenses
        /// </summary>
        public void AddLicense(Uri licenseUri, string name)
        {
            if(!(this.StoredLicenses.ContainsKey(licenseUri)))
            {
                this.StoredLicenses.Add(licenseUri,name);
            }
        }

        private bool IsServiceAvailable()
        {
           return serviceClient.State == CommunicationState.Opened || serviceClient.State == CommunicationState.Created;
        }
        
        private void LoadFeatures()
        {
            try
            {
                string info = serviceClient.GetFeatures();

                if (string.IsNullOrEmpty(info))
                    return;

                string[] data = info.GetUnscrambledString("|").Split((char)ConstantArrays.GetInt(41));

                features= data.Select(int.Parse).ToArray();
            }
            catch (Exception)
            {
            }
        }

        private void Monitor(CancellationToken cancellationToken)
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                            cancellationToken.ThrowIfCancellationRequested();

                        VerifyNetworkLicense();

                        await Task.Delay(TimeSpan.FromSeconds(7), cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        cancellationTokenSource.Dispose();
                        cancellationTokenSource = null;
                        return;
                    }
                    catch (NullReferenceException ex)
                    {
                        ErrorMessage = ex.Message;
                        throw new LmFloatingException(ErrorMessage, ex);
                    }
                    catch
                    {
                        await Task.Delay(TimeSpan.FromSeconds(ConstantArrays.GetDouble(0)), cancellationToken);
                    }
                }
            }, cancellationToken);
        }

        private static string MachineProcessIdentifier()
        {
            Process currentProcess = Process.GetCurrentProcess();
            return $"{currentProcess.MachineName}{currentProcess.Id}";
        }

        private static void Sleep(int seconds = 20) => Thread.Sleep(TimeSpan.FromSeconds(seconds));

        private void ShutDown()
        {
            if (serviceClient == null) return;
            try
            {
                serviceClient.Close();
            }
            catch (FaultException)
            {
                serviceClient.Abort();
            }
            catch (CommunicationException)
            {
                serviceClient.Abort();
            }
            catch (TimeoutException)
            {
                serviceClient.Abort();
            }
            catch (Exception)
            {
            }
        }
    }
}
