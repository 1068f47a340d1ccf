/// <summary>
/// Immutable wrapper around one message string, set in the constructor and read through Message; a
/// null message is kept as null.
/// </summary>
internal class MessageContent
{
    #region Members

    private readonly string _message;

    #endregion

    #region Constructors

    public MessageContent(string message)
    {
        _message = message;
    }

    #endregion

    #region Properties

    public string Message
    {
        get { return _message; }
    }

    #endregion
}
