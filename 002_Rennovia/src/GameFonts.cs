/*
 * Loads the title and menu fonts and publishes them, with their scale factors, as static
 * properties that are set when an instance is constructed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    /// <summary>
    /// The game's two fonts, scaled to fit the UI space of the back buffer.
    /// </summary>
    public class GameFonts
    {
        public static SpriteFont TitleSpriteFont { get; private set; }
        public static SpriteFont MenuSpriteFont { get; private set; }

        public static float TitleFontScale { get; private set; }
        public static float MenuFontScale { get; private set; }
        public static Vector2 TitleFontScaleVec { get; private set; }
        public static Vector2 MenuFontScaleVec { get; private set; }

        public GameFonts(ContentManager content, Vector2 uiSpaceSize, Vector2 backBufferDimensions)
        {
            TitleSpriteFont = content.Load<SpriteFont>("Fonts\\TitleFont");
            MenuSpriteFont = content.Load<SpriteFont>("Fonts\\MenuFont");

            // A per-axis ratio, and the scalar scale is the smaller axis: UI 1280x720 on a
            // 1600x1200 buffer gives (0.8, 0.6) and 0.6. Both fonts get the same values.
            Vector2 scale = uiSpaceSize / backBufferDimensions;
            TitleFontScaleVec = MenuFontScaleVec = scale;
            TitleFontScale = MenuFontScale = Math.Min(scale.X, scale.Y);
        }
    }
}
