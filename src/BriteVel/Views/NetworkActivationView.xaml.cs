/*
 * Network activation control: it creates its own view model, binds to it and returns it from Model
 * so the base class can forward validation and parameter loading to it.
 */
using System.Windows.Controls;
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for NetworkActivationView.xaml
    /// </summary>
    internal partial class NetworkActivationView : ActivationViewBase
    {
        private readonly NetworkActivationViewModel model;

        public NetworkActivationView()
        {
            InitializeComponent();

            model = new NetworkActivationViewModel();
            DataContext = model;
        }

        public override ActivationViewModelBase Model
        {
            get => model;
        }
    }
}
