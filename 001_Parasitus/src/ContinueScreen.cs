/*
 * Main title menu offering continue, new game, tutorial, an optional stage select and back, with
 * the game name drawn above it in a staggered per-letter pulsing fade. The constructor fills the
 * entries and centres the title once. Update advances the fade state on a 100 ms tick and then
 * runs the base menu logic. Render draws the dark backdrop and the base menu, then the title
 * unless a child overlay screen is open. Selections either hand control to the game screen or open
 * or leave menus.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    // Specialized menu that displays the game title above
    // the standard options.
    public class ContinueScreen : MenuScreen
    {
        private const string gameTitle = "Parasitus";
        /// <summary>
        /// Per-letter alpha for the title, kept within 0..255 by Update and cast to a byte when
        /// drawing.
        /// </summary>
        private float[] charFades;
        /// <summary>
        /// Per-letter step added to that alpha every frame; Update bumps each one so it cycles
        /// through -4..5.
        /// </summary>
        private int[] fadeModifiers;
        private Vector2 titleMetrics, titlePosition;
        /// <summary>
        /// iFadeTime accumulates elapsed milliseconds toward the next 100 ms tick; iFadeIndex
        /// counts ticks and picks which letter's step is bumped.
        /// </summary>
        private int iFadeTime, iFadeIndex;
        private bool b2PModeEnabled;

        public ContinueScreen(Parasitus game, bool CanCloseMenu, MenuScreen parent, bool b2Player)
            : base(game, parent) 
        {
            b2PModeEnabled = b2Player;
            MenuEntries.Add("Continue Game");
            MenuEntries.Add("New Game");
            MenuEntries.Add("Tutorial");
            // Stage Select exists only outside trial mode, so in trial the list has four entries
            // and Back sits at index 3, which OnSelectEntry relies on.
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                MenuEntries.Add("Stage Select");
            }
            MenuEntries.Add("Back");
            LeftBorder = 100;
            canCloseMenu = CanCloseMenu;

            iFadeTime = 0;
            iFadeIndex = 0;
            
            charFades = new float[gameTitle.Length];
            fadeModifiers = new int[gameTitle.Length];
            for (int i = 0; i < charFades.Length; i++)
            {
                charFades[i] = 0;
                fadeModifiers[i] = 0;
            }

            Rectangle sarea = game.GraphicsDevice.Viewport.TitleSafeArea;
            titleMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle);
            // Scaled by the title font scale so the width used for centring matches the drawn
            // size.
            titleMetrics.X *= GameFonts.TitleFontScaleVec.X;
            titleMetrics.Y *= GameFonts.TitleFontScaleVec.Y;
            titlePosition.Y = sarea.Y+100;
            // Centred horizontally in the title-safe area and placed 100 pixels below its top.
            titlePosition.X = sarea.X + sarea.Width/2 - titleMetrics.X/2;

            InputHelper.InputTime = 30;
        }

        protected override void OnSelectEntry(int entryIndex)
        {
            // Only the first three entries start play, so only they get the start sound.
            if (entryIndex < 3)
            {
                SoundEngine.PlaySound("startgame");
            }
            switch (entryIndex)
            {
                case 0:
                    game.GameScreen.ContinueGame(false);
                    break;
                case 1:
                    game.GameScreen.StartNewGame();
                    break;
                case 2:
                    game.GameScreen.StartTutorial();
                    break;
                // Index 3 is Stage Select only outside trial mode; in trial it is Back. The
                // overlay null check stops repeated presses from opening a second stage-select
                // screen.
                case 3:
                    if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                    {
                        if (overlay == null)
                        {
                            overlay = new TestMenuScreen(game, false, this);
                        }
                    }
                    else 
                    {
                        ExitMenu();
                    }         
                    break;
                case 4:
                    ExitMenu();
                    break;
            }
        }

        public override GameState Update(GameTime gameTime)
        {
            // This isn't framerate dependent because
            // we're dealing with a constant framerate
            // controlled by the game's "fixed time-step" model.
            iFadeTime += gameTime.ElapsedGameTime.Milliseconds;

            // Each 100 ms tick bumps one letter's step in round-robin order, so with nine letters
            // a given letter is bumped every 900 ms. Its step goes 0, 1 up to 5, then 6 wraps to
            // -4 and climbs again, so each letter brightens, fades and brightens in a staggered
            // wave. The timer is zeroed rather than reduced, so any overshoot past 100 ms is
            // dropped.
            if (iFadeTime >= 100)
            {
                iFadeTime = 0;
                int modification = iFadeIndex % fadeModifiers.Length;
                fadeModifiers[modification]++;
                if (fadeModifiers[modification] > 5)
                {
                    fadeModifiers[modification] = -4;
                }
                iFadeIndex++;
            }

            for (int i = 0; i < charFades.Length; i++)
            {
                // Clamping holds the alpha at 0 or 255 so the byte cast when drawing cannot wrap.
                charFades[i] += fadeModifiers[i];
                charFades[i] = MathHelper.Clamp(charFades[i], 0, 255);
            }

            return base.Update(gameTime);
        }

        public override void Shutdown()
        {
            game.GameScreen.StopCurrentMusic();

            base.Shutdown();
        }

        public override void Render(GameTime gameTime)
        {
            DrawDarkOverlay();

            base.Render(gameTime);

            // The title is hidden while a child screen such as stage select is on top.
            if (overlay == null)
            {
                RenderMainTitleText(gameTime);
            }
        }

        private void RenderMainTitleText(GameTime gameTime)
        {
            Vector2 origin = new Vector2(0, 0);
            Vector2 charPos = new Vector2(0, 0);

            charPos.Y = titlePosition.Y;
            charPos.X = titlePosition.X;

            float chLen = 0;
            Color col1 = Color.White;
            Color col2 = Color.DarkRed;

            float scale = GameFonts.TitleFontScale;
            for (int i = 0; i < gameTitle.Length; i++)
            {
                col1.A = (byte)charFades[i];
                col2.A = col1.A;
                charPos.X = titlePosition.X + chLen;
                // The shadow copy is drawn first, in dark red and offset 2 pixels left and down,
                // so the white letter lands over it.
                Vector2 shadowi = new Vector2(charPos.X - 2.0f, charPos.Y + 2.0f);
  
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(),
                    shadowi, col2, 0, origin, scale, SpriteEffects.None, 0);
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(),
                    charPos, col1, 0, origin, scale, SpriteEffects.None, 0);

                // Measuring the prefix up to and including this letter, rather than summing
                // single-letter widths, gives the next letter's offset with the font's own spacing
                // included; it is scaled to match the drawn size.
                Vector2 size = GameFonts.TitleSpriteFont.MeasureString(gameTitle.Substring(0, i + 1));
                chLen = size.X * scale;
            }
        }
    }
}
