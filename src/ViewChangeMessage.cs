/*
 * Payload for a requested view switch, naming the target by activation type, view instance or
 * license-type flag; every field is optional.
 */
using System;

internal class ViewChangeMessage
{
    #region Properties

    public Type ChangeToActivationType { get; set; }
    public ViewControl ChangeToView { get; set; }
    public bool ChangeToLicenseTypeView { get; set; }

    #endregion
}
