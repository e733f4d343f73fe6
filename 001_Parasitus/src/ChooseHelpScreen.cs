/*
 * Menu screen drawn over a darkened game. It offers controller help, the unlocked-move list when
 * at least one combo is unlocked, and a way back. Choosing an entry opens a child screen in the
 * inherited overlay slot, and the title is drawn only while no overlay is open. The title's
 * letters pulse in a rippling wave: every 100 ms Update raises the fade step of the next letter in
 * turn, and each frame it adds every letter's step to that letter's alpha. Shutdown stops the game
 * screen's music before the base shutdown runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Rennovia;

namespace Parasitus
{
    public class ChooseHelpScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// The length of this string sizes the per-letter fade arrays and the draw loop.
        /// </summary>
        private const string gameTitle = "Parasitus";

        /// <summary>
        /// Per-letter alpha, kept between 0 and 255 by the clamp in Update and cast to a byte when
        /// drawing.
        /// </summary>
        private float[] charFades;
        /// <summary>
        /// Per-letter alpha change applied each frame. It climbs one step per visit from 0 up to 5,
        /// then drops to -4 and climbs again, so each letter brightens and then dims.
        /// </summary>
        private int[] fadeModifiers;
        private Vector2 titleMetrics;
        private Vector2 titlePosition;
        private int iFadeTime = 0;
        private int iFadeIndex = 0;
        private bool b2PModeEnabled;

        #endregion


        public ChooseHelpScreen(Parasitus game, bool CanCloseMenu, MenuScreen parent)
            : base(game, parent)
        {
            this.b2PModeEnabled = b2PModeEnabled;
           
            // Create our menu entries.
            this.MenuEntries.Add("Controls");
            
            // The Moveset entry exists only when a combo is unlocked, so entry indices shift: with
            // nothing unlocked, index 1 is Back.
            if (Parasitus.CurrentUnlockedCombo > 0)
            {
                this.MenuEntries.Add("Moveset");
            }

            this.MenuEntries.Add("Back");


            // define positioning attributes
            this.LeftBorder = 100;

            // set references to other objects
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

            Rectangle tsa = game.GraphicsDevice.Viewport.TitleSafeArea;

            // calculate title metrics
            titleMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle);
            // MeasureString returns the unscaled size, so each axis is multiplied by the title
            // font scale to match the drawn size.
            titleMetrics.X *= GameFonts.TitleFontScaleVec.X;
            titleMetrics.Y *= GameFonts.TitleFontScaleVec.Y;
            titlePosition.Y = tsa.Y + 100;
            // Centres the title horizontally inside the title-safe area and places it 100 pixels
            // below that area's top edge.
            titlePosition.X = tsa.X + tsa.Width / 2 - titleMetrics.X / 2;

            InputHelper.InputTime = 30;
        }


        #region Menu Overrides

        protected override void OnSelectEntry(int entryIndex)
        {
            switch (entryIndex)
            {
                case 0: // Controls help
                    // The null check stops a repeated selection from replacing a child screen that
                    // is already open.
                    if (overlay == null)
                    {
                        overlay = new ControllerHelpScreen(game, false, this);
                    }
                    break;
                case 1: // combo moveset
                    // With no unlocked combo, index 1 is the Back entry, so this case leaves the
                    // menu instead.
                    if (Parasitus.CurrentUnlockedCombo > 0)
                    {
                        if (overlay == null)
                        {
                            overlay = new UnlockedMovesScreen(game, false, this);
                        }
                    }
                    else
                    {
                        this.ExitMenu();
                    }
                    break;
                case 2: // back to main menu
                    this.ExitMenu();
                    break;
            }
        }

        #endregion


        public override GameState Update(GameTime gameTime)
        {
            this.iFadeTime += gameTime.ElapsedGameTime.Milliseconds;
            // Every 100 ms, one letter's step is raised. Letters are visited in order and the
            // index wraps by modulo, so with nine letters each one is visited every 900 ms.
            if (this.iFadeTime >= 100)
            {
                this.iFadeTime = 0;

                int iIndex = this.iFadeIndex % fadeModifiers.Length;
                this.fadeModifiers[iIndex]++;

                // Example: a step that reaches 6 resets to -4, so the alpha falls by 4 per frame,
                // then by 3, 2 and 1 on later visits, and then rises again.
                if (this.fadeModifiers[iIndex] > 5)
                {
                    this.fadeModifiers[iIndex] = -4; // start fading back out a little quicker
                }
                iFadeIndex++;
            }

            for (int i = 0; i < charFades.Length; i++)
            {
                charFades[i] += fadeModifiers[i];
                // The clamp keeps alpha inside byte range for the cast in RenderMainTitleText.
                charFades[i] = MathHelper.Clamp(charFades[i], 0, 255);
            }

            return base.Update(gameTime);
        }


        public override void Shutdown()
        {
            game.GameScreen.StopCurrentMusic();
            base.Shutdown();
        }


        #region Draw


        /// <summary>
        /// Draw main title for the game
        /// </summary>
        /// <param name="gameTime">game time</param>
        private void RenderMainTitleText(GameTime gameTime)
        {
            Vector2 origin = Vector2.Zero;
            Vector2 textPositionPerChar = Vector2.Zero;
            Vector2 shadowPositionPerChar = Vector2.Zero;

            textPositionPerChar.Y = titlePosition.Y;
            textPositionPerChar.X = titlePosition.X;

            float currentAccumulatedCharLengths = 0f;

            Color imageColor = Color.White;
            Color shadowColor = Color.DarkRed;

            float mainTitleLargerScaleVal = GameFonts.TitleFontScale;

            for (int i = 0; i < gameTitle.Length; i++)
            {
                imageColor.A = (byte)charFades[i];
                shadowColor.A = imageColor.A;

                // Letters are drawn one at a time so that each can have its own alpha. Each
                // letter's x is the title x plus the scaled width of all the letters before it.
                textPositionPerChar.X = titlePosition.X + currentAccumulatedCharLengths;
                
                // The shadow copy is offset 2 pixels left and 2 pixels down from the main letter.
                shadowPositionPerChar.X = textPositionPerChar.X - 2;
                shadowPositionPerChar.Y = textPositionPerChar.Y + 2;
                
                //shadow title

                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(),
                    shadowPositionPerChar, shadowColor, 0f, origin, mainTitleLargerScaleVal,
                    SpriteEffects.None, 0f);

                // main title

                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(),
                    textPositionPerChar, imageColor, 0f, origin, mainTitleLargerScaleVal,
                    SpriteEffects.None, 0f);


                // Measuring the whole prefix up to this letter, rather than summing single
                // letters, includes the font's spacing between letters.
                Vector2 thislengthVals = GameFonts.TitleSpriteFont.MeasureString(
                    gameTitle.Substring(0, i+1));

                currentAccumulatedCharLengths = thislengthVals.X * mainTitleLargerScaleVal;
            }
        }


        public override void Render(GameTime gameTime)
        {
            // make the menu draw on top of the game beneath it
            DrawDarkOverlay();

            base.Render(gameTime);

            // draw the titles only if we're not in the middle of an overlay
            if (this.overlay == null)
            {
                RenderMainTitleText(gameTime);
            }
        }

        #endregion
    }
}
