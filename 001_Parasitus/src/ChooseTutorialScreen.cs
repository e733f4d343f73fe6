/*
 * Builds a three-entry menu (Start Game, Tutorial, Back) drawn over a darkened background, with
 * the "Parasitus" title shown above it one letter at a time. The constructor measures the scaled
 * title and centres it horizontally in the viewport's title-safe area, 100 pixels below the top of
 * that area. Update drives an alpha ramp for each letter, kept in the charFades and fadeModifiers
 * arrays, and RenderMainTitleText reads those arrays. Render draws the title only while no overlay
 * is set. Selecting an entry hands control to the game screen or closes the menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Rennovia;

namespace Parasitus
{
    public class ChooseTutorialScreen : MenuScreen
    {
        const string gameTitle = "Parasitus";

        /// <summary>
        /// One alpha value per title letter, kept in 0..255 by Update and cast to a byte when
        /// drawing.
        /// </summary>
        float[] charFades;
        /// <summary>
        /// Per-letter amount added to the matching charFades entry on every Update; Update's 100 ms
        /// timer steps one of these at a time.
        /// </summary>
        int[] fadeModifiers;

        /// <summary>
        /// Holds dimension of the rendered string
        /// </summary>
        Vector2 titleMetrics;

        /// <summary>
        /// Position where to start rendering the text on screen
        /// </summary>
        Vector2 titlePosition;

        /// <summary>
        /// Internal interval counter
        /// </summary>
        int iFadeTime;
        /// <summary>
        /// Counts timer ticks; taken modulo the title length, it picks the letter whose modifier is
        /// stepped next.
        /// </summary>
        int iFadeIndex;
        private bool b2PModeEnabled;

        public ChooseTutorialScreen(Parasitus game, bool CanCloseMenu,MenuScreen parent, bool b2Player)
          : base(game,parent)
        {
            this.b2PModeEnabled = b2Player;

            MenuEntries.Add("Start Game");
            MenuEntries.Add("Tutorial");
            MenuEntries.Add("Back");

            LeftBorder = 100;

            canCloseMenu = CanCloseMenu;
            iFadeTime = 0;
            iFadeIndex = 0;

            // Both arrays are sized by the title, so index i always refers to the same letter.
            charFades = new float[gameTitle.Length];
            fadeModifiers = new int[gameTitle.Length];
            for (int i = 0; i < charFades.Length; i++)
            {
                charFades[i] = 0.0f;
                fadeModifiers[i] = 0;
            }

            //measure title string
            Rectangle rectTitleSafe = game.GraphicsDevice.Viewport.TitleSafeArea;

            titleMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle);
            // Scaled by the vector scale so the centring below uses the on-screen width, not the
            // raw font width.
            titleMetrics.X *= GameFonts.TitleFontScaleVec.X;
            titleMetrics.Y *= GameFonts.TitleFontScaleVec.Y;

            //calculate the position of the rendered text
            titlePosition.Y = rectTitleSafe.Y+100;
            // Half the scaled width is subtracted so the title's centre lines up with the centre
            // of the safe area.
            titlePosition.X = rectTitleSafe.X + rectTitleSafe.Width / 2 - titleMetrics.X / 2;

            InputHelper.InputTime = 30;
        }

        protected override void OnSelectEntry(int entryIndex)
        {
            // Indices follow the order the entries were added in the constructor.
            switch (entryIndex)
            {
                case 0://play
                    game.GameScreen.StartNewGame();
                    SoundEngine.PlaySound("startgame");
                    break;
                case 1://Tutorial
                    game.GameScreen.StartTutorial();
                    SoundEngine.PlaySound("startgame");
                    break;
                case 2://Back
                    ExitMenu();
                    break;

            }
        }

        public override GameState Update(GameTime gameTime)
        {
            // Milliseconds accumulate until at least 100 have passed; any remainder is dropped
            // when the counter resets.
            iFadeTime += gameTime.ElapsedGameTime.Milliseconds;
            if (iFadeTime >= 100)
            {
                iFadeTime = 0;
                // With the nine-letter title, letter 0 is stepped on ticks 0, 9, 18 and so on, so
                // each letter's modifier changes roughly every 900 ms.
                int index = iFadeIndex % fadeModifiers.Length;
                fadeModifiers[index]++;
                // Modifiers run 1, 2, 3, 4, 5 and, on reaching 6, jump to -4 and climb again, so a
                // letter brightens, dims while its value is negative, then brightens again.
                if (fadeModifiers[index] > 5)
                {
                    fadeModifiers[index] = -4;
                }
                iFadeIndex++;
            }

            for (int i = 0; i < charFades.Length; i++)
            {
                // Applied once per Update call, so the fade speed depends on how often Update
                // runs; the clamp keeps the later byte cast in range.
                charFades[i] += fadeModifiers[i];
                charFades[i] = MathHelper.Clamp(charFades[i], 0, 255);
            }
            return base.Update(gameTime);
        }

        public override void Shutdown()
        {
            // The current music is stopped before the base shutdown runs.
            game.GameScreen.StopCurrentMusic();
            base.Shutdown();
        }

        public override void Render(GameTime gameTime)
        {
            DrawDarkOverlay();

            base.Render(gameTime);

            // The title is skipped while an overlay is present, leaving only the menu drawn.
            if (overlay == null)
            {
                RenderMainTitleText(gameTime);
            }
        }


        /// <summary>
        /// Renders the animated banner text with increasing color alpha values
        /// </summary>
        private void RenderMainTitleText(GameTime gameTime)
        {
            Vector2 spriteOrigin = new Vector2(0, 0);

            Vector2 pos = new Vector2(0, 0);
            Vector2 posShadow = new Vector2(0, 0);

            pos.Y = titlePosition.Y;
            pos.X = titlePosition.X;

            
            float charPosOffsetX = 0.0f;
            Color charColor = Color.White;
            Color charColorShadow = Color.DarkRed;
            float scale = GameFonts.TitleFontScale;

            for (int i = 0; i < gameTitle.Length; i++)
            {
                // Each letter and its shadow share one alpha taken from charFades.
                charColor.A = (byte)(charFades[i]);
                charColorShadow.A = charColor.A;

                pos.X = titlePosition.X + charPosOffsetX;

                // The dark red shadow is drawn first, 2 pixels left and 2 down, so the white
                // letter covers it.
                posShadow.X = pos.X- 2;
                posShadow.Y = pos.Y + 2;
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(), posShadow, charColorShadow,
                      0.0f, spriteOrigin, scale, SpriteEffects.None, 0.0f);

                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(), pos, charColor,
                      0.0f, spriteOrigin, scale, SpriteEffects.None, 0.0f);

                // The next letter's offset is the width of the whole prefix up to and including
                // this letter, times the scale; for i = 0 that is the width of "P", for i = 1 the
                // width of "Pa".
                Vector2 size=GameFonts.TitleSpriteFont.MeasureString(gameTitle.Substring(0,i+1));
                charPosOffsetX = size.X * scale;

            }
        }
    }
}
