// Product versions, file names and web addresses shared by the licensing code. The addresses are placeholders.
namespace Valdetra.Common.Helpers
{
    public static class Constants
    {
        public const int CurrentRoadEngVersion = 11;

        public const int MinRoadEngVersion = 10;

        public const int MaxRoadEngVersion = 12;

        /// <summary>
        /// How many major versions above the default one a licence may be for.
        /// </summary>
        public const int VersionSupportRange = MaxRoadEngVersion - CurrentRoadEngVersion;

        public const string ValdetraIniFile = "Valdetra.ini";

        public const string ValdetraLicenseManagerWebLink = "https://www.valdetra.example/";

        /// <summary>
        /// Relative to ValdetraLicenseManagerWebLink; answers with the current date.
        /// </summary>
        public const string ValdetraLicenseManagerTimeApiUri = "api/time";

        public const string ContactUsUrl = "https://www.valdetra.example/contact";

        public const string OfflineActivationUrl = "https://www.valdetra.example/offline-activation";

        public const string StoreUrl = "https://www.valdetra.example/store";
    }
}
