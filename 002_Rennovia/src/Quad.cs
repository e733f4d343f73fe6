/*
 * An axis-aligned coloured rectangle built from a position, a width, a height and a colour. The
 * Pos, Width, Height and Dimensions setters keep the inherited rect in step. MapVerts rebuilds all
 * four corners from the current values each time it runs, so changes show at the next map or draw.
 * SetDrawVerts reorders the corners for the triangle strip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Rennovia
{
    public class Quad : PrimitiveObject
    {
        protected float width;
        protected float height;
        
        public override Vector3 Pos
        {
            get 
            { 
                return base.Pos; 
            }
            set 
            { 
                // The rect follows position and size through these setters, so it must exist
                // before any of them are used.
                base.Pos = value;
                
                rect.X = Pos.X;
                rect.Y = Pos.Y;
            }
        }
              
        public float Width
        {
            get { return width; }
            set
            {
                width = value;
                
                rect.Width = value;
            }
        }
        
        public float Height 
        {
            get { return height; }
            set
            {
                height = value;
                
                rect.Height = value;
            }
        }
        
        public Vector2 Dimensions 
        {
            get { return new Vector2(width, height); }
            set
            {
                width = value.X;
                height = value.Y;

                rect.Width = width;
                rect.Height = height;
            }
        }
        
        public RectangleF Rect
        {
            get { return rect; }
        }

        public Quad(SceneManager graphicsDevice, Camera sourceCam, Vector3 Position, 
                    float quadWidth, float quadHeight, 
                    Color quadColour)
            
            : base (graphicsDevice, sourceCam)
        {
            // This is a chance due to TexturedQuad. Slightly redundant, could
            // probably be resolved with minor tweaks around these classes and
            // ParticleRenderer
            if (colVerts == null)
            {
                colVerts = new VertexPositionColor[4];
                posVerts = new Vector3[4];
                drawVerts = new VertexPositionColor[4];
            }
            
            // Must be created before Pos, Width and Height are set below, because their setters
            // write into it.
            rect = new RectangleF();
            
            Pos = Position;
            Width = quadWidth;
            Height = quadHeight;
            
            colour = quadColour;
            
            numFaces = 2;
            
            // MapVerts is virtual. In a TexturedQuad this call runs the override, which returns
            // early because texVert isn't allocated yet.
            MapVerts();
        }
        
        /// <summary>
        /// Copy constructor.
        /// </summary>
        public Quad(Quad sourceQuad)
            :   this(sourceQuad.graphics, sourceQuad.camera, sourceQuad.Pos, 
                     sourceQuad.width, sourceQuad.height, sourceQuad.colour)
        {
        }
        
        public override void MapVerts()
        {
            // Corners go counter-clockwise from Pos. For example, Pos (10,20,0) with width 4 and
            // height 2 gives (10,20), (14,20), (14,22) and (10,22).
            for (int i = 0; i < 4; i++)
            {
                colVerts[i] = new VertexPositionColor(new Vector3(0, 0, 0), 
                                                      Colour);
            }

            // Map and move relative to the declared position for this object, position
            colVerts[1].Position = new Vector3(Width, 0, 0);
            colVerts[2].Position = new Vector3(Width, Height, 0);
            colVerts[3].Position = new Vector3(0, Height, 0);

            for (int i = 0; i < 4; i++)
            {
                colVerts[i].Position += Pos;
            }

            SetDrawVerts();
        }
        
        protected override void SetDrawVerts()
        {
            // Strip order 3,2,0,1 makes triangles (3,2,0) and (2,0,1), which together cover the
            // rectangle.
            drawVerts[0] = colVerts[3];
            drawVerts[1] = colVerts[2];
            drawVerts[2] = colVerts[0];
            drawVerts[3] = colVerts[1];
        }
        
        public override void WriteDataBinary(BinaryWriter writer)
        {
            // After whatever the base writes, only the width and then the height are written as
            // floats.
            base.WriteDataBinary(writer);
            
            writer.Write(width);
            writer.Write(height);
        }
    }
}
