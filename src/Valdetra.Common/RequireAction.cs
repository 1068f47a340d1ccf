// What the floating licence server asks the client to do next (third item of ActivateNode's reply).
namespace Valdetra.Common
{
    public enum RequireAction
    {
        None,
        AddLicense
    }
}
