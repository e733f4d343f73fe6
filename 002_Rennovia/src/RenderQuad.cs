using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    /// <summary>
    /// Handles a static quad, used for rendering objects in the world.
    /// </summary>
    public class RenderQuad
    {
        protected Matrix worldMatrix;
        
        protected Texture2D texture;
        protected Rectangle texRect;
        
        protected VertexPositionColorTexture[] verts;
        
        protected bool mirrorHorizontal;
        protected bool mirrorVertical;
        
        protected bool isChanged;
        
        public Vector2 Dimensions
        {
            get
            {
                return new Vector2(texRect.Width, texRect.Height);
            }
            set
            {
                // Fractions are truncated toward zero.
                texRect.Width = (int)value.X;
                texRect.Height = (int)value.Y;
                
                isChanged = true;
            }
        }

        public Vector2 TexDimensions
        {
            get
            {
                // Requires a non-null texture.
                return new Vector2(texture.Width, texture.Height);
            }
        }

        public Matrix WorldMatrix
        {
            get { return worldMatrix; }
            set { worldMatrix = value; }
        }

        public bool MirrorHorizontal
        {
            get { return mirrorHorizontal; }
            set { mirrorHorizontal = value; }
        }

        public bool MirrorVertical
        {
            get { return mirrorVertical; }
            set { mirrorVertical = value; }
        }

        public Rectangle TexRect
        {
            get { return texRect; }
            set
            {
                texRect = value;
                
                isChanged = true;
            }
        }

        public VertexPositionColorTexture[] Verts
        {
            get { return verts; }
        }

        /// <summary>
        /// Where 0 on the X is the left, and 0 on the Y is the bottom.
        /// x 0 --- maxx
        ///   |  . . .
        /// y |  . . .
        ///   |  . . .
        /// maxy ------
        /// </summary>
        public RenderQuad(Texture2D sourceTexture, Rectangle sourceRectangle)
        {
            // sourceTexture may be null. MapUV then leaves texture coordinates at zero.
            texRect = sourceRectangle;
            texture = sourceTexture;
            
            verts = new VertexPositionColorTexture[4];

            // Vertices are built only here. Later changes to TexRect, Dimensions or the mirror
            // flags do not remap them.
            MapVerts();
        }

        protected void MapVerts()
        {
            MapPosition();
            MapUV();

            isChanged = false;
        }
        
        protected void MapPosition()
        {
            verts[0].Position = Vector3.Zero;
            // The quad spans the source rectangle's pixel size in local units, starting at the
            // origin.
            verts[1].Position = new Vector3(Dimensions.X, 0, 0);
            verts[2].Position = new Vector3(Dimensions.X, Dimensions.Y, 0);
            verts[3].Position = new Vector3(0, Dimensions.Y, 0);

            for (int i = 0; i < 4; i++)
            {
                verts[i].Color = Color.White;
            }
        }
        
        /// <summary>
        /// Where 0 on the X is the left, and 0 on the Y is the BOTTOM.
        /// x 0 --- maxx
        ///   |  . . .
        /// y |  . . .
        ///   |  . . .
        /// maxy ------
        /// </summary>
        protected void MapUV()
        {
            // Without a texture, positions are still set but texture coordinates stay at their
            // default.
            if (texture == null)
            {
                return;
            }
            
            // Min and Max of the first vert, since its uv is always the smallest 
            Vector2 uvMin = new Vector2(texRect.X, texRect.Y) / TexDimensions; 
            // Example: a 256x128 texture with texRect (64,32,32,32) gives uvMin (0.25,0.25) and
            // uvMax (0.375,0.5).
            Vector2 uvMax = uvMin + Dimensions / TexDimensions;
            
            // Mirroring, swap around to wrap
            if (mirrorHorizontal)
            {
                // Mirroring swaps min and max on that axis. In the example, a horizontal mirror
                // gives uvMin.X 0.375 and uvMax.X 0.25.
                uvMax.X = uvMin.X;
                uvMin.X = uvMin.X + Dimensions.X / TexDimensions.X;
            }

            if (mirrorVertical)
            {
                uvMax.Y = uvMin.Y;
                uvMin.Y = uvMin.Y + Dimensions.Y / TexDimensions.Y;
            }
            
            // Tri 1: min, +x, max
            verts[0].TextureCoordinate = uvMin;
            // UV order matches MapPosition, so vertex 0 at the origin gets uvMin and vertex 2 at
            // the far corner gets uvMax.
            verts[1].TextureCoordinate = new Vector2(uvMax.X, uvMin.Y);
            verts[2].TextureCoordinate = uvMax;
            verts[3].TextureCoordinate = new Vector2(uvMin.X, uvMax.Y);
        }

    }
}
