/*
 * Lists the license kinds; Network makes IsMaintenancePlanActive use the floating license.
 */
namespace BriteVel.Core
{
    public enum LicenseTypes
    {
        Trial,
        Cloud,
        Network,
        Dongle,
        Offline,
        NotDefined
    }
}
