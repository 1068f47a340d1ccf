/*
 * Dialog for adding a network license server. It is bound to a view model built around the given
 * validator, and that view model ends the dialog by calling OnClose with its result.
 */
using System.Windows;
using System.Windows.Controls;
using BriteVel.Core.Validators;
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for AddNewNetworkLicenseView.xaml
    /// </summary>
    internal partial class AddNewNetworkLicenseView
    {
        private readonly AddNewNetworkLicenseViewModel model;

        public AddNewNetworkLicenseView(FloatingLicenseValidator licenseValidator)
        {
            InitializeComponent();

            model = new AddNewNetworkLicenseViewModel(licenseValidator, OnClose);
            DataContext = model;
        }

        public AddNewNetworkLicenseViewModel Model
        {
            get => model;
        }

        private void OnClose(bool dlgResult)
        {
            // The view model calls back from a worker thread, so the close is marshalled to the UI
            // thread.
            this.Dispatcher.Invoke(() =>
            {
                DialogResult = dlgResult;

                Close();
            });
        }
    }
}
