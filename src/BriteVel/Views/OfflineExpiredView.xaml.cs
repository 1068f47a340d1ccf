/*
 * Control for the offline expired state; it reuses the offline evaluation view model as its
 * binding source and as the Model the base class forwards validation and loading to.
 */
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for OfflineExpiredView.xaml
    /// </summary>
    internal partial class OfflineExpiredView : ActivationViewBase
    {
        private readonly OfflineEvaluationViewModel model;

        public OfflineExpiredView()
        {
            InitializeComponent();

            model = new OfflineEvaluationViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }
    }
}
