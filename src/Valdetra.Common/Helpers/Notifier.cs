// Base class for view models: raises PropertyChanged for one property or for all of them.
namespace Valdetra.Common.Helpers
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells bindings that every property may have changed.
        /// </summary>
        protected void OnUpdateProperties()
        {
            OnPropertyChanged(string.Empty);
        }
    }
}
