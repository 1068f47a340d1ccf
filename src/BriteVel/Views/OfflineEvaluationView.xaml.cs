/*
 * Control for an offline, borrowed license; it binds to a new offline evaluation view model and
 * returns it from Model so the base class can validate it and load its parameters.
 */
using System.Windows;
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for OfflineEvaluationView.xaml
    /// </summary>
    internal partial class OfflineEvaluationView : ActivationViewBase
    {
        private readonly OfflineEvaluationViewModel model;

        public OfflineEvaluationView()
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
