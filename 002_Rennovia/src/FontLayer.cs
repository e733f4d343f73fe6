/*
 * Collects strings with screen positions and draws them all with the menu font in one sprite
 * batch. Callers queue text with AddText, empty the queue with Clear between frames, and Draw
 * renders whatever is queued. texts and positions are parallel lists that AddText and Clear keep
 * in step.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    /// <summary>
    /// A layer that draws plain lines of text, refilled every frame.
    /// </summary>
    public class FontLayer : Layer
    {
        private SpriteBatch spriteBatch;
        private List<string> texts;
        private List<Vector2> positions;
        private Vector2 fontSize;

        public Vector2 FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }

        public FontLayer(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
            texts = new List<string>();
            positions = new List<Vector2>();
            fontSize = Vector2.One;
            postProcessable = false;
            spriteBatch = new SpriteBatch(sceneManager.Graphics);
        }

        public void AddText(string text, Vector2 position)
        {
            texts.Add(text);
            positions.Add(position);
        }

        public void Clear()
        {
            texts.Clear();
            positions.Clear();
        }

        public override void Draw()
        {
            if (!visible || texts.Count == 0)
                return;

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // Uses GameFonts' static menu font, so a GameFonts instance must have been constructed
            // before the first Draw. fontSize is the scale, and Vector2.One draws at the font's
            // own size.
            for (int i = 0; i < texts.Count; i++)
                spriteBatch.DrawString(GameFonts.MenuSpriteFont, texts[i], positions[i], Color.White, 0, Vector2.Zero, fontSize, SpriteEffects.None, 0);
            spriteBatch.End();
        }
    }
}
