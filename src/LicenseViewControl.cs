/*
 * Base for license user controls whose Show and Hide forward to the subclass's Model.
 */
using System.Windows.Controls;

internal abstract class LicenseViewControl : UserControl
{
    public abstract LicenseViewModelBase Model { get; }

    public void Show()
    {
        Model.Show();
    }

    public void Hide()
    {
        Model.Hide();
    }
}
