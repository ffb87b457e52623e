// Stand-in for Segment's Analytics.NET: nothing leaves the machine; every call is recorded in Analytics.Client.Sent.
using Segment.Model;

namespace Segment
{
    public static class Analytics
    {
        /// <summary>
        /// Null until Initialize.
        /// </summary>
        public static SegmentClient Client { get; private set; }

        public static void Initialize(string writeKey)
        {
            Client = new SegmentClient();
        }
    }

    /// <summary>
    /// Not named Client: with using Segment and using static Segment.Analytics a type of that name
    /// would make the property Analytics.Client ambiguous.
    /// </summary>
    public class SegmentClient
    {
        /// <summary>
        /// Every call, oldest first: Kind is track, identify or screen; Name the event or screen name;
        /// Data the properties or traits. Lock it while reading.
        /// </summary>
        public List<(string Kind, string UserId, string Name, IDictionary<string, object> Data, Options Options)> Sent { get; } = new();

        public void Track(string userId, string eventName, Options options)
        {
            Record("track", userId, eventName, null, options);
        }

        public void Track(string userId, string eventName, IDictionary<string, object> properties, Options options)
        {
            Record("track", userId, eventName, properties, options);
        }

        public void Identify(string userId, IDictionary<string, object> traits, Options options)
        {
            Record("identify", userId, null, traits, options);
        }

        public void Screen(string userId, string name, IDictionary<string, object> properties, Options options)
        {
            Record("screen", userId, name, properties, options);
        }

        /// <summary>
        /// Calls are recorded as they come, so none waits to be flushed.
        /// </summary>
        public void Flush()
        {
        }

        private void Record(string kind, string userId, string name, IDictionary<string, object> data, Options options)
        {
            lock (Sent)
                Sent.Add((kind, userId, name, data, options));
        }
    }

    public static class Logger
    {
        public enum Level
        {
            Debug,
            Info,
            Warn,
            Error
        }
    }
}
