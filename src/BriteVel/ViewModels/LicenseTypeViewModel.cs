/*
 * Offers the activation methods the user may pick, limited to selectable ones, ordered by licence
 * type and fixed at construction.
 */
namespace BriteVel.ViewModels
{
    using Core;
    using System.Collections.Generic;
    using System.Linq;

    internal class LicenseTypeViewModel : ActivationViewModelBase
    {
        public List<Core.Methods.ActivationMethod> ActivationMethods { get; set; }

        public LicenseTypeViewModel()
            :base()
        {
            ActivationMethods = LicenseValidator.ActivationMethods.Methods.Where(m => m.IsSelectable).OrderBy(m => m.LicenseType).ToList();
        }
    }
}
