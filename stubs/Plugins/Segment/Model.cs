// Stand-in for Segment.Model of Analytics.NET: the dictionaries and options the app sends with its calls.
namespace Segment.Model
{
    public class Dict : Dictionary<string, object>
    {
    }

    public class Properties : Dict
    {
    }

    public class Traits : Dict
    {
    }

    public class Context : Dict
    {
        public new Context Add(string key, object val)
        {
            base.Add(key, val);
            return this;
        }
    }

    public class Options
    {
        public Context Context { get; private set; }

        public string AnonymousId { get; private set; }

        /// <summary>
        /// Integration name to whether events go to it.
        /// </summary>
        public Dictionary<string, object> Integrations { get; } = new Dictionary<string, object>();

        public Options SetContext(Context context)
        {
            Context = context;
            return this;
        }

        public Options SetAnonymousId(string anonymousId)
        {
            AnonymousId = anonymousId;
            return this;
        }

        public Options SetIntegration(string integration, bool enabled)
        {
            Integrations[integration] = enabled;
            return this;
        }
    }
}
