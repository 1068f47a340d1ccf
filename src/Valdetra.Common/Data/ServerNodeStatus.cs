// Whether a server licence's node is connected to the server or has borrowed its seat for offline use.
namespace Valdetra.Common.Data
{
    public enum ServerNodeStatus
    {
        Online,
        Offline
    }
}
