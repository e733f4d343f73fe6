/*
 * A base class for simple coloured primitives drawn through a shader. Subclasses allocate the
 * vertex arrays. MapVerts copies posVerts into colVerts, then SetDrawVerts copies colVerts into
 * drawVerts, which Draw submits as a two-triangle strip. Both constructors call the virtual
 * CreateShader, so an override runs before the derived constructor's body and can rely only on
 * graphics.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class PrimitiveObject : Entity3D
    {   
        /// <summary>
        /// colVerts holds position and colour, posVerts holds the positions to copy in, and
        /// drawVerts holds the order sent to the GPU. This class never allocates them, so a
        /// subclass must.
        /// </summary>
        protected VertexPositionColor[] colVerts;
        protected VertexPositionColor[] drawVerts;
        protected Vector3[] posVerts;
        
        protected Color colour;
        
        protected int numFaces;
        
        protected RectangleF rect;
        
        protected Shader shader;
        protected Camera camera;
        
        protected SceneManager graphics;
        
        public Vector3[] PosVerts
        {
            get { return posVerts; }
        }
        
        public Color Colour
        {
            get { return colour; }
            set { colour = value; }
        }
        
        public BoundingBox Bounds
        {
            // In a Quad, these corners are Pos and Pos plus (Width, Height, 0).
            get { return new BoundingBox(colVerts[0].Position, colVerts[2].Position); }
        }

        public Camera Camera
        {
            get { return camera; }
            set { camera = value; }
        }
        
        public PrimitiveObject(SceneManager graphicsDevice, Camera sourceCamera)
        {
            camera = sourceCamera;
            graphics = graphicsDevice;
            
            CreateShader();
        }
        
        /// <summary>
        /// This constructor leaves camera null, so Camera must be set before Draw, which calls
        /// camera.Update.
        /// </summary>
        public PrimitiveObject(SceneManager graphicsDevice)
        {
            graphics = graphicsDevice;
            
            CreateShader();
        }
        
        public virtual void CreateShader()
        {
            shader = new Shader("standard.fx", graphics);

            shader.CurrentTechnique = shader.Techniques["StandardNT"];
        }

        /// <summary>
        /// Reads through the Color Vertex array and maps the Position Verts
        /// onto the corresponding verts. Then Copies to drawVerts
        /// </summary>
        public virtual void MapVerts()
        {
            // The loop runs over posVerts, so colVerts must be at least that long.
            for (int i = 0; i < posVerts.Length; i++)
            {
                colVerts[i].Position = posVerts[i];
            }
            
            SetDrawVerts();
        }
        
        protected virtual void SetDrawVerts()
        {
            // The loop runs over drawVerts, so colVerts must be at least that long.
            for (int i = 0; i < drawVerts.Length; i++)
            {
                drawVerts[i] = colVerts[i];
            }
        }

        public virtual void Draw(SceneManager renderer)
        {
            // Each draw sets inverse-source-alpha blending and turns culling off, so winding order
            // doesn't matter.
            renderer.ChangeBlendMode(Blend.InverseSourceAlpha);
            
            renderer.Graphics.RasterizerState = RasterizerState.CullNone;
            
            // Vertices are remapped and the camera updated on every draw, so changes show without
            // a separate Update.
            MapVerts();
            
            camera.Update();
            
            shader.ShaderCamera = camera;

            renderer.Graphics.Textures[0] = null;

            // Always draws two triangles from the first four entries of drawVerts.
            shader.DrawUserPrimitives(drawVerts, PrimitiveType.TriangleStrip, 2);           
        }
        
        public virtual void WriteDataBinary(BinaryWriter writer)
        {
            
        }

        public virtual bool IsColliding(Rectangle rect, ref Vector2 dist)
        {
            return false;
        }
    }
}
