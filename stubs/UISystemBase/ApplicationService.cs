// Stand-in for the maker's UISystemBase library (ApplicationService): only the members this program calls.
using Prism.Events;

namespace UISystemBase
{
    /// <summary>
    /// The program's one service object, holding the event aggregator that its parts share.
    /// </summary>
    public class ApplicationService
    {
        public static ApplicationService Instance { get; } = new ApplicationService();

        public IEventAggregator EventAggregator { get; } = new EventAggregator();
    }
}
