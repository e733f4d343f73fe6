/*
 * A four-vertex primitive whose vertices start at the origin in translucent green, with positions
 * to be supplied through PosVerts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class VertQuad : PrimitiveObject
    {   
        public VertQuad(SceneManager graphicsDevice, Camera sourceCam)
            :   base(graphicsDevice, sourceCam)
        {
            colVerts = new VertexPositionColor[4];
            posVerts = new Vector3[4];
            
            for (int i = 0; i < 4; i++)
            {
                // Alpha 160 of 255 leaves the vertices partly see-through.
                colVerts[i] = new VertexPositionColor(Vector3.Zero, new Color(0, 255, 0, 160));
            }
        }
    }
}
