/*
 * Pairs a piece of text with the screen position where it is to be drawn.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public class RenderString
    {
        public string Text;
        public Vector2 Pos;

        public RenderString(string text, Vector2 pos)
        {
            Text = text;
            Pos = pos;
        }
    }
}
