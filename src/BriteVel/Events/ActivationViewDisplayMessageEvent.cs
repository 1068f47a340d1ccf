/*
 * Event payload carrying a single flag for whether a message is displayed.
 */
namespace BriteVel.Events
{
    internal class ActivationViewDisplayMessageEvent
    {
        public bool DisplayMessage { get; set; }
    }
}
