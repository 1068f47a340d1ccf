// Sends messages to every added listener that handles their type, on the UI thread it was created on.
namespace Valdetra.Common.Events
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;

    public class EventAggregator
    {
        private readonly List<object> listeners = new List<object>();
        private readonly Dispatcher dispatcher;

        public EventAggregator()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void AddListener(object listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        public void SendMessage<T>() where T : new()
        {
            SendMessage(new T());
        }

        public void SendMessage<T>(T message)
        {
            if (dispatcher.CheckAccess())
            {
                Deliver(message);
            }
            else
            {
                dispatcher.Invoke(new Action(() => Deliver(message)));
            }
        }

        private void Deliver<T>(T message)
        {
            object[] current;
            lock (listeners)
            {
                current = listeners.ToArray();
            }

            foreach (object listener in current)
            {
                if (listener is IListener<T> handler)
                {
                    handler.Handle(message);
                }
            }
        }
    }
}
