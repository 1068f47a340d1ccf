/*
 * License type selection control whose own view model is both its binding source and the Model
 * that the base class forwards validation and parameter loading to.
 */
using System.Windows;
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for LicenseTypeView.xaml
    /// </summary>
    internal partial class LicenseTypeView : ActivationViewBase
    {
        private readonly LicenseTypeViewModel model;

        public LicenseTypeView()
        {
            InitializeComponent();

            model = new LicenseTypeViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }
    }
}
