/*
 * Asks the dialog, through the event bus, to replace its content with the cloud activation view.
 */
using BriteVel.Views;

internal class CloudActivationViewModel : LicenseViewModelBase2
{
    protected override void RequestActivationView(object obj)
    {
        var message = new ViewChangeMessage();
        message.View = Views.GetView<CloudActivationView>();

        EventBus.SendMessage(message);
    }
}
