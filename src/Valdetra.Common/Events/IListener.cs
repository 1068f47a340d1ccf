// A receiver of messages of type T sent through the EventAggregator.
namespace Valdetra.Common.Events
{
    public interface IListener<T>
    {
        void Handle(T message);
    }
}
