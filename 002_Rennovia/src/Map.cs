/*
 * Holds one level's layers, collision terrain objects and events, together with its bounds and
 * bloom settings, and moves them into and out of the running scene. Import reads bounds, bloom
 * values and TileLayer, ParticleSystem and TweenActor elements from XML, then passes the same node
 * to the terrain. Export writes the same data back inside a "Map" element. SynchronizeToScene
 * pushes layers to the scene manager, terrain objects to the terrain and events to the object
 * layer, then resets bloom; DesynchronizeFromScene reverses it. AddLayer and RemoveLayer update
 * the scene manager and the list together, but Import only fills the list, so imported layers
 * reach the scene only through SynchronizeToScene.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Rennovia
{
    public class Map : Entity2D, TextureStorageable
    {
        //Map variables

        private List<Layer> layerList;
        private string mapPath;

        /// <summary>
        /// Bounds of the map; MapWidth and MapHeight are derived as max minus min, so a min of
        /// (0,0) and a max of (640,480) gives 640 by 480.
        /// </summary>
        private Vector2 minPoint;
        private Vector2 maxPoint;

        //Bloom Set Values
        private float luminance, bloomThreshold, bloomBrightness;

        /// <summary>
        /// Layer that events are registered with during synchronization; the second constructor
        /// looks it up by type from the scene manager.
        /// </summary>
        protected ObjectLayer objectLayer;

        private List<TerrainObject> terrainObjects;
        protected List<Event> eventList;        

        protected bool isStartMap;
        protected Camera cam;
        protected SceneManager sceneManager;

        public bool IsStartMap
        {
            get { return isStartMap; }
            set { this.isStartMap = value; }
        }

        public float Luminance { get { return this.luminance; } set { this.luminance = value; } }

        public float Threshold { get { return this.bloomThreshold; } set { this.bloomThreshold = value; } }

        public float Brightness { get { return this.bloomBrightness; } set { this.bloomBrightness = value; } }

        public Vector2 MaxPoint { get { return this.maxPoint; } set { maxPoint = value; } }
        public Vector2 MinPoint { get { return this.minPoint; } set { minPoint = value; } }

        public string MapPath { get { return mapPath; } }
        public List<Layer> LayerList { get { return layerList; } }
        public List<Event> EventList { get { return eventList; } }

        public float MapWidth { get { return maxPoint.X - minPoint.X; } }

        public float MapHeight { get { return maxPoint.Y - minPoint.Y; } }

        /// <summary>
        /// Write-only; assigns the same deviation to each layer currently in the list, so layers
        /// added afterwards keep their own value.
        /// </summary>
        public Vector2 SetDeviation
        {
            set
            {
                foreach (Layer l in layerList)
                {
                    l.Deviation = value;
                }
            }
        }

        /// <summary>
        /// Counts tiles only in layers whose exact runtime type is TileLayer, because GetType is
        /// compared rather than using "is"; tile layers holding 10 and 5 tiles give 15.
        /// </summary>
        public int NumTiles
        {
            get
            {
                int count = 0;
                for (int i = 0; i < layerList.Count; i++)
                {
                    if (layerList[i].GetType() == typeof(TileLayer))
                    {
                        TileLayer tileLayer = (TileLayer)layerList[i];
                        foreach (Tile t in tileLayer.Tiles)
                            count++;
                    }
                }
                return count;
            }
        }

        public List<TerrainObject> CollisionObjects
        {
            get { return this.terrainObjects; }
        }

        /// <summary>
        /// Takes the scene manager and camera from the given object layer, so both constructors end
        /// with the same three references set.
        /// </summary>
        public Map(ObjectLayer objectLayer, string mapName)
        {
            layerList = new List<Layer>();
            terrainObjects = new List<TerrainObject>();
            eventList = new List<Event>();
            sceneManager = objectLayer.SceneManager;
            cam = objectLayer.LayerCamera;
            this.objectLayer = objectLayer;
            this.isStartMap = false;
            name = mapName;
        }

        /// <summary>
        /// The object layer is found by type in the scene manager instead of being passed in.
        /// </summary>
        public Map(SceneManager renderer, Camera sourceCam, string mapName)
        {
            layerList = new List<Layer>();
            terrainObjects = new List<TerrainObject>();
            eventList = new List<Event>();
            sceneManager = renderer;
            cam = sourceCam;
            objectLayer = (ObjectLayer)renderer.FindLayer(typeof(ObjectLayer));
            name = mapName;
        }

        /// <summary>
        /// An event already contained in the list is ignored, so adding twice leaves one entry.
        /// </summary>
        public void AddEvent(Event e)
        {
            if (this.eventList.Contains(e))
                return;
            
            eventList.Add(e);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift the next unchecked element into the current
        /// index; every event whose name matches, ignoring case, is removed, and the object layer
        /// is not touched.
        /// </summary>
        public void RemoveEvent(string name)
        {
            for (int i = this.eventList.Count - 1; i > -1; i--)
            {
                if (this.eventList[i].Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    this.eventList.RemoveAt(i);
            }
        }

        public void RemoveEvent(Event e)
        {
            this.eventList.Remove(e);
        }

        /// <summary>
        /// Searches in a fixed order and returns the first hit: layer names and tile names compare
        /// case-sensitively, events and terrain objects ignore case, so a layer named "door" hides
        /// an event named "Door". Returns null when nothing matches.
        /// </summary>
        public object FindObject(string name)
        {
            foreach (Layer l in layerList)
            {
                if (l.Name == name)
                    return l;
                if (l.GetType() == typeof(TileLayer))
                {
                    TileLayer t = (TileLayer)l;
                    foreach (Tile tile in t.Tiles)
                    {
                        if (tile.Name == name)
                            return tile;
                    }
                }
            }
            foreach (Event e in eventList)
            {
                if (e.Name.Equals(name,StringComparison.CurrentCultureIgnoreCase))
                    return e;
            }
            foreach (TerrainObject t in terrainObjects)
            {
                if (t.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Returns a new list of layers whose depth equals the argument exactly; empty when none
        /// match.
        /// </summary>
        public List<Layer> FindLayers(int depth)
        {
            List<Layer> layers = new List<Layer>();

            foreach (Layer l in layerList)
            {
                if (l.Depth == depth)
                    layers.Add(l);
            }

            return layers;
        }

        /// <summary>
        /// Case-insensitive; returns the first match in list order, or null.
        /// </summary>
        public Layer FindLayer(string name)
        {
            foreach (Layer l in layerList)
                if (l.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return l;
                }
            return null;
        }

        public void AddCollisionObject(TerrainObject terObject)
        {
            terrainObjects.Add(terObject);
        }

        /// <summary>
        /// Must be called after Import for the map's content to appear, since Import does not
        /// register anything with the scene. Each event is refreshed right after it is added, and
        /// bloom is reset last from this map's values.
        /// </summary>
        public void SynchronizeToScene(Terrain terrain)
        {
            //Add Layers to objectLayer
            foreach (Layer l in layerList)
            {
                sceneManager.AddLayer(l);
            }

            //Add TerrainObjects to terrain
            foreach (TerrainObject r in terrainObjects)
            {
                terrain.AddCollisionObject(r);
            }

            //Add Events
            foreach (Event e in eventList)
            {
                objectLayer.AddEvent(e);
                e.Refresh();
            }
                
            // Reset Bloom to Luminance of current map  
            sceneManager.ResetBloom(this.luminance, this.bloomThreshold, this.bloomBrightness);
        }

        /// <summary>
        /// The inner backwards loop removes a layer from the scene manager only if it is found
        /// there, so layers never synchronized are skipped.
        /// </summary>
        public void DesynchronizeFromScene(Terrain terrain)
        {
            //Remove Layers from ObjectLayer
            foreach (Layer l in layerList)
            {
                for (int i = sceneManager.Layers.Count - 1; i > -1; i--)
                {
                    Layer layer = sceneManager.Layers[i];
                    if (l == layer)
                    {
                        sceneManager.RemoveLayer(l);
                    }
                }

            }

            //Remove TerrainObjects from terrain
            foreach (TerrainObject to in terrainObjects)
            {
                terrain.RemoveCollisionObject(to);
            }

            //Remove Events
            for (int i = eventList.Count - 1; i > -1; i--)
            {
                Event e = eventList[i];
                if (!e.Persistent)
                {
                    e.Undo();
                    objectLayer.RemoveEvent(e);
                }
                if(e.RemoveOnMapChange)
                    this.eventList.Remove(e);
            }           
        }

        /// <summary>
        /// Registers the layer with the scene first, then keeps the list ordered by Layer.LayerSort
        /// and sets the back reference to this map.
        /// </summary>
        public void AddLayer(Layer l)
        {
            sceneManager.AddLayer(l);
            this.layerList.Add(l);
            this.layerList.Sort(Layer.LayerSort);

            l.Map = this;
        }

        /// <summary>
        /// Clears the layer's back reference so it no longer points at this map.
        /// </summary>
        public void RemoveLayer(Layer l)
        {
            sceneManager.RemoveLayer(l);
            this.layerList.Remove(l);
            l.Map = null;
        }

        public void Update()
        {
        }     

        #region IExportable Members

        /// <summary>
        /// Elements that are missing leave the current values unchanged. Descendants searches the
        /// whole subtree, not just direct children. Floats are parsed with the invariant culture to
        /// match Export.
        /// </summary>
        public void Import(XElement node, Terrain terrain)
        {
            base.Import(node);

            XElement mapNode;

            mapNode = RennoviaGlobal.FirstElement(node.Descendants("MinPoint"));

            if (mapNode != null)
            {
                this.minPoint = MathFunctions.Vector2FromString(mapNode.Value);
            }

            mapNode= RennoviaGlobal.FirstElement(node.Descendants("MaxPoint"));
            if (mapNode != null)
            {
                this.maxPoint = MathFunctions.Vector2FromString(mapNode.Value);
            }

            mapNode = RennoviaGlobal.FirstElement(node.Descendants("Luminance"));

            if (mapNode != null)
                this.luminance = float.Parse(mapNode.Value, CultureInfo.InvariantCulture.NumberFormat);

            mapNode = RennoviaGlobal.FirstElement(node.Descendants("BloomBrightness"));

            if (mapNode != null)
                this.bloomBrightness = float.Parse(mapNode.Value, CultureInfo.InvariantCulture.NumberFormat);

            mapNode = RennoviaGlobal.FirstElement(node.Descendants("BloomThreshold"));

            if (mapNode != null)
                this.bloomThreshold = float.Parse(mapNode.Value, CultureInfo.InvariantCulture.NumberFormat);

            var layerNodes = node.Descendants("TileLayer");

            TileLayer layer;
            foreach (XElement n in layerNodes)
            {
                // The default name uses the list count at creation, so for map "Town" two tile
                // layers and then a particle system become "Town_Layer0", "Town_Layer1" and
                // "Town_ParticleSystem2"; the layer's own Import may replace it. Imported layers
                // are appended without sorting, unlike AddLayer.
                layer = new TileLayer(sceneManager, Vector3.Zero, cam, 0, name + "_Layer" + layerList.Count);
                layer.Import(n);

                this.layerList.Add(layer);
                layer.Map = this;
            }

            layerNodes = node.Descendants("ParticleSystem");
            CustomParticleSystem particleSys;
            foreach (XElement n in layerNodes)
            {
                particleSys = new CustomParticleSystem(sceneManager, Vector3.Zero, cam, 0, name + "_ParticleSystem" + layerList.Count);
                particleSys.Import(n);
                // Reinitialize runs after Import so the particle system is rebuilt from the values
                // just read.
                particleSys.Reinitialize();
                this.layerList.Add(particleSys);
                particleSys.Map = this;
            }

            layerNodes = node.Descendants("TweenActor");
            TweenActor tweenActor;
            foreach (XElement n in layerNodes)
            {
                tweenActor = new TweenActor(sceneManager, Vector3.Zero, cam, 0, name + "_Actor" + layerList.Count);
                tweenActor.Import(n);
                this.layerList.Add(tweenActor);
                tweenActor.Map = this;
            }

            // The terrain reads its collision data from the same map node and receives this map.
            terrain.Import(node, this);
        }

        /// <summary>
        /// Bloom values are written with the invariant culture; Import looks elements up by name,
        /// so their order here does not matter. Terrain objects are exported by the terrain inside
        /// this Map element, before it is closed.
        /// </summary>
        public void Export(XmlWriter writer, Terrain terrain)
        {
            writer.WriteStartElement("Map");
            base.Export(writer);

            writer.WriteElementString("MinPoint", minPoint.ToString());
            writer.WriteElementString("MaxPoint", maxPoint.ToString());

            writer.WriteElementString("Luminance", this.luminance.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("BloomThreshold", this.bloomThreshold.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("BloomBrightness", this.bloomBrightness.ToString(CultureInfo.InvariantCulture));

            foreach (Layer layer in LayerList)
            {
                layer.Export(writer);
            }

            terrain.Export(writer, terrainObjects);

            writer.WriteEndElement();
        }

        #endregion

        #region TextureStorable Members

        /// <summary>
        /// Collects textures from every layer implementing TextureStorageable, keeping first-seen
        /// order and skipping textures already gathered, so a texture shared by two layers appears
        /// once.
        /// </summary>
        public List<Texture2D> GetTextures()
        {
            List<Texture2D> textures = new List<Texture2D>();

            foreach(Layer l in this.layerList)
            {
                if(l is TextureStorageable)
                {
                    List<Texture2D> layerTexs = ((TextureStorageable)l).GetTextures();
                    foreach (Texture2D tex in layerTexs)
                        if (!textures.Contains(tex))
                            textures.Add(tex);
                }                
            }

            return textures;
        }

        #endregion
    }
}
