/*
 * Exposes the validator's active license methods as a list sorted by license type, built once when
 * the object is constructed.
 */
using System.Collections.Generic;
using System.Linq;

internal class LicenseActivation : LicenseViewModelBase
{
    public List<LicenseMethod> ActivationMethods { get; set; }

    public LicenseActivation()
    {
        List<LicenseMethod> methods = Validator.LicenseMethods.ToList();
        // Inactive methods are dropped, and OrderBy is stable, so methods with equal license types
        // keep their source order.
        ActivationMethods = methods
                .Where(method => method.IsActive)
                .OrderBy(method => method.LicenseType)
                .ToList();
    }
}
