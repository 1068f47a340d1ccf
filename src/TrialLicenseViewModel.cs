/*
 * Backs the trial license view. One command passes the server installer URL to a download helper,
 * and the close command records evaluation licensing and then closes the dialog.
 */
using Valdetra.Common.Helpers;
using BriteVel.Common;
using BriteVel.Core;

internal class TrialLicenseViewModel : LicenseViewModelBase
{
    private RelayCommand downloadCommand;

    public RelayCommand DownloadCommand
    {
        get { return downloadCommand; }
        set { downloadCommand = value; }
    }

    public TrialLicenseViewModel()
    {
        DownloadCommand = new RelayCommand(DownloadServerSetup);
    }

    private void DownloadServerSetup(object obj)
    {
        DownloadHelper.Setup(Defaults.ServerInstallerUrl);
    }

    protected override void ExecuteActivation(object obj)
    {
        // The change is written only when the stored type differs, so repeated closes do not
        // rewrite it.
        if (Validator.GetLicenseTypes() != LicenseTypes.Evaluation)
        {
            Validator.SetLicenseTypes(LicenseTypes.Evaluation);
            Validator.Write();
        }

        base.ExecuteActivation(obj);
    }
}
