/*
 * Payload that pairs message text with an icon for display in the activation view.
 */
namespace BriteVel.Events
{
    internal class ActivationViewMessageEvent
    {
        public string Message { get; set; }

        public MessageIcon Icon { get; set; }
    }

}
