/*
 * Cloud activation control whose own view model serves as the binding source and as the Model that
 * base class validation and parameter loading go to.
 */
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for CloudActivationView.xaml
    /// </summary>
    internal partial class CloudActivationView : ActivationViewBase
    {
        private readonly CloudActivationViewModel model;

        public CloudActivationView()
        {
            InitializeComponent();

            model = new CloudActivationViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }
    }
}
