/*
 * Top-level licensing window that prepares shared services before it builds its view model. It
 * registers an event aggregator only if none exists yet, then registers the caller's validator and
 * a fresh view manager service that holds this window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using Valdetra.Common.Events;
using Valdetra.Common.Helpers;
using Valdetra.Common.Services;
using BriteVel.Core;
using BriteVel.Core.Validators;
using BriteVel.Events;
using BriteVel.Services;
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// Interaction logic for ActivationView.xaml
    /// </summary>
    internal partial class ActivationView : Window
    {
        public ActivationView(BaseValdetraLicenseValidator licenseValidator)
        {
            InitializeComponent();
            
            // Make sure the event bus and view manager service are initialized first.
            if (ServiceFactory.Get<EventAggregator>() == null)
            {
                ServiceFactory.Register(new EventAggregator());
            }

            ServiceFactory.Register(licenseValidator);

            var viewManager = new ViewManagerService();
            ServiceFactory.Register(viewManager);

            viewManager.RegisterWindow(this);

            // Runs after the registrations, so the view model can resolve them; Close is passed in
            // so the view model can end the window itself.
            DataContext = new ActivationViewModel(Close);
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            Activate();
        }

        public void LinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the hyperlink's URI through the shell, which hands it to the default handler.
            Process.Start(e.Uri.ToString());
        }
    }
}
