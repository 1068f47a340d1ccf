// A summary of the current licence for host programs.
namespace Valdetra.Common.Data
{
    public class LicenseDetails
    {
        public int Id { get; set; }

        public string ActivationKey { get; set; }

        public string ExpiryDate { get; set; }

        public int NumOfSeats { get; set; }

        public string Product { get; set; }

        public string ClientInfo { get; set; }

        public string SupportPeriod { get; set; }
    }
}
