/*
 * Reuses the cloud activation screen for trials but replaces activation with a single attempt. On
 * a worker, the key is activated and the licence type stored. If the validator still reports no
 * licence type, the current view just refreshes; otherwise it switches to the cloud activation
 * method.
 */
using Valdetra.Common.Helpers;
using System.Windows;


namespace BriteVel.ViewModels
{
    using Common;
    using Core;
    using Views;
    using System;
    using BriteVel.Models;
    using BriteVel.Data;


    internal class TrialActivationViewModel : CloudActivationViewModel
    {
        protected override async void Activate(object obj)
        {
            if (await RunAsync(() =>
            {
                LicenseValidator.ActivateKey(this.ActivationKey);
                LicenseValidator.StoreLicenseType();
            }))
            {
                if (LicenseValidator.QlmLicenseType == LicenseTypes.NotDefined)
                {
                    EventAggregator.SendMessage<Events.ActivationViewRefreshEvent>();
                }
                else
                {
                    var arg = new Events.ActivationViewRefreshEvent { ChangeToActivationType = typeof(Core.Methods.CloudActivationMethod) };
                    EventAggregator.SendMessage(arg);
                }
            }
        }

        public TrialActivationViewModel()
            : base()
        {
        }
    }
}
