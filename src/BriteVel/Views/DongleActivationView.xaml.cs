/*
 * Dongle activation control that creates its own view model as the binding source and exposes it
 * through Model, which the base class uses to validate and load parameters.
 */
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for DongleActivationView.xaml
    /// </summary>
    internal partial class DongleActivationView : ActivationViewBase
    {
        private readonly DongleActivationViewModel model;

        public DongleActivationView() : base()
        {
            InitializeComponent();

            model = new DongleActivationViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }
    }
}
