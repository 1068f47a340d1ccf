namespace BriteVel.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using BriteVel.Data;
    using BriteVel.Services;
    using Xunit;

    [Collection("LicenceFolder")]
    public class LicenseFilesTests : LicenceFolderTest
    {
        private const int Instance = 97;

        [Fact]
        public void LicenseVersionIsSavedEncryptedAndLoadedBack()
        {
            string file = Created(Path.Combine(LicenceDir, "LicenseValidator" + Instance + ".lic"));
            var version = LicenseVersion.Load(Instance);
            version.SetProductVersion(12);
            version.SetMaintenance(true);

            version.Save();

            Assert.DoesNotContain("StoredProductVersion", File.ReadAllText(file));
            var loaded = LicenseVersion.Load(Instance);
            Assert.Equal(12, loaded.GetProductVersion());
            Assert.True(loaded.GetMaintenance());

            loaded.Reset();
            loaded.Save();
            Assert.Equal(0, LicenseVersion.Load(Instance).GetProductVersion());
        }

        [Fact]
        public void MaintenanceIsOnOnlyWhenSet()
        {
            var version = LicenseVersion.Load(Instance);
            Assert.False(version.GetMaintenance());

            version.SetMaintenance(false);
            Assert.False(version.GetMaintenance());

            version.SetMaintenance(true);
            Assert.True(version.GetMaintenance());
        }

        [Fact]
        public void LicenceFileNamesFollowKindAndInstance()
        {
            Assert.Equal("License.lic", Path.GetFileName(LicenseSettings.GetFilePath(0, false)));
            Assert.Equal("License3.lic", Path.GetFileName(LicenseSettings.GetFilePath(3, false)));
            Assert.Equal("ServerLicense.lic", Path.GetFileName(LicenseSettings.GetFilePath(0, true)));
            Assert.Equal("ServerLicense3.lic", Path.GetFileName(LicenseSettings.GetFilePath(3, true)));
        }

        [Fact]
        public void ServerLicenceIndexesComeFromServerFileNames()
        {
            WriteFile(Path.Combine(LicenceDir, "ServerLicense.lic"), "");
            WriteFile(Path.Combine(LicenceDir, "ServerLicense4.lic"), "");
            WriteFile(Path.Combine(LicenceDir, "License2.lic"), "");

            var indexes = new NetworkLicenseValidatorService().GetServerLicenseIndexes();

            Assert.Equal(new[] { 0, 4 }, indexes.OrderBy(i => i));
        }

        [Fact]
        public void NextServerIndexFollowsTheHighest()
        {
            var service = new NetworkLicenseValidatorService();
            Assert.Equal(0, service.GetNextServerLicenseIndex());

            WriteFile(Path.Combine(LicenceDir, "ServerLicense2.lic"), "");
            WriteFile(Path.Combine(LicenceDir, "ServerLicense5.lic"), "");
            Assert.Equal(6, service.GetNextServerLicenseIndex());
        }

        [Fact]
        public void DeleteLicenseServerRemovesOnlyThatServerFile()
        {
            string server5 = Path.Combine(LicenceDir, "ServerLicense5.lic");
            string server6 = Path.Combine(LicenceDir, "ServerLicense6.lic");
            string client5 = Path.Combine(LicenceDir, "License5.lic");
            WriteFile(server5, "");
            WriteFile(server6, "");
            WriteFile(client5, "");

            new NetworkLicenseValidatorService().DeleteLicenseServer(5);

            Assert.False(File.Exists(server5));
            Assert.True(File.Exists(server6));
            Assert.True(File.Exists(client5));
        }

        [Fact]
        public void LoggingLevelComesFromTheIni()
        {
            Assert.Equal(LicenseSettings.LoggingLevel.eLogVerbose, LoggingLevelFor("2"));
            Assert.Equal(LicenseSettings.LoggingLevel.eLogInformation, LoggingLevelFor("1"));
            Assert.Equal(LicenseSettings.LoggingLevel.eLogError, LoggingLevelFor("5"));
        }

        [Fact]
        public void HeartbeatIsDueThreeMonthsAfterTheLastOne()
        {
            WriteFile(IniPath, "[RoadEng]\n");
            Assert.False(LicenseSettings.GetLastHB(TestVersion));
            Assert.Contains("PHB=", File.ReadAllText(IniPath));

            WriteFile(IniPath, "[RoadEng]\nPHB=" + DateTime.UtcNow.AddMonths(-2).Ticks + "\n");
            Assert.False(LicenseSettings.GetLastHB(TestVersion));

            WriteFile(IniPath, "[RoadEng]\nPHB=" + DateTime.UtcNow.AddMonths(-4).Ticks + "\n");
            Assert.True(LicenseSettings.GetLastHB(TestVersion));
            Assert.False(LicenseSettings.GetLastHB(TestVersion));
        }

        [Fact]
        public void ForceIllegalIsOnForANonZeroValue()
        {
            WriteFile(IniPath, "[RoadEng]\n");
            Assert.False(LicenseSettings.IsUsingForcedIllegalLicense(TestVersion));

            WriteFile(IniPath, "[RoadEng]\nForceIllegal=1\n");
            Assert.True(LicenseSettings.IsUsingForcedIllegalLicense(TestVersion));

            WriteFile(IniPath, "[RoadEng]\nForceIllegal=0\n");
            Assert.False(LicenseSettings.IsUsingForcedIllegalLicense(TestVersion));
        }

        private LicenseSettings.LoggingLevel LoggingLevelFor(string value)
        {
            WriteFile(IniPath, "[Install]\nLicenseLogging=" + value + "\n");
            LicenseSettings.SetLoggingLevel(TestVersion);
            return LicenseSettings.m_eLoggingLevel;
        }
    }
}
