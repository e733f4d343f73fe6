/*
 * Pairs an event type with a list of name/value string parameters. Clone copies every parameter
 * into new EventParam objects, so changing the copy's parameters leaves the source untouched.
 */
using System.Collections.Generic;

namespace Rennovia
{
    /// <summary>
    /// Store data for the event, because we start out defining events in stages
    /// </summary>
    public class EventParam
    {
        public string Name;
        public string Value;

        public EventParam(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public class EventTypeInfo
    {
        public EventType EventType;
        public List<EventParam> Parameters;

        /// <summary>
        /// The given list is stored by reference, so the caller and this object share it.
        /// </summary>
        public EventTypeInfo(EventType EventType, List<EventParam> Params)
        {
            this.EventType = EventType;
            this.Parameters = Params;
        }

        public EventTypeInfo(EventType EventType)
        {
            this.EventType = EventType;
            this.Parameters = new List<EventParam>();
        }

        /// <summary>
        /// Copies each parameter into a fresh object and assigns EventType directly.
        /// </summary>
        public EventTypeInfo Clone()
        {
            EventTypeInfo i = new EventTypeInfo(EventType);

            foreach (EventParam p in Parameters)
                i.Parameters.Add(new EventParam(p.Name, p.Value));

            return i;
        }
        
    }
}
