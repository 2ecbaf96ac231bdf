// Stand-in for Prism's event aggregator (Prism is not served by the package registry). The program
// hands it to its view models; none of them publishes or subscribes to an event yet.
namespace Prism.Events
{
    public interface IEventAggregator
    {
    }

    public class EventAggregator : IEventAggregator
    {
    }
}
