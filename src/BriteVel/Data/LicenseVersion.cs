/*
 * Persists per-instance license state (product version, maintenance flag and date, eight spare
 * strings) as an encrypted JSON file under the common application data folder. Load reads the file
 * for an instance number, decrypts and parses it, and returns a fresh default object whenever the
 * file is missing or any step fails. Save serializes, encrypts and writes the object back. Both go
 * through GetFilePath, which derives the file name from the instance number and creates the
 * license directory when needed. Loading and saving swallow every exception, so callers never see
 * an I/O or decryption error from them.
 */
namespace BriteVel.Data
{
    using Valdetra.Common.Helpers;
    using BriteVel.Core;
    using Helper;
    using System;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Diagnostics;

    internal class LicenseVersion : IDisposable
    {
        /// <summary>
        /// Resolved at type initialization and again by Init; GetServerLicenseDir substitutes a
        /// fixed path when this is null or empty.
        /// </summary>
        private static string licenseBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public int Id { get; set; }

        /// <summary>
        /// Kept as text so it round-trips through JSON as a string; GetProductVersion and
        /// SetProductVersion convert it to and from int.
        /// </summary>
        public string StoredProductVersion { get; set; }

        /// <summary>
        /// The value "1" means maintenance is on; any other value, including empty, means off.
        /// </summary>
        public string MaintenanceMode { get; set; }

        public DateTime MaintenanceDate { get; set; }
        public string Reserved1 { get; set; }
        public string Reserved2 { get; set; }
        public string Reserved3 { get; set; }
        public string Reserved4 { get; set; }
        public string Reserved5 { get; set; }
        public string Reserved6 { get; set; }
        public string Reserved7 { get; set; }
        public string Reserved8 { get; set; }

        /// <summary>
        /// Returns 0 for null or empty; otherwise uses int.Parse, which throws on non-numeric text
        /// such as "v2".
        /// </summary>
        public int GetProductVersion()
        {
            if (string.IsNullOrEmpty(this.StoredProductVersion))
                return 0;

            return int.Parse(this.StoredProductVersion);
        }

        public void SetProductVersion(int version)
        {
            this.StoredProductVersion = version.ToString();
        }

        /// <summary>
        /// Only the exact string "1" yields true; "0", "", null or "true" all yield false.
        /// </summary>
        public bool GetMaintenance()
        {
            if (string.IsNullOrEmpty(this.MaintenanceMode))
            {
                return false; // Valid license by default
            }

            if (this.MaintenanceMode.CompareTo("1") != 0)
            {
                return false; // Valid license
            }

            return true; // No valid license
        }

        public void SetMaintenance(bool bMaint)
        {
            this.MaintenanceMode = bMaint ? "1" : "0";
        }

        /// <summary>
        /// Private, so code outside this class gets instances only through Load.
        /// </summary>
        private LicenseVersion()
        {
            Init(); // To initialize the static data after clone (System.ServiceModel.ICloneChannel)
        }

        /// <summary>
        /// Re-reads the common application data path into the shared static field; the private
        /// constructor calls it so every new instance refreshes the path.
        /// </summary>
        public static void Init()
        {
            licenseBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Serializes the whole object to JSON, encrypts it with the class passphrase and writes it
        /// to the file for Id. Any failure is dropped, so the caller cannot tell whether the save
        /// happened.
        /// </summary>
        public void Save()
        {
            try
            {
                string data = StringCipher.Encrypt(Json.Stringify(this), EncryptionPass);  
                StoreString(data, this.Id);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passphrase given to StringCipher; Save and Load must use the same value, or files
        /// written earlier fail to decrypt and Load falls back to defaults.
        /// </summary>
        private static readonly string EncryptionPass = "ENCRYPTION-PASSPHRASE-PLACEHOLDER";

        /// <summary>
        /// GetFilePath combines this with the instance number and the extension.
        /// </summary>
        private static readonly string LicenseFileName = "LicenseValidator";
        private static readonly string LicenseExtension = ".lic";

        /// <summary>
        /// Returns the stored state for the instance, or a default object with that Id when the
        /// file is missing, empty, undecryptable or unparseable. The defaults leave the strings
        /// empty and MaintenanceDate at DateTime.MinValue, so GetProductVersion returns 0 and
        /// GetMaintenance returns false.
        /// </summary>
        public static LicenseVersion Load(int instance)
        {
            try
            {
                string data = LoadStoredString(instance);
                if (!string.IsNullOrEmpty(data))
                {
                    data = StringCipher.Decrypt(data, EncryptionPass); 
                    return Json.Parse<LicenseVersion>(data);
                }
            }
            catch (Exception)
            {
            }

            return new LicenseVersion
            {
                Id = instance,
                StoredProductVersion = string.Empty,
                MaintenanceMode = string.Empty,
                MaintenanceDate = DateTime.MinValue,
                Reserved1 = string.Empty,
                Reserved2 = string.Empty,
                Reserved3 = string.Empty,
                Reserved4 = string.Empty,
                Reserved5 = string.Empty,
                Reserved6 = string.Empty,
                Reserved7 = string.Empty,
                Reserved8 = string.Empty
            }; // Default value
        }

        /// <summary>
        /// Clears only the version and the maintenance date; MaintenanceMode and the reserved
        /// fields keep their values, and nothing is written until Save is called.
        /// </summary>
        public void Reset()
        {
            this.StoredProductVersion = string.Empty;
            this.MaintenanceDate = DateTime.MinValue;
        }

        /// <summary>
        /// Builds the license folder under the base directory and creates it if absent. Exceptions
        /// from CreateDirectory propagate, and the callers' try blocks absorb them.
        /// </summary>
        private static string GetServerLicenseDir()
        {
            string baseDir = licenseBaseDir;
            if (string.IsNullOrEmpty(baseDir))
            {
                baseDir = "C:\\ProgramData";
                Trace.TraceWarning("'CommonApplicationData' variable returned null but it restored to " + baseDir);
            }

            string licenseDir = Path.Combine(baseDir, @"Valdetra\License");
            if (!Directory.Exists(licenseDir))
            {
                Directory.CreateDirectory(licenseDir);
            }

            return licenseDir;
        }

        /// <summary>
        /// Instance 0 maps to the unnumbered file name; any other number goes before the extension,
        /// so instance 3 gives LicenseValidator3.lic.
        /// </summary>
        private static string GetFilePath(int instance)
        {
            string licenseDir = GetServerLicenseDir();
            if (instance == 0)
            {
                return Path.Combine(licenseDir, $"{LicenseFileName}{LicenseExtension}");
            }

            return Path.Combine(licenseDir, $"{LicenseFileName}{instance}{LicenseExtension}");
        }

        /// <summary>
        /// Overwrites any existing file with the text, then adds Allow FullControl rules for the
        /// Everyone and built-in Users groups so other accounts can read and rewrite it.
        /// </summary>
        private void StoreString(string strValue, int instance)
        {
            try
            {
                string filePath = GetFilePath(instance);
                File.WriteAllText(filePath, strValue);

                // The permissions are changed only after the write, so the file must already
                // exist. If this step fails, the file stays written with its inherited
                // permissions.
                var fileSecurity = File.GetAccessControl(filePath);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.FullControl,
                    AccessControlType.Allow));
                fileSecurity.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.FullControl,
                    AccessControlType.Allow));
                File.SetAccessControl(filePath, fileSecurity);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null both when the file does not exist and when reading fails; Load treats
        /// either case as no stored data.
        /// </summary>
        private static string LoadStoredString(int instance)
        {
            try
            {
                string filePath = GetFilePath(instance);
                if (File.Exists(filePath))
                {
                    return File.ReadAllText(filePath);
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
