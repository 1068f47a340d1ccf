namespace BriteVel.Events
{
    using System;
    using BriteVel.Views;

    internal class ActivationViewRefreshEvent
    {
        public Type ChangeToActivationType { get; set; }

        public ActivationViewBase ChangeToView { get; set; }

        public bool ChangeToLicenseTypeView { get; set; }

        // here you can add more parameters to assist you in providing dynamic behavior
    }
}
