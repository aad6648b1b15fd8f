using Prism.Events;

namespace GalvaTro.Wpf.Util.Extensions
{
    /// <summary>
    /// Program-wide shared objects.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The one event aggregator all pages, servers and devices publish to and subscribe on.
        /// </summary>
        public static IEventAggregator EventAggregator { get; set; } = new EventAggregator();
    }
}
