/*
 * Internal enum with two values, Error and Success, for tagging a message's icon.
 */
namespace BriteVel.Events
{
    internal enum MessageIcon
    {
        Error,
        Success
    }
}
