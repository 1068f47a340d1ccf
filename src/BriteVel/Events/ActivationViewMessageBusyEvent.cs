/*
 * Busy-state payload recording whether work is running and whether it may be cancelled;
 * cancellation defaults to false.
 */
namespace BriteVel.Events
{
    internal class ActivationViewMessageBusyEvent
    {
        public ActivationViewMessageBusyEvent(bool isBusy, bool canCancel = false)
        {
            this.IsBusy = isBusy;
            this.CanCancel = canCancel;
        }

        public bool IsBusy { get; set; }

        public bool CanCancel { get; set; }
    }
}
