/// <summary>
/// Holds a busy flag and whether the busy work may be cancelled. The constructor requires the busy
/// flag and defaults cancel to false, and both stay settable afterwards.
/// </summary>
internal class BusyIndicatorState
{
    #region Members

    private bool _isBusy;
    private bool _canCancel;

    #endregion

    #region Constructors

    public BusyIndicatorState(bool isBusy, bool canCancel = false)
    {
        this.IsBusy = isBusy;
        this.CanCancel = canCancel;
    }

    #endregion

    #region Properties

    public bool IsBusy
    {
        get { return _isBusy; }
        set { _isBusy = value; }
    }

    public bool CanCancel
    {
        get { return _canCancel; }
        set { _canCancel = value; }
    }

    #endregion
}
