/*
 * Draws a message centred in the title safe area, fading its characters in as white text over a
 * dark red shadow. Every 100 ms of game time, Update raises one character's fade rate, taking the
 * characters in turn. Each frame it adds each rate to that character's alpha. Render then draws
 * every character at its own alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;
namespace Parasitus
{
    /// <summary>
    /// Shows a message in the middle of the title safe area, fading its
    /// characters in one after another.
    /// </summary>
    public class MessageOverlayScreen : Screen
    {
        private string Message = "";

        private float[] charFades;
        private int[] fadeModifiers;

        private int iFadeTime;
        private int iFadeIndex;

        private Vector2 titleMetrics;
        private Vector2 titlePosition;

        /// <summary>
        /// The message must be non-empty, because Update takes the fade index modulo the message
        /// length, and a length of zero would divide by zero.
        /// </summary>
        public MessageOverlayScreen(Parasitus game, string msg) : base(game)
        {
            Message = msg;
            isReady = false;
            iFadeTime = 0;
            iFadeIndex = 0;
            
            this.charFades = new float[this.Message.Length];
            this.fadeModifiers = new int[this.Message.Length];

            for (int i = 0; i < this.charFades.Length; i++)
            {
                this.charFades[i] = 0;
                this.fadeModifiers[i] = 0;
            }


            Rectangle titleSafe = game.GraphicsDevice.Viewport.TitleSafeArea;

            titleMetrics = GameFonts.MenuSpriteFont.MeasureString(Message);
            // Y is the vertical middle of the safe area, so the text's top edge sits there. X
            // subtracts half the measured width so the text is centred horizontally.
            titlePosition.Y = titleSafe.Y + titleSafe.Height / 2;
            titlePosition.X = titleSafe.X + titleSafe.Width / 2 - titleMetrics.X / 2;

        }


        public override GameState  Update(GameTime gameTime)
        {

            iFadeTime += gameTime.ElapsedGameTime.Milliseconds;

            // Milliseconds beyond 100 are dropped, and at most one character's rate rises per
            // update.
            if (iFadeTime >= 100)
            {
                iFadeTime = 0;

                // The index wraps, so each pass over the message raises every rate by one more, up
                // to 5 per frame. For a 3-character message, the first character gets rate 1 at
                // 100 ms and rate 2 at 400 ms.
                int curIndex = iFadeIndex % this.fadeModifiers.Length;

                this.fadeModifiers[curIndex]++;

                if (this.fadeModifiers[curIndex] > 5)
                    this.fadeModifiers[curIndex] = 5;

                iFadeIndex++;
            }

            for (int i = 0; i < this.charFades.Length; i++)
            {
                this.charFades[i] += this.fadeModifiers[i];
                // Clamping keeps the alpha within 0 to 255, so the byte cast in RenderMessageText
                // cannot wrap.
                this.charFades[i] = MathHelper.Clamp(this.charFades[i], 0, 255);
            }

            return base.Update(gameTime);
        }

        public override void Render(GameTime gameTime)
        {

            

            game.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
            base.Render(gameTime);

            // Text is drawn only when the base screen has no overlay set.
            if (overlay == null)
            {
                RenderMessageText(gameTime);
            }

            game.SpriteBatch.End();
        }

        private void RenderMessageText(GameTime gameTime)
        {

            Vector2 offset = Vector2.Zero;
            Vector2 pos = Vector2.Zero;
            Vector2 shadow_pos = Vector2.Zero;

            
            pos.Y = titlePosition.Y;
            pos.X = titlePosition.X;
            float curInc = 0;
            Color text = Color.White;
            Color shadow = Color.DarkRed;

            for (int i = 0; i < Message.Length; i++)
            {

                text.A = (byte)charFades[i];
                shadow.A = text.A;
                pos.X = titlePosition.X + curInc;
                shadow_pos.X = pos.X - 2;
                shadow_pos.Y = pos.Y + 2;


                game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, Message[i].ToString(), shadow_pos, shadow, 0, offset, 1, SpriteEffects.None, 0);
                game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, Message[i].ToString(), pos, text, 0, offset, 1, SpriteEffects.None, 0);
                
                // The next character's X is the measured width of the whole prefix rather than a
                // sum of single-character widths, so the spacing follows the font's layout of the
                // string.
                Vector2 str = GameFonts.MenuSpriteFont.MeasureString(Message.Substring(0,i+1));

                curInc = str.X;


            }
        }



    }
}
