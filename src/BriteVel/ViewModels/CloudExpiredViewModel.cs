/*
 * Behaves like the trial-expired screen, except that Enter asks the dialog shell to show the cloud
 * activation view.
 */
using BriteVel.Events;
using BriteVel.Views;


namespace BriteVel.ViewModels
{
    internal class CloudExpiredViewModel : TrialExpiredViewModel
    {
        protected override void OnEnterKey(object obj)
        {
            EventAggregator.SendMessage(new ActivationViewRefreshEvent
            { ChangeToView = ViewManager.GetView<CloudActivationView>() });
        }
    }
}
