/*
 * Holds an ordered list of tiles, animates them on each Update, and draws them in batches.
 * BufferTiles packs four vertices per visible tile into a staging array. Whenever the vertex limit
 * is hit or the texture changes, it flushes the batch so far through UnloadBuffer, leaving the
 * last batch for Draw to flush. Tiles are imported and exported as XML under a TileLayer element,
 * together with a shadow mode. LightLayer reuses this machinery and adds flickering light sprites
 * as ordinary tiles in the same list.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace Rennovia
{
    //Tile list
    public class TileLayer : Layer, TextureStorageable
    {
        /// <summary>
        /// List order is draw order; consecutive tiles that share a texture fall into one batch, so
        /// interleaved textures cause more draw calls.
        /// </summary>
        protected List<Tile> tileList;
        
        /// <summary>
        /// Defaults to Multiply; in this class it is only stored, imported and exported.
        /// </summary>
        protected ShadowMode shadowMode;

        /// <summary>
        /// Set by BufferTiles when any tile is visible; UnloadBuffer draws nothing while it is
        /// false, so BufferTiles must run first.
        /// </summary>
        protected bool drawnAny;

        protected PrimitiveBuffer<VertexPositionColorTexture> buffer;
        /// <summary>
        /// Staging array of maxVerts entries; each tile writes its four vertices here before
        /// buffer.SetVerts copies a batch.
        /// </summary>
        protected VertexPositionColorTexture[] verts;

        public ShadowMode ShadowMode { get { return shadowMode; } set { shadowMode = value; } }

        public override Vector2 Pos { get { return deviation; } set { deviation = value; } }

        public List<Tile> Tiles { get { return tileList; } }


        public TileLayer(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth,layerName)
        {
            tileList = new List<Tile>();
            shadowMode = ShadowMode.Multiply;
            maxVerts = 7000;
            Initialize();
        }

        protected override void Initialize()
        {
            // Both the buffer and the array are sized from maxVerts, so maxVerts must be set
            // before Initialize runs, as the constructor does.
            buffer = sceneManager.Media.CreateColTexBuffer(maxVerts, maxVerts * 3, true, true);
            verts = new VertexPositionColorTexture[maxVerts];

            base.Initialize();
        }

        public Tile FindTile(string name)
        {
            for (int i = 0; i < tileList.Count; i++)
            {
                // The first case-insensitive match in the current culture wins; null is returned
                // when nothing matches.
                if (tileList[i].Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    return tileList[i];
            }
            return null;
        }

        protected void BufferTiles()
        {
            // If tileList empty
            if (tileList.Count == 0)
                return;

            drawnAny = false;
            int count = tileList.Count;
            int i = 0,
                j = 0;

            if (name == "ObjectLayer_TileLayer")
                name = "ObjectLayer_TileLayer";

            while (i < count)
            {
                // Check if tile can be drawn
                if (tileList[i].Visible)
                {
                    drawnAny = true;
                    // j is 0 only for the first visible tile, whose texture becomes the first
                    // batch texture.
                    if (j == 0)
                        currentTex = tileList[i].Texture;

                    // j counts vertices including the current tile, so this tile's slot starts at
                    // j - 4.
                    j += 4;
                    // If there are too many objects to be buffered, or the current texture is different
                    if (j >= buffer.VertLimit || (currentTex != tileList[i].Texture && j>0))
                    {
                        // Unload the buffer, sending all the tiles thus far into the buffer
                        buffer.SetVerts(verts, j - 4);
                        // Flushes the earlier tiles and restarts with the current tile at slot 0.
                        // For textures A, A, B, the third tile reaches j = 12, sends 8 vertices
                        // drawn with A, then writes B at index 0.
                        j = 4;
                        UnloadBuffer();
                        // Changed only after UnloadBuffer has bound currentTex, so the flushed
                        // batch is drawn with the old texture.
                        currentTex = tileList[i].Texture;
                    }

                    tileList[i].AddToArray(verts, j - 4);
                    
                }
                i++;
            }
            // When no tile is visible, the buffer is left untouched and drawnAny stays false, so
            // Draw's following UnloadBuffer skips drawing.
            if (!drawnAny)
                return;
            sceneManager.Graphics.SetVertexBuffer(null);
            // Stages the final batch of j vertices without drawing it; Draw's UnloadBuffer call
            // draws it.
            buffer.SetVerts(verts, j);
            
        }

        protected void UnloadBuffer()
        {
            if (!Visible|| !drawnAny)
                return;
            PrepareRendering();

            buffer.MakeCurrentBuffer();
            sceneManager.Graphics.Textures[0] = currentTex;
            shader.DrawBuffer(buffer);
            camera.Parallax = Vector3.Zero;
            camera.Update();
        }

        public void AddTile(Tile tile)
        {
            tileList.Add(tile);
            // The tile records this layer as its owner; adding it to another layer later
            // overwrites that.
            tile.Owner = this;
        }
        public void InsertTile(Tile tile, int index)
        {
            tileList.Insert(index, tile);
            tile.Owner = this;
        }
        public void RemoveTile(Tile tile)
        {
            tileList.Remove(tile);
            // Owner is cleared even when the tile was not in the list.
            tile.Owner = null;
        }

        public override void Update()
        {
            // Hidden layers do not advance their tiles' animations.
            if (!visible)
                return;
            base.Update();

            // Tiles receive 17 times the delta left by base.Update; Light.Update reads the same
            // scaled field.
            timeDelta *= 17f;

            foreach (Tile tile in tileList)
            {
                tile.Update(timeDelta);
            }
        }

        public override void Draw()
        {
            if (RennoviaSettings.Debug.DisableTiles)
                return;
            sceneManager.ChangeFiltering(TextureFilter.Point);
            sceneManager.ChangeBlendMode(BlendMode);
            // Filtering and blend mode are applied even when the list is empty.
            if (tileList.Count == 0)
                return;
            BufferTiles();
            UnloadBuffer();
        }

        public override void Import(XElement node)
        {
            base.Import(node);
            XElement shadowNode = node.Element("ShadowMode");
            if (shadowNode != null)
                shadowMode = (ShadowMode)Enum.Parse(typeof(ShadowMode), shadowNode.Value);
            // Descendants also matches Tile elements nested at any depth below this node.
            IEnumerable<XElement> collNodes = node.Descendants("Tile");
            foreach (XElement n in collNodes) //Go through each Tile node
            {
                Tile tile = new Tile(this, null, new Rectangle(0,0,32,32), Vector2.Zero, Vector3.Zero, Vector2.One, Vector3.Zero, false, false);    //Create empty tile
                // The default name counts tiles already in the list: a layer named Back gets
                // Back_Tile0, Back_Tile1 and so on, before tile.Import reads the node.
                tile.Name = name + "_Tile" + tileList.Count;    // Rename
                tile.Import(n);

                AddTile(tile);
            }
        }

        public override void Export(XmlWriter writer)
        {
            writer.WriteStartElement("TileLayer");
            base.Export(writer);
            // Written after the base content, matching the ShadowMode element that Import reads.
            writer.WriteElementString("ShadowMode", shadowMode.ToString());

            foreach (Tile t in tileList)
                t.Export(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns a list of the textures used by the tile layer.
        /// </summary>
        public List<Texture2D> GetTextures()
        {
            List<Texture2D> returnMe = new List<Texture2D>();
            foreach (Tile t in tileList)
                if (!returnMe.Contains(t.Texture)) returnMe.Add(t.Texture);
            return returnMe;
        }
    }

    /// <summary>
    /// Lights are tiles in the inherited list, drawn by TileLayer.Draw with Blend.One, and the
    /// layer is excluded from post-processing.
    /// </summary>
    public class LightLayer : TileLayer
    {
        protected List<Light> lights;

        public LightLayer(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
            lights = new List<Light>();
            BlendMode = Blend.One;
            postProcessable = false;
        }

        public Light AddLight(Vector2 pos)
        {
            // Each light gets a flicker rate of 100 and an off time of 40.
            Light l = new Light(this, pos, Vector2.One, 100, 40);
            lights.Add(l);
            return l;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override void Update()
        {
            base.Update();
            // Lights tick after base.Update, so they see the scaled timeDelta. They keep ticking
            // even when base.Update returns early for a hidden layer.
            foreach (Light l in lights)
                l.Update();
        }

        public class Light
        {
            protected Tile tile;
            protected Color color;

            public Vector2 Pos { get { return tile.Pos; } set { tile.Pos = value; } }

            protected int flickerRate;
            protected int flickerTime;
            protected float counter;
            protected LightLayer owner;

            /// <summary>
            /// Creates a new light for the light layer
            /// </summary>
            /// <param name="ownerLayer">The lightlayer owner of this light</param>
            /// <param name="pos">The position of the world light on the world</param>
            /// <param name="scale">The scale of the light</param>
            /// <param name="flickerResetRate">The time until the light starts re-appearing</param>
            /// <param name="noLightTime">How long the light stays off for</param>
            public Light(LightLayer ownerLayer, Vector2 pos, Vector2 scale, int flickerResetRate, int noLightTime)
            {
                owner = ownerLayer;
                CreateTile();
                Pos = pos;
                flickerRate = flickerResetRate;
                flickerTime = noLightTime;
                tile.Scale = scale;
                // Random start phase between 0 and the full on-plus-off cycle, so lights don't
                // flicker in step.
                counter = Gus.NextInt(0, flickerTime + flickerRate);
            }

            protected void CreateTile()
            {
                Rectangle rect = new Rectangle(0,0,256,256);
                Texture2D tileTex = owner.sceneManager.Media.CreateTexture2DFromFile("light.png");
                tile = new Tile(owner, tileTex, rect, Vector2.Zero, new Vector3((float)rect.Width / 2, (float)rect.Height / 2, 0.0f), Vector2.One, Vector3.Zero, false, false);
                color = new Color(32, 24, 8);
                tile.SetVertColour(-1, color);
                owner.AddTile(tile);
            }

            /// <summary>
            /// Updates the light's information
            /// </summary>
            public void Update()
            {
                // Counts time from the last reset, across both the lit and the dark phase.
                counter += owner.timeDelta;

                if (tile.Visible)
                {
                    // counter is not reset on hiding, so the dark phase runs until it passes
                    // flickerRate + flickerTime.
                    if (counter > flickerRate)
                        tile.Visible = false;
                    return;
                }
                // With AddLight's values, a light is visible until the counter passes 100 and dark
                // until it passes 140, then the counter resets to 0.
                if (counter > flickerRate + flickerTime)
                {
                    tile.Visible = true;
                    counter = 0;
                }
            }
        }
    }
}
