/*
 * Control for an expired trial; it creates its view model, binds to it and hands it out through
 * Model for base class validation and parameter loading.
 */
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for TrialExpiredView.xaml
    /// </summary>
    internal partial class TrialExpiredView : ActivationViewBase
    {
        private readonly TrialExpiredViewModel model;

        public TrialExpiredView()
        {
            InitializeComponent();

            model = new TrialExpiredViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }

    }
}
