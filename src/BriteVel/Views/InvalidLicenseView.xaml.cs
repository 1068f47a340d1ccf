/*
 * Modal prompt that can only be left through its two buttons: the close button is hidden on load,
 * and OnClosing cancels every close until a button handler sets canCloseDlg. ReturnResult is 1 for
 * showing the license manager, 2 for save and exit, and stays -1 otherwise.
 */
using System.ComponentModel;
using System.Windows;
using Valdetra.Common.Helpers;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for InvalidLicenseView.xaml
    /// </summary>
    internal partial class InvalidLicenseView : Window
    {
        private bool canCloseDlg;

        public InvalidLicenseView()
        {
            InitializeComponent();
        }

        public int ReturnResult { get; set; } = -1;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Win32Helper.HideCloseButton(this);
        }

        private void DisplayLicenseManagerBtn_Click(object sender, RoutedEventArgs e)
        {
            ReturnResult = 1;
            canCloseDlg = true;
            this.Close();
        }

        private void SaveExitBtn_Click(object sender, RoutedEventArgs e)
        {
            ReturnResult = 2;
            canCloseDlg = true;
            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!canCloseDlg)
                e.Cancel = true;

            base.OnClosing(e);
        }
    }
}
