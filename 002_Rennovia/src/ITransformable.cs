/*
 * Declares an object's yaw, pitch, roll, 2D position, origin and transform matrix, plus read-only
 * transformed 2D and 3D positions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Rennovia
{
    public interface Transformable
    {
        float Yaw { get; set; }
        float Pitch { get; set; }
        float Roll { get; set; }
        Vector2 Pos { get; set; }
        Vector3 Origin { get; set; }
        Matrix Transform { get; set; }

        Vector2 TransformedPos { get; }
        Vector3 TranslatedPos3D { get; }

    }
}
