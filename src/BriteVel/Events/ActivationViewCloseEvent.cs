/*
 * Empty marker message whose type alone carries the signal; it holds no data.
 */
namespace BriteVel.Events
{
    internal class ActivationViewCloseEvent
    {
    }
}
