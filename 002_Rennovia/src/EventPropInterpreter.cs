/*
 * Turns the event props of an EventLayer into map events, one prop at a time. Only ScrollLayer
 * props are handled here, and InterpretProp is virtual so subclasses can handle other types.
 */
using System.Globalization;

namespace Rennovia
{
    public class EventPropInterpreter
    {
        public void AddEvents(ObjectLayer objectLayer, EventLayer eventProps, Map sourceMap)
        {
            foreach (EventProp eventProp in eventProps.EventProp)
            {
                InterpretProp(objectLayer, eventProp, sourceMap);
            }
        }

        protected virtual void InterpretProp(ObjectLayer objectLayer, EventProp prop, Map sourceMap)
        {

            // Parameter 0 names the layer to scroll and parameter 1 is its scroll multiplier,
            // parsed with the invariant culture so "0.5" reads the same under any locale; the
            // prop's name becomes the event's name.
            if (prop.EventInfo.EventType == EventType.ScrollLayer)
            {
                Layer layerToScroll = sourceMap.FindLayer(prop.EventInfo.Parameters[0].Value);
                float scrollMult = float.Parse(prop.EventInfo.Parameters[1].Value, CultureInfo.InvariantCulture.NumberFormat);
                ScrollLayerEvent scrollEvent = new ScrollLayerEvent(objectLayer, layerToScroll, scrollMult, prop.Name);
                sourceMap.AddEvent(scrollEvent);
            }
        }
    }
}
