// An ObservableCollection that raises its collection changes on the thread it was created on (the UI thread).
namespace Valdetra.Common.Helpers
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows.Threading;

    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (dispatcher.CheckAccess())
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                dispatcher.Invoke(new Action(() => base.OnCollectionChanged(e)));
            }
        }
    }
}
