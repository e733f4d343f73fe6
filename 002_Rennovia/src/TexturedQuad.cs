/*
 * Builds a rectangle of four textured vertices that shows one pixel-sized region of a larger
 * texture and draws it with a camera-bound shader. The constructor stores the texture, its pixel
 * size and the source offset, then calls MapVerts, which lays out the vertex positions and then
 * the UV coordinates. Draw binds the texture to slot 0 and submits the four vertices as a triangle
 * strip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class TexturedQuad : Quad
    {
        private Texture tex;
        private Vector2 texCoord;
        
        /// <summary>
        /// Holds exactly four vertices; slot 0 is the origin corner and slots 1 to 3 follow
        /// clockwise as laid out by MapPos.
        /// </summary>
        private VertexPositionColorTexture[] texVert;
        
        private int texWidth;
        private int texHeight;
        
        public Texture QuadTexture
        {
            get { return tex; }
        }
        
        // Where do we, want to connect to for this particular texture...
        // This doesnt work properly for animations as of yet
        public Vector2 TexCoord
        {
            get { return texCoord; }
            set { texCoord = value; }
        }
        
        public VertexPositionColorTexture[] TexVerts
        {
            get { return texVert; }
        }

        /// <summary>
        /// The texture fields are assigned before MapVerts because MapTex divides by texWidth and
        /// texHeight and reads texCoord.
        /// </summary>
        public TexturedQuad(SceneManager graphicsDevice, Camera sourceCam, Texture quadTex, Vector3 quadPos, 
                            Vector2 quadTCoord, float quadWidth, float quadHeight, int textureWidth, 
                            int textureHeight, Color quadColour)

                            : base(graphicsDevice, sourceCam, quadPos, quadWidth, quadHeight, quadColour)
        {
            if (texVert == null)
            {
                texVert = new VertexPositionColorTexture[4];
            }
            
            tex = quadTex;
            texWidth = textureWidth;
            texHeight = textureHeight;
            
            texCoord = quadTCoord;
            
            MapVerts();
        }
        
        public override void CreateShader()
        {
            shader = new Shader("Shaders\\standard.fx", graphics);

            shader.CurrentTechnique = shader.Techniques["Standard"];
        }

        public override void MapVerts()
        {
            // Used to Null this...
            if (texVert == null)
            {
                // While the vertex array is still unallocated, mapping is skipped; MapTex must run
                // after MapPos because MapPos replaces every vertex with a zero texture
                // coordinate.
                return;
            }

            base.MapVerts();
            MapPos();
            MapTex();
        }

        public override void Draw(SceneManager renderer)
        {
            shader.ShaderCamera = camera;

            // Slot 0 is the texture the shader samples for these vertices.
            renderer.Graphics.Textures[0] = tex;
            shader.DrawUserPrimitives(texVert, PrimitiveType.TriangleStrip, numFaces);
        }

        protected void MapPos()
        {
            for (int i = 0; i < 4; i++)
            {
                texVert[i] = new VertexPositionColorTexture(new Vector3(0, 0, 0), 
                                                            Colour, 
                                                            new Vector2());

            }

            // Corners are built from (0,0) out to (Width,Height), then moved by Pos below.
            texVert[1].Position = new Vector3(Width, 0, 0);
            texVert[2].Position = new Vector3(Width, Height, 0);
            texVert[3].Position = new Vector3(0, Height, 0);

            for (int i = 0; i < 4; i++)
            {
                texVert[i].Position += Pos;
            }
        }

        protected void MapTex()
        {
            float ppt = 0;

            // Offset and size are in texture pixels, for example texCoord.X 32, width 32 and
            // texWidth 128 give u 0.25 and u2 0.5.
            float u = (texCoord.X + ppt) / texWidth;
            float v = (texCoord.Y + ppt) / texHeight;
            float u2 = (texCoord.X + width - ppt) / texWidth;
            float v2 = (texCoord.Y + height - ppt) / texHeight;

            texVert[0].TextureCoordinate = new Vector2(u, v);
            texVert[1].TextureCoordinate = new Vector2(u2, v);
            texVert[2].TextureCoordinate = new Vector2(u2, v2);
            texVert[3].TextureCoordinate = new Vector2(u, v2);
        }
    }
}
