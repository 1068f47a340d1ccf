/*
 * Trial evaluation control that creates and binds its view model and exposes it through Model, so
 * the base class can forward validation and parameter loading to it.
 */
using System.Windows.Controls;
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for TrialEvaluationView.xaml
    /// </summary>
    internal partial class TrialEvaluationView : ActivationViewBase
    {
        private readonly TrialEvaluationViewModel model;

        public TrialEvaluationView()
        {
            InitializeComponent();

            model = new TrialEvaluationViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }

    }
}
