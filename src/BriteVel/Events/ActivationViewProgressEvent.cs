/*
 * Immutable payload holding a progress message, which is set once through the constructor.
 */
namespace BriteVel.Events
{
    internal class ActivationViewProgressEvent
    {
        public ActivationViewProgressEvent(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}
