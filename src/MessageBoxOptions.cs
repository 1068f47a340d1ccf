/// <summary>
/// Mutable holder for a message box's text and its icon, which is given as a BinaryState; both keep
/// their default values until set.
/// </summary>
internal class MessageBoxOptions
{
    #region Properties

    private string _message;
    public string Message
    {
        get { return _message; }
        set { _message = value; }
    }
    private BinaryState _icon;

    public BinaryState Icon
    {
        get { return _icon; }
        set { _icon = value; }
    }

    #endregion
}
