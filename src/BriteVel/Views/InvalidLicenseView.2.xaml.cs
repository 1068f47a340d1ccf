/*
 * Window that closes only through its two buttons: each one sets ReturnResult and a force-close
 * flag before calling Close, and OnClosing cancels any other close.
 */
using System.ComponentModel;
using System.Windows;

namespace BriteVel.Views
{
    internal partial class InvalidLicenseView
    {
        private bool _forceClose;
        /// <summary>
        /// Stays -1 if no button was pressed; the close button sets 1, the exit button sets 2.
        /// </summary>
        public int ReturnResult { get; set; } = -1;

        #region ctor

        public InvalidLicenseView()
        {
            InitializeComponent();
        }
        #endregion ctor

        private void OnWindowLoaded(object sender, RoutedEventArgs e) => Focus();

        private void CloseBtnClick(object sender, RoutedEventArgs e)
        {
            ReturnResult = 1;
            _forceClose = true;
            Close();
        }

        private void ExitAppBtn_Click(object sender, RoutedEventArgs e)
        {
            ReturnResult = 2;
            _forceClose = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A close not started by a button, such as from the title bar, is cancelled here.
            if (!_forceClose)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }
    }
}
