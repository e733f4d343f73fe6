/*
 * Wraps an offscreen colour surface that the game renders into and then composites onto the
 * screen. Begin points the device at the surface and clears it to black, and End returns output to
 * the back buffer. A DrawTarget overload then draws the surface, either as tessellated quads
 * through the shader or with a SpriteBatch that applies each pass of the shader's current
 * technique. SetShader must be called before Technique, Shader or any DrawTarget overload is used,
 * because the shader field starts null.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Design;

namespace Rennovia
{
    /// <summary>   Encapsulates an offscreen render target   </summary>
    public class RenderTarget
    {
        private RenderTarget2D rTarget;         // render target
        public bool DevRenderTo { get; set; }
        private SpriteBatch batch;
        private SceneManager graphics;
        private Shader shader;
        private Blend blendMode;
        private TesselatedQuad tesselatedQuad;
        /// <summary>
        /// Passed straight to SpriteBatch.Draw, so (2, 2) draws the surface at twice its pixel
        /// size.
        /// </summary>
        private Vector2 scale;
        /// <summary>
        /// Rotation pivot, set to the centre of the size given to the constructor, for example
        /// (320, 240) for a 640×480 target. InitializeRenderTarget does not update it.
        /// </summary>
        private Vector2 origin;
        public bool AdjustOrigin { get; set; }
        private bool disposed;
        private int width, height;

        public RenderTarget2D Target
        {
            get { return rTarget; }
        }

        public EffectTechnique Technique
        {
            get { return shader.ShaderEffect.CurrentTechnique; }
            set { shader.ShaderEffect.CurrentTechnique = value; }
        }

        public Blend BlendMode
        {
            get { return blendMode; }
            set { blendMode = value; }

        }

        public Shader Shader
        {
            get { return shader; }
        }

        public Vector2 Dimensions
        {
            get { return new Vector2(width, height); }
        }

        public bool Disposed
        {
            get { return disposed; }
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public Vector2 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public RenderTarget(SceneManager Device, int Width, int Height)
        {
            disposed = false;
            graphics = Device;

            batch = new SpriteBatch(Device.Graphics);
            // InverseSourceAlpha selects alpha blending in the SpriteBatch overloads; any other
            // value selects additive blending.
            blendMode = Blend.InverseSourceAlpha;       // default
            // graphics is assigned first because InitializeRenderTarget hands it to the
            // TesselatedQuad it builds.
            InitializeRenderTarget(Device.Graphics, Width, Height);
            scale = Vector2.One;

            AdjustOrigin = true;

            origin = new Vector2(Width / 2f, Height / 2f);

            DevRenderTo = false;
        }

        public bool InitializeRenderTarget(GraphicsDevice device, int targetWidth, int targetHeight)
        {
            // Disposing the previous surface lets this method be called again to resize the target
            // without keeping the old one alive.
            if (rTarget != null)
                rTarget.Dispose();

            width = targetWidth;
            height = targetHeight;

            // PreserveContents keeps the drawn pixels after the device switches to another target,
            // so the surface can be drawn later in the frame. No depth buffer is allocated.
            rTarget = new RenderTarget2D(device, targetWidth, targetHeight,
                                            false, SurfaceFormat.Color, DepthFormat.None,
                                            0, RenderTargetUsage.PreserveContents);

            // Degree 1 produces a single quad covering the whole target.
            tesselatedQuad = new TesselatedQuad(graphics, targetWidth, targetHeight, 1);

            // Clearing once here means the surface holds black rather than undefined data if it is
            // drawn before the first Begin.
            device.SetRenderTarget(rTarget);
            device.Clear(Color.Black);
            device.SetRenderTarget(null);

            if (rTarget != null)
                disposed = false;
            else
                Dispose();

            return !disposed;
        }

        /// <summary>   All primitives after this will be rendered into the RenderTarget   </summary>
        /// <param name="device">   The device rendering into the RenderTarget   </param>
        public void Begin(GraphicsDevice device)
        {
            device.SetRenderTarget(rTarget);
            // Each Begin wipes the previous contents, so nothing carries over between Begin/End
            // pairs despite PreserveContents.
            device.Clear(Color.Black);
        }

        /// <summary>   Finishes rendering into the RenderTarget. GraphicsDevice will set target
        ///      back to default   </summary>
        /// <param name="device">   The rendering device.   </param>
        public void End(GraphicsDevice device)
        {
            device.SetRenderTarget(null);

        }

        /// <summary>   Draws target through the shader as tesselated quads   </summary>
        /// <param name="renderer">   The rendering scene manager.   </param>
        public void DrawTarget(SceneManager renderer)
        {
            shader.Update();

            foreach (TexturedQuad q in tesselatedQuad.Quads)
            {
                // Binds the surface to texture slot 0 and draws the quad as two triangles, which
                // is a triangle list of six vertices.
                renderer.Graphics.Textures[0] = rTarget;
                shader.DrawUserPrimitives<VertexPositionColorTexture>(q.TexVerts, PrimitiveType.TriangleList, 2);
            }

        }

        /// <summary>   Draws target to the given viewport   </summary>
        /// <param name="port">   The viewport to draw into.   </param>
        public void DrawTarget(ref Viewport port)
        {
            DrawTarget(ref port, 0);
        }

        public void DrawTarget(ref Viewport port, float rot)
        {
            // The blend state is chosen from blendMode: InverseSourceAlpha gives alpha blending
            // and anything else gives additive.
            batch.Begin(SpriteSortMode.Deferred, this.blendMode == Blend.InverseSourceAlpha ? BlendState.AlphaBlend : BlendState.Additive);
            if (DevRenderTo)
            {
                Viewport uhh = port;
                uhh.Width = width / 2;
                uhh.Height = height / 2;
            }
            else
                graphics.Graphics.Viewport = port;

            Vector2 pos = Vector2.Zero;
            // In DevRenderTo mode, the draw position moves up and left by half the origin, for
            // example (-160, -120) for a 640×480 target.
            if (DevRenderTo)
                pos -= origin / 2;

            // The surface is drawn once for each pass of the current technique, and that pass is
            // applied first.
            foreach (EffectPass p in shader.ShaderEffect.CurrentTechnique.Passes)
            {
                p.Apply();
                bool adjOrigin = AdjustOrigin;
                // With AdjustOrigin, the surface is drawn at pos + origin with origin as the
                // pivot. At rot 0 its top-left lands exactly on pos, and a nonzero rot turns it
                // about its centre. Without AdjustOrigin, rot turns it about its top-left corner.
                batch.Draw(this.rTarget, pos + (adjOrigin ? origin : Vector2.Zero), null, Color.White, rot, adjOrigin ? origin : Vector2.Zero, this.scale, SpriteEffects.None, 0f);
            }

            batch.End();
        }

        /// <summary>   Draws target in full screen   </summary>
        public void DrawTarget()
        {
            // The source rectangle is the back-buffer size from settings, so only that top-left
            // area of the surface is drawn and anything beyond it is cropped.
            Rectangle fullScreen = new Rectangle(0, 0,
                (int)RennoviaSettings.Display.BackBufferDimensions.X,
                (int)RennoviaSettings.Display.BackBufferDimensions.Y);
            try
            {batch.Begin(SpriteSortMode.Deferred, this.blendMode == Blend.InverseSourceAlpha ? BlendState.AlphaBlend : BlendState.Additive);}
            catch (Exception) // dx exception of unknown origin. workaround: reset blend state and set viewport
            {
                ChangeBlendMode(BlendMode, batch.GraphicsDevice);
                batch.Begin(SpriteSortMode.Deferred, this.blendMode == Blend.InverseSourceAlpha ? BlendState.AlphaBlend : BlendState.Additive);
                graphics.Graphics.Viewport = graphics.P1Port;
            }


            foreach (EffectPass p in shader.ShaderEffect.CurrentTechnique.Passes)
            {
                p.Apply();
                batch.Draw(this.rTarget, Vector2.Zero, fullScreen, Color.White, 0f, Vector2.Zero, this.scale, SpriteEffects.None, 0f);
            }
         
            batch.End();
        }

        private void ChangeBlendMode(Blend bMode, GraphicsDevice graphicsDevice)
        {
            // Maps the blend enum to a device BlendState: InverseSourceAlpha to alpha blending,
            // One to additive and Zero to opaque. Any other value leaves the device's blend state
            // unchanged.
            switch (bMode)
            {
                case Blend.InverseSourceAlpha:
                    graphicsDevice.BlendState = BlendState.AlphaBlend;
                    break;
                case Blend.One:
                    graphicsDevice.BlendState = BlendState.Additive;
                    break;
                case Blend.Zero:
                    graphicsDevice.BlendState = BlendState.Opaque;
                    break;
            }
        }

        public void SetShader(Shader sourceShader)
        {
            shader = sourceShader;
        }

        /// <summary>   Disposes of the RenderTarget and releases memory   </summary>
        public void Dispose()
        {
            if (rTarget != null)
                rTarget.Dispose();

            // Set even when no surface exists, so Disposed reports true after any call.
            disposed = true;
        }
    }
}
