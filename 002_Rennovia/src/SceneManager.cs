/*
 * Owns a scene's layers and runs each frame through a chain of post-processing shader passes.
 * Update steps the bloom and motion-blur effects and then every layer, unless Paused. Draw has
 * RenderChain render the post-processable layers into two ping-pong render targets, one pass at a
 * time. It shows the last target written in each viewport, and in two-player mode that is the top
 * and bottom halves. It then draws the layers that skip post-processing, the caption and the black
 * border straight onto the back buffer. An ObjectLayer must be added before Draw runs, because
 * Draw reads its two-player flags.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    /// <summary>
    /// Members are named to match the Xmlable interface, but Import and Export add no data here.
    /// </summary>
    public class SceneManager : Xmlable
    {
        protected GraphicsDevice graphicsDevice;
        protected ContentManager contentXNA;
        protected Blend currentBlendMode;

        protected List<Layer> layerList;
        protected RenderChain renderChain;
        protected MediaManager mediaManager;
        protected BloomEffect bloom;
        protected MotionBlurEffect motionBlur;
        protected ObjectLayer objLayer;

        protected Viewport p1Port;
        protected Viewport p2Port;
        protected Viewport defaultPort;
        protected SpriteBatch spriteBatch;
        protected Rectangle lineRect;
        protected Rectangle vertRect;
        protected Vector2 linePos;
        protected Vector2 lineScale;
        protected Vector2 vertScale;
        protected Vector2 fadeScale;

        protected int layerStart = 0;
        protected string captionText = "";

        /// <summary>
        /// Static, so it is shared by every SceneManager; it is true only while InitializeScene is
        /// running.
        /// </summary>
        public static bool InitializingScene;
        /// <summary>
        /// Set by the constructor so that the first Draw reapplies the recorded blend mode before
        /// anything is drawn.
        /// </summary>
        bool bRenderStateNeedsReset;
        public FadeOut FadeOut { get; set; }
        #region Get/Set
        public GraphicsDevice Graphics
        {
            get { return graphicsDevice; }
            set { graphicsDevice = value; }
        }
        public MediaManager Media { get { return mediaManager; } }
        public ContentManager Content { get { return contentXNA; } }
        public RenderChain RenderingChain { get { return renderChain; } }
        public List<Layer> Layers { get { return layerList; } }
        public MotionBlurEffect MotionBlur { get { return motionBlur; } }
        public BloomEffect Bloom { get { return bloom; } }
        public Viewport P1Port { get { return p1Port; } }
        public Viewport P2Port { get { return p2Port; } }
        public Viewport DefaultPort { get { return defaultPort; } }
        /// <summary>
        /// Counts only layers whose runtime type is exactly TileLayer, so subclasses of TileLayer
        /// are not included, and it walks every tile on each read.
        /// </summary>
        public int NumTiles
        {
            get
            {
                int tiles = 0;
                for (int i = 0; i < layerList.Count; i++)
                {
                    if (layerList[i].GetType() == typeof(TileLayer))
                    {
                        TileLayer tLayer = (TileLayer)layerList[i];
                        foreach (Tile t in tLayer.Tiles) { tiles += 1; }
                    }
                }
                return tiles;
            }
        }
        public bool Paused { get; set; }
        #endregion

        #region Post Processing
        /// <summary>
        /// These values are copied into the pass parameters only when AddPostProcessing runs, so
        /// set them before that call; later changes do not reach passes that already exist.
        /// </summary>
        protected float pp_threshold;
        protected float pp_brightness = 1f;
        protected float pp_saturation = 0.55f;

        public void SetPostProcessingValues(float threshold, float brightness, float saturation)
        {
            pp_threshold = threshold;
            pp_brightness = brightness;
            pp_saturation = saturation;
        }

        /// <summary>
        /// Appends three passes in this order: Standard, the "square" bloom pass and saturate. Each
        /// call adds them again rather than replacing them, so calling it twice leaves six extra
        /// passes in the chain.
        /// </summary>
        public void AddPostProcessing()
        {
            // Fall Back
            renderChain.AddPass("Standard", "Standard");

            System.Math.Sin((float)(TimeHelper.GetRandTicks * 0.01f));
            // Bloom
            Shader pass = renderChain.AddPass("square", "");
            // These parameters belong to this pass's own Shader copy; RenderBloom sets the shared
            // "square" shader separately from the bloom effect.
            pass.Parameters["bloomThreshold"].SetValue(pp_threshold);
            pass.Parameters["bloomBrightness"].SetValue(pp_brightness);

            // Saturate
            pass = renderChain.AddPass("saturate", "");
            pass.Parameters["saturation"].SetValue(pp_saturation);
        }

        #endregion

        #region Constructor and Init
        /// <summary>
        /// Order matters here: the device must be stored before InitializeScene reads its viewport,
        /// and InitializeScene builds the render chain, which loads shaders through this instance.
        /// </summary>
        public SceneManager(GraphicsDevice graphics, ContentManager contentManager)
        {
            InitializingScene = false;

            graphicsDevice = graphics;
            contentXNA = contentManager;

            mediaManager = new MediaManager(this);

            InitializeScene();
            bRenderStateNeedsReset = true;
            spriteBatch = new SpriteBatch(graphics);

            // A 128x1 strip and a 1x128 strip of the white texture are stretched to draw every
            // divider, border and fade rectangle.
            lineRect = new Rectangle(0, 0, 128, 1);
            vertRect = new Rectangle(0, 0, 1, 128);
            // Horizontal bars span the full width at 8 pixels tall: with a 1280-wide back buffer,
            // X is 1280/128 = 10, so 128*10 = 1280 by 1*8 = 8 pixels.
            lineScale = new Vector2(RennoviaSettings.Display.BackBufferDimensions.X / lineRect.Width, 8);
            vertScale = new Vector2(8, RennoviaSettings.Display.BackBufferDimensions.Y / lineRect.Height);
            fadeScale = new Vector2(lineScale.X, lineScale.Y);
            // Centres the 8-pixel divider vertically: for a height of 720, Y is 360 - 8/2 = 356.
            linePos = new Vector2(0, RennoviaSettings.Display.BackBufferDimensions.Y / 2 - lineRect.Height * lineScale.Y / 2);
        }
        #endregion

        #region Drawing and Updating
        /// <summary>
        /// Layers with PostProcessable set are drawn only inside RenderChain.BufferTargets, and the
        /// rest are drawn after the chain's output. This keeps them free of bloom and shader passes
        /// and draws them once over the whole screen, even in two-player mode.
        /// </summary>
        public void Draw()
        {
            if (bRenderStateNeedsReset)
            {
                ResetRenderState();
                bRenderStateNeedsReset = false;
            }

            // InverseSourceAlpha selects BlendState.NonPremultiplied in ChangeBlendMode.
            ChangeBlendMode(Blend.InverseSourceAlpha);

            graphicsDevice.Clear(Color.Black);
            AccumulateShadows();

            // Are we drawing 2 player?
            if (objLayer.Is2Player && !objLayer.LayerCamera.RestrictTo1PView)
            {
                graphicsDevice.Viewport = p1Port;
                renderChain.BufferTargets();
                renderChain.DrawTargets(ref p1Port);

                // The flag is set between the two buffer passes so that the second BufferTargets
                // call redraws the layers with it on. It is cleared afterwards so the next frame's
                // first viewport starts with it off.
                objLayer.LayerCamera.UsingSecondCamera = true;
                objLayer.LayerCamera.Update();

                graphicsDevice.Viewport = p2Port;
                renderChain.BufferTargets();
                renderChain.DrawTargets(ref p2Port);

                objLayer.LayerCamera.UsingSecondCamera = false;
            }
            else
            {
                graphicsDevice.Viewport = defaultPort;
                renderChain.BufferTargets();
                renderChain.DrawTargets(ref defaultPort);
            }

            // The viewport goes back to the full screen so the divider, unprocessed layers,
            // caption and border below use whole-screen coordinates.
            Graphics.Viewport = defaultPort;

            if (objLayer.Is2Player && !objLayer.LayerCamera.RestrictTo1PView)
                Draw2PLine();

            // Drawn after the chain's output and bloom, so these layers sit on top of the
            // post-processed image.
            DrawNonPostProcessableScene();

            DrawCaption();
            DrawEdgeLine();
        }

        /// <summary>
        /// Draws nothing when captionText is null or empty. Otherwise it centres the text
        /// horizontally on the back buffer, with its top 32 pixels above the bottom of the current
        /// viewport's title-safe area.
        /// </summary>
        protected void DrawCaption()
        {
            if (captionText == "" || captionText == null)
                return;

            Rectangle titleSafeArea = graphicsDevice.Viewport.TitleSafeArea;
            spriteBatch.Begin();
            spriteBatch.DrawString(GameFonts.TitleSpriteFont, captionText, new Vector2(RennoviaSettings.Display.BackBufferDimensions.X / 2 - GameFonts.TitleSpriteFont.MeasureString(captionText).X / 2, titleSafeArea.Bottom - 32), Color.White);
            spriteBatch.End();
        }

        public void SetCaptionText(string text)
        {
            captionText = text;
        }

        /// <summary>
        /// Draws the 8-pixel black bar from linePos across the full width to split the top and
        /// bottom viewports.
        /// </summary>
        protected void Draw2PLine()
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.Draw(MediaManager.WhiteTexture, linePos, lineRect, Color.Black, 0, Vector2.Zero, lineScale, SpriteEffects.None, 0);
            spriteBatch.End();
        }

        /// <summary>
        /// Frames the screen with 8-pixel black bars on the top, left, bottom and right edges, then
        /// optionally covers everything with the fade colour.
        /// </summary>
        protected void DrawEdgeLine()
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.Draw(MediaManager.WhiteTexture, Vector2.Zero, lineRect, Color.Black, 0, Vector2.Zero, lineScale,                    SpriteEffects.None, 0);
            spriteBatch.Draw(MediaManager.WhiteTexture, Vector2.Zero, vertRect, Color.Black, 0, Vector2.Zero, vertScale,                    SpriteEffects.None, 0);
            // The bottom and right bars are offset 8 pixels in from the far edges so they lie
            // inside the back buffer.
            spriteBatch.Draw(MediaManager.WhiteTexture, new Vector2(0, RennoviaSettings.Display.BackBufferDimensions.Y - 8), lineRect, Color.Black, 0, Vector2.Zero, lineScale, SpriteEffects.None, 0);
            spriteBatch.Draw(MediaManager.WhiteTexture, new Vector2(RennoviaSettings.Display.BackBufferDimensions.X - 8, 0), vertRect, Color.Black, 0, Vector2.Zero, vertScale, SpriteEffects.None, 0);

            // Attempt at a flicker-free fade
            if (FadeOut != null && FadeOut.IsActive)
            {
                // Scaling the 128x1 strip by (width/128, height) covers the whole back buffer, so
                // the fade is drawn in the same batch as the border and over everything else.
                spriteBatch.Draw(MediaManager.WhiteTexture, Vector2.Zero, lineRect, FadeOut.Colour, 0, Vector2.Zero,
                    new Vector2(lineScale.X, vertScale.Y), SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// ReenterRoom is not guarded by DisableReset, so the new luminance, threshold and
        /// brightness take effect even when Reset returns early.
        /// </summary>
        public void ResetBloom(float luminance, float threshold, float brightness)
        {
            bloom.Reset();
            bloom.ReenterRoom(luminance, threshold, brightness);
        }

        /// <summary>
        /// Effects step before layers, and layers update in their sorted order. Paused only stops
        /// updates; Draw still renders.
        /// </summary>
        public void Update()
        {
            if (Paused)
                return;

            motionBlur.Update();
            bloom.Update();

            for (int i = 0; i < layerList.Count; i++)
            {
                layerList[i].Update();
            }
        }

        #endregion

        #region Modifying Scene Contents

        /// <summary>
        /// Returns null, and adds nothing, when this exact layer is already present. It also
        /// returns null when the layer is not Instanceable and a layer of the same type or a
        /// subclass is already listed. Otherwise the layer is added, the list is re-sorted and the
        /// layer is returned.
        /// </summary>
        public Layer AddLayer(Layer layer)
        {
            if (layerList.Contains(layer))
                return null;

            // Only the first ObjectLayer is kept as objLayer. It is recorded before the type check
            // below, so it is stored even if the add is then refused.
            if (objLayer == null && layer is ObjectLayer)
                objLayer = (ObjectLayer)layer;

            if (!layer.Instanceable) // Checks to make sure a new layer of the same type isn't meant to be added
            {
                Layer l = FindLayer(layer.GetType());

                if (l != null)
                    return null;
            }

            layerList.Add(layer);
            // The list is re-sorted on every add, so indices into Layers can change after any
            // AddLayer call.
            layerList.Sort(new System.Comparison<Layer>(Layer.LayerSort));

            return layer;
        }

        public void SortLayers()
        {
            layerList.Sort(new System.Comparison<Layer>(Layer.LayerSort));
        }

        public void RemoveLayer(Layer layer)
        {
            layerList.Remove(layer);
        }

        /// <summary>
        /// Disposes before removing; a null argument just makes the Remove call find nothing.
        /// </summary>
        public void RemoveAndDisposeLayer(Layer layer)
        {
            if (layer != null)
                layer.Dispose();
            layerList.Remove(layer);
        }

        /// <summary>
        /// Removes every entry that is == to one of the map's layers without disposing it.
        /// Iterating backwards keeps RemoveAt from skipping the element that slides into the freed
        /// slot.
        /// </summary>
        public void RemoveLayers(Map map)
        {
            foreach (Layer l in map.LayerList)
            {
                for (int i = layerList.Count - 1; i > -1; i--)
                {
                    if (l == layerList[i])
                        layerList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns the first match in sorted order or null. The non-exact branch uses
        /// string.Contains, which is case-sensitive, so "Tile" matches "BigTileLayer" but not
        /// "tiles".
        /// </summary>
        public Layer FindLayer(string name, bool exact)
        {
            foreach (Layer l in layerList)
            {
                if (exact)
                {
                    if (l.Name == name)
                        return l;
                }
                else
                {
                    if (l.Name.Contains(name))
                        return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first layer, in sorted order, whose type equals the given type or derives
        /// from it, or null when there is none.
        /// </summary>
        public Layer FindLayer(System.Type type)
        {
            foreach (Layer c in layerList)
            {
                System.Type checkedType = c.GetType();
                if (checkedType.IsSubclassOf(type) || checkedType == type)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Uses the same type-or-subclass test as FindLayer, but collects every match; the result
        /// is an empty array when nothing matches.
        /// </summary>
        public Layer[] FindLayers(System.Type type)
        {
            List<Layer> l = new List<Layer>();

            foreach (Layer c in layerList)
            {
                System.Type checkedType = c.GetType();
                if (checkedType.IsSubclassOf(type) || checkedType == type)
                    l.Add(c);
            }
            return l.ToArray();
        }
        #endregion

        #region Rendering and Displaying
        /// <summary>
        /// Builds a fresh layer list, render chain and effects, then lays out the viewports. It
        /// sets the static InitializingScene flag while it runs.
        /// </summary>
        protected void InitializeScene()
        {
            InitializingScene = true;

            layerList = new List<Layer>();

            // Creating the RenderChain also creates its render targets and camera and loads every
            // post-process shader, so the graphics device must already be set.
            renderChain = new RenderChain(this);
            bloom = new BloomEffect(this);
            motionBlur = new MotionBlurEffect(this);

            renderChain.AddPass("Standard", "Standard");

            // Copies the device viewport first, then overwrites its rectangle with the back-buffer
            // size.
            defaultPort = graphicsDevice.Viewport;
            defaultPort.X = 0;
            defaultPort.Y = 0;
            defaultPort.Width = (int)RennoviaSettings.Display.BackBufferDimensions.X;
            defaultPort.Height = (int)RennoviaSettings.Display.BackBufferDimensions.Y;

            // Each player's viewport is the full width and half the height: for 1280x720, p1Port
            // is (0,0,1280,360) and p2Port is (0,360,1280,360). Integer division gives each half
            // 360 rows even for a height of 721.
            p1Port.X = 0;
            p1Port.Y = 0;
            p1Port.Width = (int)RennoviaSettings.Display.BackBufferDimensions.X;
            p1Port.Height = (int)RennoviaSettings.Display.BackBufferDimensions.Y / 2;

            p2Port = defaultPort;
            p2Port.X = 0;
            p2Port.Y = (int)RennoviaSettings.Display.BackBufferDimensions.Y / 2;
            p2Port.Width = (int)RennoviaSettings.Display.BackBufferDimensions.X;
            p2Port.Height = (int)RennoviaSettings.Display.BackBufferDimensions.Y / 2;

            InitializingScene = false;
        }

        /// <summary>
        /// Disposes and removes layers from the end of the list. With bUnloadContent it also
        /// unloads media, cuts the pass chain back to a single Standard pass and resets bloom.
        /// </summary>
        public void Reinitialize(bool bUnloadContent)
        {
            for (int i = layerList.Count - 1; i > -1; i--)
            {
                layerList[i].Dispose();
                layerList.RemoveAt(i);
            }
            // Cleared so that the next ObjectLayer added becomes the scene's object layer again.
            objLayer = null;
            if (bUnloadContent)
            {
                mediaManager.UnloadContent(true);
                FlushRenderChain();
                bloom.Reset();
            }
        }

        protected void AccumulateShadows()
        {

        }

        /// <summary>
        /// Called only from BufferTargets as the first pass, and starts at layerStart, which this
        /// class sets to 0.
        /// </summary>
        protected void DrawPostProcessableScene()
        {
            for (int i = layerStart; i < layerList.Count; i++)
            {
                if (layerList[i].PostProcessable)
                    layerList[i].Draw();
            }
        }

        protected void DrawNonPostProcessableScene()
        {
            for (int i = 0; i < layerList.Count; i++)
            {
                if (!layerList[i].PostProcessable)
                    layerList[i].Draw();
            }
        }

        #endregion

        /// <summary>
        /// Disposes layers but leaves them in layerList; Reset brings back render targets that
        /// report Disposed, and it reloads media.
        /// </summary>
        public void Dispose(bool unloadAll)
        {
            renderChain.Dispose();
            mediaManager.Dispose(unloadAll);
            for (int i = layerList.Count - 1; i > -1; i--)
                layerList[i].Dispose();
        }

        public void Reset(bool loadAll)
        {
            renderChain.Reset();
            mediaManager.LoadContent(loadAll);
        }

        #region Shader Things
        /// <summary>
        /// Adds pass and returns pass if there were no errors
        /// </summary>
        public Shader AddPass(string shaderName, string technique)
        {
            return renderChain.AddPass(shaderName, technique);
        }

        /// <summary>
        /// Unlike RenderChain.Flush alone, the Standard pass is then added again through AddPass,
        /// so the chain holds two Standard entries.
        /// </summary>
        public void FlushRenderChain()
        {
            renderChain.Flush();
            renderChain.AddPass("Standard", "Standard");
        }

        /// <summary>
        /// Removes the last pass; with an empty chain the index is -1 and List.RemoveAt throws.
        /// </summary>
        public void RemovePass()
        {
            renderChain.RemovePass(renderChain.NumPasses - 1);
        }

        public void RemovePass(int index)
        {
            renderChain.RemovePass(index);
        }

        public void RemovePass(string shaderName, string technique)
        {
            renderChain.RemovePass(shaderName, technique);
        }

        /// <summary>
        /// Swaps the pass with its neighbour above or below; shifting index 0 up or the last index
        /// down throws.
        /// </summary>
        public void ShiftPass(int index, bool shiftUp)
        {
            renderChain.ShiftPass(index, shiftUp);
        }

        /// <summary>
        /// Clear and ClearTargets both end in RenderChain.ClearTargets, which fills both ping-pong
        /// targets with the configured clear colour.
        /// </summary>
        public void Clear()
        {
            renderChain.ClearTargets();
        }

        public void ClearTargets()
        {
            Clear();
            renderChain.ClearTargets();
        }

        /// <summary>
        /// The requested mode is recorded even when it has no case below. In that situation the
        /// device blend state is left as it was, but ResetRenderState will later reapply the
        /// recorded value.
        /// </summary>
        public void ChangeBlendMode(Blend bMode)
        {
            currentBlendMode = bMode;
            // InverseSourceAlpha and DestinationAlpha both map to NonPremultiplied, One maps to
            // Additive and Zero maps to Opaque.
            switch (bMode)
            {
                case Blend.InverseSourceAlpha:
                case Blend.DestinationAlpha:
                    graphicsDevice.BlendState = BlendState.NonPremultiplied; break;
                case Blend.One: graphicsDevice.BlendState = BlendState.Additive; break;
                case Blend.Zero: graphicsDevice.BlendState = BlendState.Opaque; break;
            }
        }

        public void ChangeFiltering(TextureFilter filter)
        {
            SamplerState tFilter = new SamplerState();

            tFilter = SamplerState.PointClamp;
            graphicsDevice.SamplerStates[0] = tFilter;
        }
        #endregion

        /// <summary>
        /// Reapplies the last recorded blend mode, so the device state matches currentBlendMode
        /// after the first Draw.
        /// </summary>
        protected void ResetRenderState()
        {
            ChangeBlendMode(currentBlendMode);
        }

        #region Import/Export
        public void Import(XElement node)
        {
        }

        public void Export(XmlWriter writer)
        {

        }
        #endregion

        #region Content Ordered
        /// <summary>
        /// Base for effects that move a working value toward a target value by a fixed step on each
        /// Update.
        /// </summary>
        public abstract class LinearEffects
        {
            protected SceneManager sceneManager;
            protected float targetValue;
            protected float workValue;
            protected float speed;
            protected bool enabled;

            #region Get/Set
            public float Speed
            {
                get { return speed; }
                set { speed = value; }
            }

            public virtual bool Enabled
            {
                get { return enabled; }
                set { enabled = value; }
            }

            public float TargetValue
            {
                get { return targetValue; }
                set { targetValue = value; }
            }

            /// <summary>
            /// Exposes the working value that Update moves, not the target.
            /// </summary>
            public float ActiveValue
            {
                get { return workValue; }
            }
            #endregion

            public LinearEffects(SceneManager sceneManagerOwner)
            {
                sceneManager = sceneManagerOwner;
                speed = 0.001f;
                enabled = true;
                targetValue = 0;
                workValue = 0;
            }

            /// <summary>
            /// Steps workValue by speed toward targetValue until EqualsToPlace reports them equal
            /// to 0.0001. With speed 0.001, moving from 0 to 0.01 takes about 10 updates.
            /// </summary>
            public virtual void Update()
            {
                if (!MathFunctions.EqualsToPlace(workValue, targetValue, 0.0001f))
                {
                    if (workValue < targetValue) workValue += speed;
                    else workValue -= speed;
                }
            }
        }

        /// <summary>
        /// Ramps the bloom threshold up and the brightness down toward their targets. RenderBloom
        /// reads the current working values every frame.
        /// </summary>
        public class BloomEffect : LinearEffects
        {
            protected float workThreshold;
            protected float workBrightness;

            protected float threshold;
            protected float brightness;
            protected float luminance;
            protected bool adaptive;

            /// <summary>
            /// When true, Reset returns without doing anything.
            /// </summary>
            bool disableReset = false;

            #region Get/Set
            public bool DisableReset
            {
                get { return disableReset; }
                set { disableReset = value; }
            }

            /// <summary>
            /// Threshold and Brightness return the working values, which can lag behind the targets
            /// set by ReenterRoom.
            /// </summary>
            public float Threshold
            {
                get { return workThreshold; }
            }

            public float Brightness
            {
                get { return workBrightness; }
            }

            public bool Adaptive
            {
                get { return adaptive; }
                set { adaptive = value; }
            }
            #endregion

            public BloomEffect(SceneManager sceneManager) : base(sceneManager)
            {
                enabled = true;
                adaptive = true;
                disableReset = false;
                speed = 0.001f;
                luminance = 0;
            }

            /// <summary>
            /// Sets each target and its working value together, so the new threshold and brightness
            /// apply at once with no ramp.
            /// </summary>
            public void ReenterRoom(float newLuminance, float newThreshold, float newBrightness)
            {
                brightness = workBrightness = newBrightness;
                luminance = newLuminance;
                threshold = workThreshold = newThreshold;
            }

            /// <summary>
            /// Re-applies the stored luminance, threshold and brightness through ReenterRoom,
            /// snapping the working values back onto their targets.
            /// </summary>
            public void Reset()
            {
                if (disableReset)
                    return;

                float prevLE = luminance;
                luminance = 0;
                ReenterRoom(prevLE, threshold, brightness);
            }

            public void SetFromMotionBlur()
            {

            }

            /// <summary>
            /// The threshold rises first. While it is below target, brightness is left alone,
            /// because the method returns early. Once the threshold is snapped to target,
            /// brightness drops by speed/2 per update until it is no longer above its target. With
            /// speed 0.001 and threshold moving from 0.1 to 0.2, that first stage takes about 100
            /// updates.
            /// </summary>
            public override void Update()
            {
                if (workThreshold < threshold)
                {
                    workThreshold += speed;
                    return;
                }
                workThreshold = threshold;

                if (workBrightness > brightness) workBrightness -= speed / 2;
                else workBrightness = brightness;
            }
        }

        /// <summary>
        /// Adds or removes the "MotionBlur.fx" pass when it is switched on or off, and feeds its
        /// blur factor to that pass each update.
        /// </summary>
        public class MotionBlurEffect : LinearEffects
        {
            protected EffectParameter blurParam;

            #region Get/Set
            /// <summary>
            /// Setting Enabled goes through SetMotionBlur, so the shader pass is added or removed
            /// along with the flag.
            /// </summary>
            public override bool Enabled
            {
                get
                {
                    return base.Enabled;
                }
                set
                {
                    SetMotionBlur(value);
                }
            }
            #endregion

            public MotionBlurEffect(SceneManager sceneManager) : base(sceneManager)
            {
                enabled = false;
                targetValue = 0.5f;
            }

            /// <summary>
            /// Scales a bloom value by the part not taken by blur: with the default target of 0.5,
            /// an input of 0.8 gives 0.4.
            /// </summary>
            public float ComputeBloom(float bloomTarget)
            {
                return bloomTarget * (1 - targetValue);
            }

            /// <summary>
            /// Does nothing when the value is unchanged, so repeated enables do not add more
            /// passes.
            /// </summary>
            public void SetMotionBlur(bool value)
            {
                if (value == enabled) return;
                enabled = value;

                if (enabled) AddMotionBlur();
                else RemoveMotionBlur();
            }

            /// <summary>
            /// Copies the target straight into the working value each frame, with no ramp, then
            /// pushes it into the shader's "motionBlurFactor" parameter.
            /// </summary>
            public override void Update()
            {
                if (!enabled)
                    return;

                workValue = targetValue;
                blurParam.SetValue(workValue);
            }

            protected void AddMotionBlur()
            {
                // The pass is added only when none is present, and blurParam is bound only here,
                // to the new pass's parameter.
                if (!sceneManager.RenderingChain.ContainsPass("MotionBlur.fx", ""))
                {
                    Shader pass = sceneManager.AddPass("MotionBlur.fx", "");
                    blurParam = pass.Parameters["motionBlurFactor"];
                }
                sceneManager.bloom.SetFromMotionBlur();
            }

            protected void RemoveMotionBlur()
            {
                if (sceneManager.RenderingChain.ContainsPass("MotionBlur.fx", ""))
                {
                    sceneManager.RemovePass("MotionBlur.fx", "");
                }
                sceneManager.bloom.SetFromMotionBlur();
            }
        }

        /// <summary>
        /// Holds the loaded post-process shaders and the ordered list of passes. It renders through
        /// two full-size targets in turn, plus a half-size bloom target.
        /// </summary>
        public class RenderChain
        {
            /// <summary>
            /// Index of the target written last; DrawTargets and RenderBloom read from it after
            /// BufferTargets.
            /// </summary>
            protected int curTarget;
            protected int curLayer;

            protected Dictionary<string, Shader> shaders;
            protected List<Shader> passes;
            protected SceneManager renderer;
            /// <summary>
            /// The two ping-pong render targets used by BufferTargets.
            /// </summary>
            protected RenderTarget[] targets;
            /// <summary>
            /// Half the back-buffer size in each dimension, and drawn scaled back up to the full
            /// screen.
            /// </summary>
            protected RenderTarget bloomTarget;

            protected Camera camera;

            #region Getters/Setters
            protected RenderTarget currentTarget { get { return targets[curTarget]; } }
            protected int numTargets { get { return 2; } }
            public RenderTarget[] Targets { get { return targets; } }
            public int NumPasses { get { return passes.Count; } }
            public List<Shader> Passes { get { return passes; } set { passes = value; } }
            public Dictionary<string, Shader> Shaders { get { return shaders; } }
            public Camera Camera { get { return camera; } }
            #endregion

            /// <summary>
            /// InitTargets runs before LoadShaders because each loaded Shader is given the camera
            /// that InitTargets creates.
            /// </summary>
            public RenderChain(SceneManager sceneManager)
            {
                renderer = sceneManager;
                InitTargets();

                shaders = new Dictionary<string, Shader>();
                passes = new List<Shader>();

                LoadShaders();
                curTarget = 0;
            }
            
            protected void LoadShaders()
            {
                string home = StringHelper.Home;
                string[] shaderPath =
                {
                    "gaussianblur",
                    "motionblur",
                    "shockwave",
                    "square", //the bloom shader
                    "standard",
                    "wave",
                    "saturate",
                    "scanlines"
                };
                for (int i = 0; i < shaderPath.Length; i++)
                {
                    // The bare name becomes the dictionary key, and the array entry is then
                    // rewritten in place to the path under Shaders\PostProcess. Dictionary.Add
                    // would throw if two entries had the same name.
                    string name = shaderPath.GetValue(i) as string;
                    shaderPath[i] = @"Shaders\PostProcess\" + shaderPath[i];
                    shaders.Add(name, new Shader(shaderPath.GetValue(i) as string, renderer, camera));
                }
            }

            /// <summary>
            /// Builds the two back-buffer-sized targets and a flat camera centred on the screen.
            /// The camera looks from z=1 down at z=0, so target quads map onto screen pixels.
            /// </summary>
            public void InitTargets()
            {
                targets = new RenderTarget[2];
                int w = (int)RennoviaSettings.Display.BackBufferDimensions.X, h = (int)RennoviaSettings.Display.BackBufferDimensions.Y;

                for (int i = 0; i < 2; i++)
                {
                    if (targets[i] != null)
                        targets[i].Dispose();

                    targets[i] = new RenderTarget(renderer, w, h);
                }

                camera = new Camera(new Vector3(w / 2, h / 2, 1), new Vector3(w / 2, h / 2, 0), w, h);

                camera.IsFlat = true;
                camera.UseRotation = true;
                camera.Update();

                // For a 1280x720 back buffer, the bloom target is 640x360, and Scale becomes (2,2)
                // so it is drawn across the whole screen.
                int bloomW = (int)RennoviaSettings.Display.BackBufferDimensions.X / 2;
                int bloomH = (int)RennoviaSettings.Display.BackBufferDimensions.Y / 2;

                bloomTarget = new RenderTarget(renderer, bloomW, bloomH);
                bloomTarget.Scale = RennoviaSettings.Display.BackBufferDimensions / bloomTarget.Dimensions;
                // Blend.One maps to additive blending in ChangeBlendMode.
                bloomTarget.BlendMode = Blend.One;
                bloomTarget.AdjustOrigin = false;
            }

            /// <summary>
            /// Adds pass and returns pass if there were no errors
            /// </summary>
            public Shader AddPass(string shaderName, string technique)
            {
                // Matching ignores case: a loaded shader matches when the file name from its path
                // equals the lowercased request, or equals the request with ".fx" added. Null is
                // returned when no loaded shader matches.
                shaderName = shaderName.ToLower();
                foreach (Shader s in shaders.Values)
                {
                    string path = StringHelper.NameFromPath(s.Path).ToLower();

                    if (path.Equals(shaderName) || path == shaderName + ".fx")
                    {
                        // Each pass is a new Shader built from the loaded one, so its parameters
                        // can be set without touching the shared entry in shaders.
                        Shader newPass = new Shader(s, renderer, camera);
                        passes.Add(newPass);
                        if (technique != "" && technique != null)
                            newPass.CurrentTechnique = newPass.Techniques[technique];
                        return newPass;
                    }
                }
                return null;
            }

            public bool ContainsPass(string shaderName, string technique)
            {
                foreach (Shader s in passes)
                {
                    if (shaderName.Equals(s.Name, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A null or empty technique matches any technique on a pass with that
                        // name. Both comparisons ignore case.
                        if (technique == null || technique == "" || technique.Equals(s.CurrentTechnique.Name, System.StringComparison.CurrentCultureIgnoreCase))
                            return true;
                    }
                }
                return false;
            }

            public void RemovePass(string shaderName, string technique)
            {
                for (int i = passes.Count - 1; i > -1; i--)
                {
                    Shader s = passes[i];
                    // Removes every matching pass. The shader name is a case-insensitive substring
                    // of the path, while the technique test is a case-sensitive substring, so an
                    // empty technique matches every technique.
                    if (s.Path.ToLower().Contains(shaderName.ToLower()) &&
                        s.CurrentTechnique.Name.Contains(technique))
                    {
                        passes.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Leaves one Standard pass so that BufferTargets still has a first pass that draws the
            /// scene.
            /// </summary>
            public void ClearPasses()
            {
                passes.Clear();
                AddPass("Standard", "");
            }

            public void RemovePass(int index)
            {
                passes.RemoveAt(index);
            }

            public void ShiftPass(int index, bool shiftUp)
            {
                Shader passToMove = passes[index];

                if (shiftUp)
                {
                    Shader passToSwap = passes[index - 1];

                    passes[index - 1] = passes[index];
                    passes[index] = passToSwap;
                }
                else
                {
                    Shader passToSwap = passes[index + 1];

                    passes[index + 1] = passes[index];
                    passes[index] = passToSwap;
                }
            }

            /// <summary>
            /// Unlike AddPass, this puts the shared Standard shader from the dictionary into the
            /// chain itself rather than a new Shader built from it.
            /// </summary>
            public void Flush()
            {
                passes.Clear();
                passes.Add(shaders["standard"]);
            }

            /// <summary>
            /// Pass 0 draws the post-processable layers into target 0. Each later pass i writes
            /// into target i%2 by drawing the other target through pass i. With three passes,
            /// target 0 gets the scene, target 1 gets pass 1 applied to target 0, and target 0 gets
            /// pass 2 applied to target 1. curTarget ends at (passes-1)%2.
            /// </summary>
            public void BufferTargets()
            {
                for (int i = 0; i < NumPasses; i++)
                {
                    passes[i].Update();
                    curTarget = i % numTargets;

                    currentTarget.SetShader(passes[i]);
                    currentTarget.Begin(renderer.Graphics);
                    if (i == 0)
                        renderer.DrawPostProcessableScene();
                    else
                    {
                        // For two targets, (i+1)%2 is the target other than the one being written,
                        // which holds the previous pass's output.
                        int nextTarget = ((i + 1) % numTargets);
                        targets[nextTarget].SetShader(passes[i]);
                        targets[nextTarget].DrawTarget();
                    }
                    currentTarget.End(renderer.Graphics);
                }
            }

            /// <summary>
            /// Shows the target last written by BufferTargets in the given viewport, rotated by the
            /// camera's roll, then adds bloom on top if the display setting enables it.
            /// </summary>
            public void DrawTargets(ref Viewport port)
            {
                // With no passes, BufferTargets wrote nothing, so there is nothing to show.
                if (NumPasses == 0) return;
                camera.Update();

                renderer.ChangeBlendMode(currentTarget.BlendMode);
                currentTarget.DrawTarget(ref port, camera.Roll);

                // Render bloom
                if (RennoviaSettings.Display.Bloom)
                    RenderBloom(ref port);

            }

            /// <summary>
            /// Binds each target in turn, clears it to the configured colour and unbinds it.
            /// </summary>
            public void ClearTargets()
            {
                targets[0].Begin(renderer.graphicsDevice);
                renderer.graphicsDevice.Clear(RennoviaSettings.Display.ClearColour);
                targets[0].End(renderer.graphicsDevice);

                targets[1].Begin(renderer.graphicsDevice);
                renderer.graphicsDevice.Clear(RennoviaSettings.Display.ClearColour);
                targets[1].End(renderer.graphicsDevice);
            }


            public void RenderBloom(ref Viewport port)
            {
                // Under no circumstances is the bloom target supposed to fill the entire screen. Keeps it half, but makes it look like it fills the entire screen.

                bloomTarget.Begin(renderer.Graphics);
                // Downsamples the final image into the half-size bloom target through the shared
                // "square" shader. It uses the bloom effect's current working threshold and
                // brightness.
                renderer.graphicsDevice.Clear(Color.Black);

                currentTarget.SetShader(shaders["square"]);
                currentTarget.Shader.ShaderEffect.Parameters["bloomThreshold"].SetValue(renderer.bloom.Threshold);
                currentTarget.Shader.ShaderEffect.Parameters["bloomBrightness"].SetValue(renderer.bloom.Brightness);

                // Scaling by bloomDims/backBuffer (0.5 for a half-size target) makes the whole
                // image fit into the smaller target.
                currentTarget.Scale = bloomTarget.Dimensions / RennoviaSettings.Display.BackBufferDimensions;
                currentTarget.DevRenderTo = true;
                currentTarget.DrawTarget(ref port, camera.Roll);
                bloomTarget.End(renderer.Graphics);

                currentTarget.DevRenderTo = false;

                // The bloom image is then blurred with the Gaussian shader at a scale of 1.5 as it
                // is drawn.
                bloomTarget.SetShader(shaders["gaussianblur"]);
                bloomTarget.Shader.ShaderEffect.Parameters["blurScale"].SetValue(1.5f);

                renderer.ChangeFiltering(TextureFilter.Linear);
                // Additive blending brightens the already-drawn scene instead of replacing it, and
                // the bloom target's Scale of 2 stretches it over the viewport.
                renderer.ChangeBlendMode(Blend.One);
                bloomTarget.DrawTarget(ref port);

                // The scale is put back so that the next DrawTargets draws the target at full
                // size. BufferTargets sets each target's shader again before use, so the square
                // shader left here does not carry over.
                currentTarget.Scale = Vector2.One;

                // Filtering is restored from the display setting after the linear filtering
                // requested for the blur.
                renderer.ChangeFiltering(RennoviaSettings.Display.Filtering ? TextureFilter.Linear : TextureFilter.Point);
            }

            /// <summary>
            /// Disposes both ping-pong targets and the bloom target; Reset later rebuilds only the
            /// ping-pong targets.
            /// </summary>
            public void Dispose()
            {
                foreach (RenderTarget r in targets)
                {
                    r.Dispose();
                }
                bloomTarget.Dispose();
            }

            /// <summary>
            /// Re-creates any ping-pong target that reports Disposed, using its previous width and
            /// height.
            /// </summary>
            public void Reset()
            {
                foreach (RenderTarget r in targets)
                {
                    if (r.Disposed)
                        r.InitializeRenderTarget(renderer.Graphics, r.Width, r.Height);
                }
            }

            #region Import/Export
            /// <summary>
            /// Appends one pass for each Shader element found anywhere under the node, without
            /// clearing the existing passes. Each pass uses this chain's camera.
            /// </summary>
            public void Import(XElement node)
            {
                IEnumerable<XElement> shaders = node.Descendants("Shader");
                foreach (XElement e in shaders)
                {
                    Shader newShader = new Shader(camera, renderer);
                    newShader.Import(e);
                    passes.Add(newShader);
                }
            }

            /// <summary>
            /// Writes a single RenderChain element in which each pass writes itself, in chain
            /// order.
            /// </summary>
            public void Export(XmlWriter writer)
            {
                writer.WriteStartElement("RenderChain");

                foreach (Shader s in passes)
                {
                    s.Export(writer);
                }

                writer.WriteEndElement();
            }
            #endregion
        }
        #endregion
    }
}
