/*
 * A borderless terrain piece with no dimensions. Its world matrix rotates by the rotation field
 * converted to degrees and then translates to Pos, and its origin is fixed at zero. It builds no
 * geometry of its own and draws the shared vertex data with a translucent red tint.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace Rennovia
{
    /// <summary>
    /// A large square with no dimensions.
    /// </summary>
    public class BlankTerrain : TerrainObject
    {
        public override Matrix World
        {
            get 
            {
                Matrix world = Matrix.Identity;
                world *= MathFunctions.RotMatrixFromVec(new Vector3(0,0,MathHelper.ToDegrees(rotation)));
                world *= Matrix.CreateTranslation(new Vector3( Pos, 0));
                return world;
            }
        }

        public override Vector3 Origin
        {
            get { return Vector3.Zero; }
        }

        public BlankTerrain(int bodyMass)
            : base(bodyMass)
        {
            // Four draw vertices whose colour is set once here; their positions are filled by
            // ComputeVertices on each draw.
            drawVerts = new VertexPositionColor[4];
            for (int i = 0; i < drawVerts.Length; i++)
                drawVerts[i].Color = new Color(100, 0, 0,100);
        }

        public override void Draw(Shader shader)
        {
            if (!enabled || !Visible) return;
            ComputeVertices();
            shader.DrawUserPrimitives(drawVerts, PrimitiveType.TriangleStrip, 14);
        }

        protected override void CreatePhysicalEntities(float mass)
        {
        }

    }
}
