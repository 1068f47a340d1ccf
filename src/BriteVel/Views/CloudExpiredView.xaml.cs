/*
 * Control for an expired cloud license; its own view model is the binding source and the Model the
 * base class validates and loads parameters into.
 */
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for CloudExpiredView.xaml
    /// </summary>
    internal partial class CloudExpiredView : ActivationViewBase
    {
        private readonly CloudExpiredViewModel model;

        public CloudExpiredView()
        {
            InitializeComponent();

            model = new CloudExpiredViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }

    }
}
