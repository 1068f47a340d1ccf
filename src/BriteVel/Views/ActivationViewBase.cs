/*
 * Lets the activation window treat every activation control alike: each subclass supplies its view
 * model through Model, and Validate and LoadParameters just forward to it.
 */
using System.Windows.Controls;
using BriteVel.ViewModels;

namespace BriteVel.Views
{
    /// <summary>
    /// A base user control for the activation views. This provides a level of convenience for the 
    /// <see cref="ActivationView"/>.
    /// </summary>
    internal abstract class ActivationViewBase : UserControl
    {
        public abstract ActivationViewModelBase Model { get; }

        public void Validate()
        {
            Model.Validate();
        }

        public void LoadParameters()
        {
            Model.LoadParameters();
        }
    }
}
