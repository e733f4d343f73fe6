/*
 * Exposes RennoviaGlobal.FirstElement and two MathFunctions helpers as extension methods, each
 * passing its arguments on unchanged so the calls can be chained on a value.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public static class RennoviaExtensions
    {
        public static XElement FirstElement(this IEnumerable<XElement> elements)
        {
            return RennoviaGlobal.FirstElement(elements);
        }

        public static Vector2 Vector2FromString(this string vec)
        {
            return MathFunctions.Vector2FromString(vec);
        }

        public static Vector2 RotateFromOrigin(this Vector2 pos, Vector2 origin, float rot)
        {
            return MathFunctions.RotateFromOrigin(pos, origin, rot);
        }
    }
}
