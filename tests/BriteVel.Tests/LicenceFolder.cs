namespace BriteVel.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using BriteVel.Core;
    using BriteVel.Data;
    using Xunit;

    [CollectionDefinition("LicenceFolder", DisableParallelization = true)]
    public class LicenceFolderCollection
    {
    }

    /// <summary>
    /// Base of the tests that write the licence folder, the ini files or static state: puts back what they changed.
    /// </summary>
    public abstract class LicenceFolderTest : IDisposable
    {
        protected const int TestVersion = 99;

        protected static readonly string ValdetraDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Valdetra");
        protected static readonly string LicenceDir = Path.Combine(ValdetraDir, "License");
        protected static readonly string IniDir = Path.Combine(ValdetraDir, "RoadEng" + TestVersion);
        protected static readonly string IniPath = Path.Combine(IniDir, "Valdetra.ini");

        private static readonly string LogPath = Path.Combine(LicenceDir, LicenseSettings.logFileName);

        private readonly List<string> created = new List<string>();
        private readonly List<string> newDirs = new List<string>();
        private readonly string log;
        private readonly StringCipher.eEncryptionMethod method = StringCipher.EncryptionMethod;
        private readonly bool encryptionInitialized = StringCipher.bEncryptionInitialized;
        private readonly LicenseSettings.LoggingLevel level = LicenseSettings.m_eLoggingLevel;

        protected LicenceFolderTest()
        {
            foreach (string dir in new[] { IniDir, LicenceDir, ValdetraDir })
            {
                if (!Directory.Exists(dir))
                {
                    newDirs.Add(dir);
                }
            }

            log = File.Exists(LogPath) ? File.ReadAllText(LogPath) : null;
        }

        /// <summary>
        /// Marks a file the test makes, to be deleted afterwards; refuses a file that was there before.
        /// </summary>
        protected string Created(string path)
        {
            if (!created.Contains(path) && File.Exists(path))
            {
                throw new InvalidOperationException("The test would overwrite " + path);
            }

            created.Add(path);
            return path;
        }

        protected void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(Created(path), text);
        }

        public void Dispose()
        {
            foreach (string path in created)
            {
                File.Delete(path);
            }

            if (log == null)
            {
                File.Delete(LogPath);
            }
            else
            {
                File.WriteAllText(LogPath, log);
            }

            foreach (string dir in newDirs)
            {
                if (Directory.Exists(dir) && Directory.GetFileSystemEntries(dir).Length == 0)
                {
                    Directory.Delete(dir);
                }
            }

            StringCipher.EncryptionMethod = method;
            StringCipher.bEncryptionInitialized = encryptionInitialized;
            LicenseSettings.m_eLoggingLevel = level;
        }
    }
}
