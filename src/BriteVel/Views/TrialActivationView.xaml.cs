/*
 * Trial activation control that creates its view model, binds to it and exposes it through Model
 * for the base class's validation and parameter loading.
 */
using System.Windows;
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for TrialActivationView.xaml
    /// </summary>
    internal partial class TrialActivationView : ActivationViewBase
    {
        private readonly TrialActivationViewModel model;

        public TrialActivationView()
        {
            InitializeComponent();

            model = new TrialActivationViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }
    }
}
