/*
 * Keeps event markers as tiles on a layer of their own, so each EventProp is stored twice: once in
 * the typed eventProp list used for export, and once in the inherited tileList that holds the
 * layer's tiles. AddEventProp, RemoveEventProp and Import each change both lists together, which
 * keeps the two in step. Import builds props from XML, and Export writes them back under an
 * EventLayer element.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using System.Xml;

namespace Rennovia
{
    public class EventLayer:TileLayer
    {
        /// <summary>
        /// The same list is exposed both as this public field and through the read-only EventProp
        /// property, so callers can change it without going through AddEventProp or
        /// RemoveEventProp.
        /// </summary>
        public List<EventProp> eventProp;
        public List<EventProp> EventProp
        {
            get { return eventProp; }
        }

        public EventLayer(SceneManager sceneManager, Camera layerCam, int layerDepth)
            :base(sceneManager, Vector3.Zero, layerCam, layerDepth, "AddEventLayer")
        {
            this.eventProp = new List<EventProp>();
            this.instanceable = false;
        }

        public void AddEventProp(Vector2 pos, EventTypeInfo eventTypeInfo)
        {
            // The EventProp constructor stores a Clone() of eventTypeInfo, so later edits to the
            // caller's object do not reach this prop.
            EventProp prop = new EventProp(pos, this, eventTypeInfo);
            this.eventProp.Add(prop);           
            this.tileList.Add(prop);
        }

        public void AddEventProp(EventProp prop)
        {
            this.eventProp.Add(prop);
            this.tileList.Add(prop);
        }

        public void RemoveEventProp(EventProp prop)
        {
           this.eventProp.Remove(prop);
           this.tileList.Remove(prop);
        }

        public void ClearProps()
        {
            // Walks backwards because RemoveEventProp shrinks eventProp on each pass. Indexing
            // forwards would skip every second prop.
            for (int i = this.eventProp.Count - 1; i > -1; i--)
                this.RemoveEventProp(this.eventProp[i]);
        }

        #region IExportable Members

        public override void Import(XElement node)
        {
            XElement xmlNode = node;

            // Descendants searches at any depth, so EventProp elements nested anywhere under the
            // node are loaded.
            var propNodes = xmlNode.Descendants("EventProp");

            foreach (XElement xmlProp in propNodes)
            {
                // The AddEnemy type is only a starting value. prop.Import replaces the type,
                // appends the stored parameters and calls FillProp again.
                EventProp prop = new EventProp(Vector2.Zero, this, new EventTypeInfo(EventType.AddEnemy));
                prop.Import(xmlProp);
                this.eventProp.Add(prop);
                this.tileList.Add(prop);               
            }
        }

        public override void Export(XmlWriter writer)
        {
            writer.WriteStartElement("EventLayer");

            // Import does not read NumEventProps. It counts the EventProp elements it finds
            // instead.
            writer.WriteElementString("NumEventProps", this.eventProp.Count.ToString());

            writer.WriteStartElement("EventProps");

            foreach (EventProp prop in this.eventProp)
                prop.Export(writer);

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        #endregion
    }
}
