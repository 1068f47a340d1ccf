namespace BriteVel.Core
{
    /// <summary>
    /// Contains valid QLM license types enum.
    /// </summary>
    public enum LicenseTypes
    {
        /// <summary>
        /// Trial.
        /// </summary>
        Trial,
        /// <summary>
        /// Cloud.
        /// </summary>
        Cloud,
        /// <summary>
        /// Network.
        /// </summary>
        Network,
        /// <summary>
        /// Dongle.
        /// </summary>
        Dongle,
        /// <summary>
        /// Offline.
        /// </summary>
        Offline,
        /// <summary>
        /// Not Defined
        /// </summary>
        NotDefined
    }
}
