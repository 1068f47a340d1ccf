/*
 * Model for the trial view that copies the validator's error message and connection state at
 * construction and fixes the evaluation length at 30 days.
 */
using BriteVel.Core;

internal class EvaluationViewModel : LicenseViewModelBase2
{
    #region Constructors

    public EvaluationViewModel()
    {
        ErrorMessage = Validator.ErrorMessage;
        NumEvaluationDays = 30;
        IsConnected = Validator.IsConnected;
    }

    #endregion

    #region Properties

    private bool _isConnected = true;

    public override bool IsConnected
    {
        get { return _isConnected; }
        protected set { _isConnected = value; }
    }

    public int NumEvaluationDays { get; set; }

    public int EvaluationRemainingDays { get; set; }

    #endregion

    #region Methods

    protected override void ExecuteActivation(object obj)
    {
        // When another license type is active, the validator is switched to Standalone and its
        // settings are reapplied before the base activation runs, so activation always proceeds as
        // Standalone.
        if (Validator.LicenseType != LicenseTypes.Standalone)
        {
            Validator.DefaultLicenseType = LicenseTypes.Standalone;
            Validator.ApplyLicenseSettings();
        }

        base.ExecuteActivation(obj);
    }

    #endregion
}
