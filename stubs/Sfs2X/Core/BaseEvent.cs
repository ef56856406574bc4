// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Core): events with a type and a parameter map, dispatched by SmartFox.ProcessEvents.
using System.Collections.Generic;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        protected string type;
        protected IDictionary<string, object> arguments;
        protected object target;

        public BaseEvent(string type) : this(type, null)
        {
        }

        public BaseEvent(string type, IDictionary<string, object> args)
        {
            this.type = type;
            this.arguments = args ?? new Dictionary<string, object>();
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public IDictionary<string, object> Params
        {
            get { return arguments; }
            set { arguments = value; }
        }

        public object Target
        {
            get { return target; }
            set { target = value; }
        }

        public BaseEvent Clone()
        {
            return new BaseEvent(type, new Dictionary<string, object>(arguments));
        }

        public override string ToString()
        {
            return type + " [" + (target == null ? "null" : target.ToString()) + "]";
        }
    }
}
