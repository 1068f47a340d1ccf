/*
 * Stores one license's settings as an encrypted JSON file in the shared ProgramData license
 * folder, and appends to a shared log there. Load reads and decrypts the file picked by instance
 * number and server flag, or falls back to fresh defaults, and Save encrypts the object back into
 * the same file. Both paths attach a file watcher that raises Changed when that file is deleted or
 * renamed. Static helpers list server license files by index, search them by activation key or
 * name, and read or write values in a product ini file. A session-wide named mutex serializes
 * license reads, writes and log appends.
 */
using Valdetra.Common.Data;
using Valdetra.Common.Helpers;
using Valdetra.Common.Properties;
using BriteVel.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace BriteVel.Data
{
    public class LicenseSettings : IDisposable
    {
        public enum LoggingLevel
        {
            eLogError = 0,
            eLogInformation = 1,
            eLogVerbose = 2
        }

        private static string licenseBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private static readonly string EncryptionPass = "ENCRYPTION_PASS_PLACEHOLDER";
        private static readonly string DefaultIpAddress = "192.168.1.1";

        public static readonly string LicenseFileName = "License";
        private static readonly string ServerLicenseFileName = "ServerLicense";
        public static readonly string LicenseExtension = ".lic";
        private static readonly int DefaultPortNumber = 8080;
        private static readonly int DefaultBorrowNumOfDays = 14;
        private static string sLicenseManagerVersion = "v2.3.0";
        /// <summary>
        /// Minimum number of minutes between repeats of the same message box in PopMessageTimeGap.
        /// </summary>
        private static int MessageBoxGapMinute = 1;
        public static readonly string configFileName = "config.xml";
        public static readonly string logFileName = "log.txt";
        /// <summary>
        /// Set by SetLoggingLevel from the ini value; defaults to eLogError.
        /// </summary>
        public static LoggingLevel m_eLoggingLevel = LoggingLevel.eLogError;
        /// <summary>
        /// Named in the Local namespace, so every process in the same session shares it; it
        /// serializes license file reads, writes and log appends across those processes.
        /// </summary>
        private static Mutex _FileAccessMutex = new Mutex(false, "Local\\BriteVel_LicenseLicFileLock");

        private FileSystemWatcher watcher;

        public int Id { get; set; }

        public LicenseTypes LicenseType { get; set; } = LicenseTypes.NotDefined;

        public bool IsServerLicense { get; set; }

        public string NetworkIpAdress { get; set; } = DefaultIpAddress;

        public int NetworkPort { get; set; } = DefaultPortNumber;

        public int BorrowNumOfDays { get; set; } = DefaultBorrowNumOfDays;

        public int NumOfSeats { get; set; }

        public ProxySettings ProxySettings { get; set; }
        public string ActivationKey { get; set; }
        public string ComputerKey { get; set; }
        public string ComputerId { get; set; }
        public string CustomerInfo { get; set; }

        public List<string> HardwareIds;
        public int ServerPort { get; set; }
        public string ServerLicenseName { get; set; }
        /// <summary>
        /// Load replaces a null value with an empty dictionary, so callers can use it without
        /// checking.
        /// </summary>
        public Dictionary<Uri, string> StoredNetworkLicenses { get; set; }

        /// <summary>
        /// Runs for every fallback instance Load creates, so each one appends a "license manager
        /// started" entry to the log.
        /// </summary>
        private LicenseSettings()
        {
            this.ProxySettings = new ProxySettings();
            StoredNetworkLicenses = new Dictionary<Uri, string>();

            // Write a line of text to the file
            String sLogPath = System.IO.Path.Combine(LicenseSettings.GetServerLicenseDir(), logFileName);
            // WriteLog comes first because AppendText creates the log file, which EnableFileAccess
            // needs to exist; if the log cannot be written, EnableFileAccess fails and reports
            // through PopMessageTimeGap.
            LicenseSettings.WriteLog(new String[] { "license manager started. " + sLicenseManagerVersion });
            EnableFileAccess(sLogPath);
        }

        /// <summary>
        /// Per-instance record of when each message text was last passed to PopMessageTimeGap;
        /// created on first use.
        /// </summary>
        private Dictionary<String, DateTime> MessageLastTime
        { get; set; }

        /// <summary>
        /// Refreshes the base folder, then loads the logging level from the ini under the folder
        /// for Constants.MinRoadEngVersion.
        /// </summary>
        public static void Init()
        {
            licenseBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            LicenseSettings.SetLoggingLevel(Constants.MinRoadEngVersion);
        }

        /// <summary>
        /// Builds the path from the base folder, a RoadEng folder suffixed with the version, and
        /// Constants.ValdetraIniFile; for version 12 the folder is Valdetra\RoadEng12.
        /// </summary>
        public static void SetLoggingLevel(int nProductVersion)
        {
            String path = Path.Combine(licenseBaseDir, "Valdetra", string.Format("RoadEng{0}", nProductVersion), Constants.ValdetraIniFile);

            IniFile iniFile = new IniFile(path);
            String level = iniFile.Read("LicenseLogging", "Install");
            // A missing or empty value counts as 0, and any value other than "1" or "2" also
            // selects eLogError.
            if (string.IsNullOrEmpty(level))
                level = "0";

            if (level.Equals("1"))
                LicenseSettings.m_eLoggingLevel = LicenseSettings.LoggingLevel.eLogInformation;
            else if (level.Equals("2"))
                LicenseSettings.m_eLoggingLevel = LicenseSettings.LoggingLevel.eLogVerbose;
            else
                LicenseSettings.m_eLoggingLevel = LicenseSettings.LoggingLevel.eLogError;

            LicenseSettings.WriteLog(new String[] { "license logging set to: " + LicenseSettings.m_eLoggingLevel.ToString() });
        }

        public event EventHandler Changed;

        /// <summary>
        /// Returns -1 when serializing, encrypting or storing throws, and logs the error. Otherwise
        /// it returns 0, or, with bVerify, 1 when the file exists afterwards and 0 when it does
        /// not.
        /// </summary>
        public int Save(bool bVerify = false)
        {
            try
            {
                // Call encryption function on license string
                string strEncrypted = StringCipher.Encrypt(Json.Stringify(this), EncryptionPass);

                // Store encrypted string to file
                StoreString(strEncrypted, Id, IsServerLicense);
            } catch ( Exception e )
            {
                WriteLog(new string[] { "Save file error: " + e.Message });
                return -1;
            }

            // StoreString catches its own file errors, so a failed write still reaches here.
            // VerifySave only checks that a file exists at the path, and a file left by an earlier
            // save also passes that check.
            if (bVerify)
                return VerifySave(Id, IsServerLicense, true) ? 1 : 0;

            return 0;
        }

        /// <summary>
        /// Returns settings parsed from the stored file. If the file is missing or empty, or fails
        /// to decrypt or parse, it returns defaults with Id and IsServerLicense taken from the
        /// arguments. Parsed settings keep whatever Id and flag the file content holds, and either
        /// result owns a file watcher that Dispose releases.
        /// </summary>
        public static LicenseSettings Load(int instance, bool isServerLicense)
        {
            try
            {
                // Load encrypted license from file
                string strCont = LoadStoredString(instance, isServerLicense);

                // If license exists in file,
                // Call decrypt function and return license.
                if (!string.IsNullOrEmpty(strCont))
                {
                    var settings = Json.Parse<LicenseSettings>( StringCipher.Decrypt(strCont, EncryptionPass) );
                    // An empty address or a null dictionary from the file is replaced with the
                    // same defaults a new instance gets.
                    if (string.IsNullOrEmpty(settings.NetworkIpAdress))
                        settings.NetworkIpAdress = DefaultIpAddress;

                    if (settings.StoredNetworkLicenses == null)
                        settings.StoredNetworkLicenses = new Dictionary<Uri, string>();

                    settings.InitWatcher();

                    return settings;
                }
            } catch ( Exception e)
            {
                WriteLog(new string[] { "Load file error: " + e.Message });
            }

            // Reached when the file is absent or empty, which throws nothing, and after any load
            // error, which is only logged.
            var newSettings = new LicenseSettings()
            {
                Id = instance,
                IsServerLicense = isServerLicense
            };

            newSettings.InitWatcher();

            return newSettings;
        }

        /// <summary>
        /// Clears the keys and customer info and restores the default 14 borrow days, then saves
        /// without verifying and ignores the result; network, port, proxy and license name are
        /// kept.
        /// </summary>
        public void Reset()
        {
            this.ComputerId = "";
            this.ComputerKey = "";
            this.ActivationKey = "";
            this.CustomerInfo = "";

            this.BorrowNumOfDays = DefaultBorrowNumOfDays;

            // save all settings
            Save();
        }

        /// <summary>
        /// Maps each ServerLicense*.lic file to its instance number: ServerLicense.lic gives 0,
        /// ServerLicense3.lic gives 3, and a suffix that is not a number also gives 0. Duplicates
        /// are removed, so ServerLicense.lic and ServerLicense0.lic yield a single 0, and the order
        /// follows GetFiles, which is not sorted.
        /// </summary>
        public static int[] GetServerLicenseIndexes()
        {
            var d = new DirectoryInfo(LicenseSettings.GetServerLicenseDir());

            FileInfo[] files = d.GetFiles(ServerLicenseFileName + "*" + LicenseExtension);

            if (files.Length > 0)
            {
                List<String> originalList = files.Select(f => Path.GetFileNameWithoutExtension(f.Name).Substring(ServerLicenseFileName.Length)).ToList();
                int[] intArray = new int[originalList.Count];
                for (int i = 0; i < intArray.Length; i++)
                {
                    String s = originalList[i];
                    if (string.IsNullOrEmpty(s))
                        intArray[i] = 0;
                    else
                    {
                        int n;
                        int.TryParse(s, out n);
                        intArray[i] = n;
                    }
                }
                return intArray.Distinct().ToArray();
            }

            return new int[] { };
        }

        /// <summary>
        /// Loads each server license in turn and returns the first whose activation key matches
        /// exactly, with case-sensitive comparison; id comes from the loaded settings and stays -1
        /// when none match.
        /// </summary>
        public static bool ActivationKeyExist(string key, out int id)
        {
            id = -1;
            var servers = GetServerLicenseIndexes();
            foreach (var si in servers)
            {
                var server = LicenseSettings.Load(si, true);
                if (!string.IsNullOrEmpty(server.ActivationKey) && server.ActivationKey.Equals(key))
                {
                    id = server.Id;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as ActivationKeyExist, comparing the stored license name with ordinal,
        /// case-sensitive equality.
        /// </summary>
        public static bool LicenseNameExist(string licenseName)
        {
            var servers = GetServerLicenseIndexes();
            foreach (var si in servers)
            {
                var server = LicenseSettings.Load(si, true);
                if (!string.IsNullOrEmpty(server.ServerLicenseName) && server.ServerLicenseName.Equals(licenseName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes only the server file for that index; a missing file is skipped, and errors are
        /// logged rather than thrown.
        /// </summary>
        public static void DeleteLicenseServer(int index)
        {
            try
            {
                string fileName = LicenseSettings.GetFilePath(index, true);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception e)
            {
                LicenseSettings.WriteLog(new String[] { "delete file error: " + e.Message });
            }
        }

        protected string GetLicenseName()
        {
            return LicenseFileName;
        }

        /// <summary>
        /// Creates the Valdetra\License folder on each call if it is missing, so callers of this
        /// method also ensure that the folder exists.
        /// </summary>
        public static string GetServerLicenseDir()
        {
            string dir = licenseBaseDir;
            if (string.IsNullOrEmpty(dir))
            {
                dir = @"C:\ProgramData";
                Trace.TraceWarning("'CommonApplicationData' variable returned null but it restored to " + dir);
            }

            string directory = Path.Combine(dir, @"Valdetra\License");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        /// <summary>
        /// For example, instance 0 gives License.lic or ServerLicense.lic, and instance 2 with the
        /// server flag gives ServerLicense2.lic, both in the license folder.
        /// </summary>
        public static string GetFilePath(int instance, bool isServerLicense)
        {
            var licenseDir = GetServerLicenseDir();
            string licenseFileName = isServerLicense ? ServerLicenseFileName : LicenseFileName;
            if (instance == 0)
            {
                // For backward compatibility with older versions
                // License name doesn't include instance number
                return Path.Combine(licenseDir, licenseFileName + LicenseSettings.LicenseExtension);
            } else
            {
                // When instance > 0, include license instance number for multiple instances
                return Path.Combine(licenseDir, string.Format("{0}{1}{2}", licenseFileName, instance, LicenseSettings.LicenseExtension));
            }
        }

        /// <summary>
        /// Writes the text while holding the mutex, then widens the file's access rules; errors are
        /// caught rather than thrown, and are shown through PopMessageTimeGap after the mutex is
        /// released.
        /// </summary>
        void StoreString(string strValue, int instance, bool isServerLicense)
        {
            String error = string.Empty;
            String sPath = string.Empty;

            try
            {
                sPath = LicenseSettings.GetFilePath(instance, isServerLicense);

                LicenseSettings._FileAccessMutex.WaitOne();

                File.WriteAllText(sPath, strValue);
                EnableFileAccess(sPath);
            }
            catch (UnauthorizedAccessException uae)
            {
                error = uae.ToString();
            }
            catch (System.Security.SecurityException se)
            {
                error = se.ToString();
            }
            catch (FileNotFoundException fnfe)
            {
                error = fnfe.ToString();
            }
            catch (IOException ioe)
            {
                error = ioe.ToString();
            } catch( Exception fe)
            {
                error = fe.Message;
            } finally
            {
                LicenseSettings._FileAccessMutex.ReleaseMutex();
            }

            if (!String.IsNullOrEmpty(error))
                PopMessageTimeGap(error);
        }

        /// <summary>
        /// Checks only that the file exists, logs the result, and shows an error box when it does
        /// not and bPromptResultOnError is set.
        /// </summary>
        private static bool VerifySave(int instance, bool bIsServerLicense, bool bPromptResultOnError)
        {
            string sPath = LicenseSettings.GetFilePath(instance, bIsServerLicense);

            bool bSaved = File.Exists(sPath);
            WriteLog(new String[] { String.Format("File {0} Saved: {1}", sPath, bSaved) });

            if (bPromptResultOnError && !bSaved)
            {
                MessageBox.Show(string.Format(Resources.UnableToSaveEncryption, sPath),
                    Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
                

            return bSaved;
        }

        /// <summary>
        /// Returns the raw file text, or null when the file is missing or cannot be read; the
        /// reason is logged rather than shown.
        /// </summary>
        static string LoadStoredString(int instance, bool isServerLicense)
        {
            String error = string.Empty;
            string strCont = null;

            try
            {
                var fileName = LicenseSettings.GetFilePath(instance, isServerLicense);

                LicenseSettings._FileAccessMutex.WaitOne();

                if (File.Exists(fileName))
                {
                    strCont = File.ReadAllText(fileName);
                }
                else
                    error = "File not found: " + fileName;
            }
            catch (UnauthorizedAccessException uae)
            {
                error = uae.ToString();
            }
            catch (System.Security.SecurityException se)
            {
                error = se.ToString();
            }
            catch (FileNotFoundException fnfe)
            {
                error = fnfe.ToString();
            }
            catch (IOException ioe)
            {
                error = ioe.ToString();
            } catch( Exception e)
            {
                error = e.ToString();
            } finally
            {
                LicenseSettings._FileAccessMutex.ReleaseMutex();
            }

            if (!string.IsNullOrEmpty(error))
                WriteLog(new string[] { error });

            return strCont;
        }

        /// <summary>
        /// Watches every .lic file in the license folder, including other instances' files, and
        /// leaves WatcherChanged to filter for this instance's path. Only deletes and renames are
        /// reported, not content changes.
        /// </summary>
        void InitWatcher()
        {
            watcher = new FileSystemWatcher(LicenseSettings.GetServerLicenseDir(), "*" + LicenseSettings.LicenseExtension);
            watcher.Deleted += new FileSystemEventHandler(WatcherChanged);
            watcher.Renamed += new RenamedEventHandler(WatcherChanged);

            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// The path is rebuilt from Id and IsServerLicense on each event and compared with
        /// case-sensitive equality. For a rename, FullPath is the new name, so Changed fires when a
        /// file is renamed to this path, and it is raised with a null sender.
        /// </summary>
        void WatcherChanged(object sender, FileSystemEventArgs e)
        {
            var path = GetFilePath(this.Id, this.IsServerLicense);
            if (e.FullPath.Equals(path))
                Changed?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Unsubscribing with new delegate instances works because delegates compare by target and
        /// method; watcher is set by InitWatcher.
        /// </summary>
        public void Dispose()
        {
            watcher.Deleted -= new FileSystemEventHandler(WatcherChanged);
            watcher.Renamed -= new RenamedEventHandler(WatcherChanged);
            watcher.Dispose();
        }
        
        /// <summary>
        /// Appends a timestamp, the given lines and a separator line while holding the mutex; I/O
        /// and other exceptions are swallowed so logging does not fail the caller.
        /// </summary>
        public static void WriteLog(string[] lines)
        {
            try
            {
                LicenseSettings._FileAccessMutex.WaitOne();

                // Write a line of text to the file
                String sLogPath = System.IO.Path.Combine(LicenseSettings.GetServerLicenseDir(), logFileName);

                using (System.IO.StreamWriter sw = System.IO.File.AppendText(sLogPath))
                {
                    sw.WriteLine( System.DateTime.Now.ToString());
                    foreach (String s in lines)
                        sw.WriteLine(s);
                    sw.WriteLine("------------------------------------------------------------------------------------");
                }
                return;
            } catch(System.IO.IOException)
            {
                return;
            } catch( Exception )
            {
                return;
            } finally
            {
                LicenseSettings._FileAccessMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Shows and logs a message unless the same text was seen less than MessageBoxGapMinute
        /// ago; the time is updated on every call, shown or not. With calls at 0 s, 30 s and 70 s,
        /// only the first shows, because each later call falls within a minute of the previous one.
        /// </summary>
        public void PopMessageTimeGap(String message)
        {
            if (MessageLastTime == null)
            {
                MessageLastTime = new Dictionary<string, DateTime>();
            }

            DateTime lastTime;
            if (!MessageLastTime.ContainsKey(message) || (MessageLastTime.TryGetValue(message, out lastTime) && DateTime.Now.Subtract(lastTime).TotalMinutes > LicenseSettings.MessageBoxGapMinute))
            {
                MessageBox.Show(message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                WriteLog(new string[] { message });
            }

            MessageLastTime[message] = DateTime.Now;
        }

        /// <summary>
        /// Adds full-control allow rules to the file's existing access list; failures, such as a
        /// missing file, go to PopMessageTimeGap.
        /// </summary>
        public void EnableFileAccess(String path)
        {
            try
            {
                // Get a FileSecurity object that represents the
                // current security settings.
                FileSecurity fileSecurity = File.GetAccessControl(path);

                // Add the FileSystemAccessRule to the security settings.
                // Give Everyone full control of the file
                fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier("S-1-1-0"),
                    FileSystemRights.FullControl, AccessControlType.Allow));

                // Give the users full control of the file
                fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier("S-1-5-32-545"),
                    System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));

                // Set the new access settings.
                File.SetAccessControl(path, fileSecurity);
            }
            catch ( Exception fe)
            {
                this.PopMessageTimeGap("Error on Set FileAccess: " + fe.Message);
            }
        }

        //	Mantis 1732 - Ticket has expired, please re-enter your Activation Key to Install, please lock timestamp
        public static Boolean GetLastHB(int nProductVersion, string sProductName = "RoadEng")
        {
            // Returns true only when the ini file exists and its PHB value is more than about
            // three months older than now, and then stores the current UTC ticks. A missing PHB
            // value is stored without returning true, and a missing ini file changes nothing.
            Boolean bNeedToPush = false;
            long lNowTicks;
            string path, key, section;
            DateTime dtNow = System.DateTime.UtcNow;

            lNowTicks = dtNow.Ticks;

            // Path.Combine with one argument returns it unchanged; for RoadEng and version 12 the
            // path ends in Valdetra\RoadEng12\Valdetra.ini.
            path = String.Format(@"{0}\Valdetra\{1}{2}\Valdetra.ini", System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)), 
                            sProductName, nProductVersion);

            key = @"PHB";
            section = "RoadEng";

            if (File.Exists(path))
            {
                // get value from work folder
                IniFile iniFile = new IniFile(path);
                String lLastHB = iniFile.Read(key, section);

                // check if it doesn't exist in file
                if (lLastHB.Length == 0)
                {
                    SetLastHB(lNowTicks, nProductVersion, sProductName);
                }
                else
                {
                    long lConverted = 0;
                    // An unparsable value leaves lConverted at 0, so the difference is huge and a
                    // push is reported.
                    long.TryParse(lLastHB, out lConverted);

                    dtNow = System.DateTime.UtcNow;

                    // check elapsed time from last saved time
                    TimeSpan timespan = dtNow.Subtract(System.DateTime.UtcNow.AddMonths(-3));
                    // The span is now minus the same instant three months back, about 89 to 92
                    // days depending on the months; the stored ticks must be older than that to
                    // trigger a push.
                    if (lNowTicks - lConverted > timespan.Ticks)
                    {
                        SetLastHB(lNowTicks, nProductVersion, sProductName);
                        bNeedToPush = true;
                    }
                }
            }

            return bNeedToPush;
        }

        /// <summary>
        /// Writes the ticks as a decimal string under PHB, but only when the ini file already
        /// exists; this method does not create it.
        /// </summary>
        public static void SetLastHB(long lLastHB, int nProductVersion, string sProductName = "RoadEng")
        {
            var path = String.Format(@"{0}\Valdetra\{1}{2}\Valdetra.ini", System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)),
                            sProductName, nProductVersion);

            var key = @"PHB";
            var section = "RoadEng";

            bool bIsPathExists = System.IO.File.Exists(path);
            if (bIsPathExists)
            {
                var content = String.Format("{0}", lLastHB);
                IniFile iniFile = new IniFile(path);
                iniFile.Write(key, content, section);
            }
        }

        /// <summary>
        /// True only when the ini file exists and ForceIllegal parses to a nonzero integer; a
        /// non-numeric value counts as 0.
        /// </summary>
        public static Boolean IsUsingForcedIllegalLicense(int nProductVersion, string sProductName = "RoadEng")
        {
            Boolean bForceIllegal = false;
            var path = String.Format(@"{0}\Valdetra\{1}{2}\Valdetra.ini", System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)),
                            sProductName, nProductVersion);

            var key = @"ForceIllegal";
            var section = "RoadEng";

            if (File.Exists(path))
            {
                IniFile iniFile = new IniFile(path);
                String sForceIllegal = iniFile.Read(key, section);

                // check if it doesn't exist in file
                if (sForceIllegal.Length > 0)
                {
                    // Attempt to convert the string to an integer.
                    int iAsInteger = 0;
                    Int32.TryParse(sForceIllegal, out iAsInteger);
                    bForceIllegal = iAsInteger == 0 ? false : true;
                }
            }

            return bForceIllegal;
        }
    }
}
