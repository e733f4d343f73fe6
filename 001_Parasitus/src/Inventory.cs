/*
 * Holds only a help texture and a centring vector, with no behaviour.
 */
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Parasitus
{
    public class Inventory
    {
        private Texture2D helpTex;
        private Vector2 centreRect;
    }
}
