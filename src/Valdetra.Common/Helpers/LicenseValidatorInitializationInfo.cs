// The product definition and keys the licence validator is set up with, per major version. The values are placeholders.
namespace Valdetra.Common.Helpers
{
    public static class LicenseValidatorInitializationInfo
    {
        private const string WebServiceUrl = "https://licensing.valdetra.example/LicenseService.asmx";

        /// <summary>
        /// Returns "product|publicKey|privateKey|communicationKey|adminKey|webServiceUrl", where product is
        /// "id,name,major,minor,,productGuid"; "" for a version outside Min..Max. The maintenance variant's
        /// own values are not known, so both variants give the same placeholders.
        /// </summary>
        public static string GetConnectionString(int majorVersion, bool isMaintenance)
        {
            if (majorVersion < Constants.MinRoadEngVersion || majorVersion > Constants.MaxRoadEngVersion)
            {
                return string.Empty;
            }

            return string.Join("|",
                "1,RoadEng," + majorVersion + ",0,,<PRODUCT_GUID>",
                "<PUBLIC_KEY>",
                "<PRIVATE_KEY>",
                "<COMMUNICATION_KEY>",
                "<ADMIN_KEY>",
                WebServiceUrl);
        }
    }
}
