/*
 * Hosts the activation window: it registers an event aggregator (only when none is registered
 * yet), the supplied license validator and a new view registry with the service factory, adds
 * itself to that registry, and binds a view model that is handed the window's Close method.
 */
using System;
using System.Windows;
using System.Windows.Navigation;

using Valdetra.Common.Events;
using Valdetra.Common.Services;
using BriteVel.Core.Validators;

namespace BriteVel.Views
{
    internal partial class ActivationView
    {
        public ActivationView(LicenseValidator licenseValidator)
        {
            InitializeComponent();

            // A null result is taken to mean no aggregator is registered, so one created earlier
            // is kept and shared.
            if (ServiceFactory.Get<EventAggregator>() == null)
            {
                ServiceFactory.Register(new EventAggregator());
            }

            ServiceFactory.Register(licenseValidator);

            var viewRegistry = new ViewRegistry();
            ServiceFactory.Register(viewRegistry);
            viewRegistry.RegisterWindow(this);

            // Passing Close lets the view model end the window without holding a reference to it.
            DataContext = new ActivationViewModel(Close);
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            Activate();
        }

        /// <summary>
        /// Opens the help link's absolute address with the system's default handler.
        /// </summary>
        public void OnHelpLinkNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
