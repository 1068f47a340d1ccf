/*
 * Holds the offline nodes and seat count of a server license and converts it to and from JSON.
 * ParseJson returns an empty instance, with no nodes and zero seats, for null or empty input.
 */
namespace BriteVel.Data
{
    using Valdetra.Common.Data;
    using Valdetra.Common.Helpers;

    internal class ServerLicense
    {
        private ServerLicense() { }

        public ServerNode[] OfflineNodes { get; set; }

        public int NumOfSeats { get; set; }

        public string ToJson()
        {
            return Json.Stringify(this);
        }

        public static ServerLicense ParseJson(string strJson)
        {
            if (string.IsNullOrEmpty(strJson))
                return new ServerLicense();

            return Json.Parse<ServerLicense>(strJson);
        }
    }
}
