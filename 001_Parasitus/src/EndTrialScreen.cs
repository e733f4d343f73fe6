/*
 * A menu screen shown at the end of the trial, with a buy entry and a second entry that quits the
 * game or closes the menu. The constructor loads the background image, prepares per-letter fade
 * values and the title position, and shifts the menu. Update cycles the letter fades and, once the
 * game is no longer in trial mode, relabels the entries. Render draws a dark overlay and the
 * background scaled from a 768 by 480 layout before the base menu draws; RenderMainTitleText draws
 * the title one letter at a time with those fades.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Rennovia;

namespace Parasitus
{
	/// <summary>
	/// The end-of-trial screen, offers to buy the full game.
	/// </summary>
	public class EndTrialScreen : MenuScreen
	{
		/// <summary>
		/// The name of the game.
		/// </summary>
        private const string gameTitle = "Parasitus";

		/// <summary>
		/// Key variables controlling how fast the title text flickers.
		/// </summary>
        private float[] charFades;
        /// <summary>
        /// Per-letter step added to that letter's alpha on every Update.
        /// </summary>
        private int[] fadeModifiers;
        /// <summary>
        /// Milliseconds since the last modifier change.
        /// </summary>
        private int iFadeTime;
        /// <summary>
        /// Round-robin counter choosing which letter's modifier changes next.
        /// </summary>
        private int iFadeIndex;

        /// <summary>
        /// Title size after the title font scale.
        /// </summary>
        private Vector2 titleMetrics;
        private Vector2 titlePosition;

        /// <summary>
        /// Ratio of the back buffer to 768 by 480; a 1280 by 800 buffer gives about 1.67 on both
        /// axes.
        /// </summary>
        Vector2 scale;

        Texture2D tex;

        bool b2PModeEnabled = false;
        bool isFirstPlayer = false;

        protected GameControls p2Controls;

        /// <summary>
        /// When true, the second entry quits the whole game instead of closing this menu.
        /// </summary>
        bool bIsExitGame = false;


        public EndTrialScreen(Parasitus game, bool CanCloseMenu, MenuScreen parent, bool isExit) : base(game, parent)
		{
            Parasitus.HasSeenNagScreen = true;
            tex = game.GameScreen.SceneManager.Media.CreateTexture2DFromFile("endtriaalparasitus.png");
            bIsExitGame = isExit;

            MenuEntries.Add("Buy Game");
            if(bIsExitGame)
                MenuEntries.Add("Quit");
            else
                MenuEntries.Add("Return");

            LeftBorder = 100;
            canCloseMenu = CanCloseMenu;

			#region Set up flickering text.

			// Set up flickering title variables.
            iFadeTime = 0;
            iFadeIndex = 0;
            charFades = new float[gameTitle.Length];
            fadeModifiers = new int[gameTitle.Length];
            for (int i = 0; i < charFades.Length; ++i)
            {
                charFades[i] = 0.0f;
                fadeModifiers[i] = 0;
            }

			// Set up title position values.
            _menuSpriteFont = GameFonts.TitleSpriteFont;
			// Centres the title across the title-safe area, 100 pixels below its top.
			Rectangle titleSafeArea = game.GraphicsDevice.Viewport.TitleSafeArea;
            titleMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle);
            titleMetrics.X *= GameFonts.TitleFontScaleVec.X;
            titleMetrics.Y *= GameFonts.TitleFontScaleVec.Y;
            titlePosition.Y = titleSafeArea.Y + 100;
            titlePosition.X = titleSafeArea.X + titleSafeArea.Width / 2 - titleMetrics.X / 2;
			#endregion

            InputHelper.InputTime = 30;

            // Moves the menu entries 64 left and 64 down from the base position.
            _position.X -= 64;
            _position.Y += 64;


            scale = (RennoviaSettings.Display.BackBufferDimensions / new Vector2(768, 480));
		}

        /// <summary>
        /// Handles responses to option selection.
        /// </summary>
        /// <param name="entryIndex">The selected menu index.</param>
        protected override void OnSelectEntry(int entryIndex)
        {
            // Entry 0 opens the marketplace in trial mode and otherwise closes this menu through
            // the parent; entry 1 quits or closes depending on bIsExitGame.
            switch (entryIndex)
            {
                case (0):
                    if (Guide.IsTrialMode)
                    {
                        OpenMarketplace();
                    }
                    else
                        parent.KillChildMenu();
                    break;
                case (1):
                    if (bIsExitGame) { game.Exit(); }
                    else
                        this.ExitMenu();
                    break;
            }
        }

        /// <summary>
        /// Opens the marketplace to view the full version of the game.
        /// </summary>
        public void OpenMarketplace()
        {
            if (Guide.IsTrialMode)
            {
                // Buying needs a gamer signed in on the screen's controller who holds purchase
                // rights; with no gamer signed in, a message box explains this and controller
                // bindings are reset when it closes, and a gamer without the right gets no
                // response.
                SignedInGamer gamer = Gamer.SignedInGamers[game.GameScreen.ScreenControls.PlayerIndex];

                if (gamer != null)
                {
                    if (gamer.Privileges.AllowPurchaseContent)
                    {

                        Parasitus.IsShowingBuy = true;
                        Guide.ShowMarketplace(game.GameScreen.ScreenControls.PlayerIndex);
                    }
                }
                else
                {
                    string[] buttons = new string[] { "Ok" };
                    Guide.BeginShowMessageBox(gameTitle, "To purchase the game you must use the controller that is signed in with the Xbox Live account you wish to purchase the game on.",
                    buttons, 0, MessageBoxIcon.None, (asresult) =>
                    {
                        Guide.EndShowMessageBox(asresult);
                        InputHelper.ResetControllerIndexBindings();
                    }, null);
                }
            }
        }


        /// <summary>
        /// Updates the state of the menu.
        /// </summary>
        public override GameState Update(GameTime gameTime)
        {
            // Update flickering title variables.
            iFadeTime += gameTime.ElapsedGameTime.Milliseconds;
            // Every 100 ms one letter's modifier rises by one, wrapping past 5 back to -4, so
            // letters fade in and out at varying rates; with 9 letters each one changes every 900
            // ms.
            if (iFadeTime >= 100)
            {
                iFadeTime = 0;
                int curIndex = iFadeIndex % fadeModifiers.Length;
                fadeModifiers[curIndex]++;
                if (fadeModifiers[curIndex] > 5)
                    fadeModifiers[curIndex] = -4;
                iFadeIndex++;
            }
            // Alphas are clamped to 0 to 255 so the byte casts at draw time stay in range.
            for (int i = 0; i < charFades.Length; ++i)
            {
                charFades[i] += fadeModifiers[i];
                charFades[i] = MathHelper.Clamp(charFades[i], 0.0f, 255.0f);
            }

            // After purchase the buy entry becomes "Return to Game" and, unless the screen quits
            // the game, the Return entry is removed; checking the label keeps this from running
            // twice.
            if (!Guide.IsTrialMode && !MenuEntries[0].Equals("Return to Game"))
            {
                MenuEntries[0] = "Return to Game";
                if (!bIsExitGame)
                    MenuEntries.RemoveAt(1);
            }

            return base.Update(gameTime);
        }

        public override void Shutdown()
        {
            game.GameScreen.StopCurrentMusic();
            base.Shutdown();
        }


        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Render(GameTime gameTime)
        {
            DrawDarkOverlay();

            // Draws only the top-left 768 by 480 region of the texture, stretched by scale to the
            // back buffer.
            game.SpriteBatch.Draw( tex, Vector2.Zero, new Rectangle(0, 0, 768, 480), Color.White, 0, 
                Vector2.Zero, scale, SpriteEffects.None, 0);

            base.Render(gameTime);
        }


        /// <summary>
        /// Draws all flickering text in the menu.
        /// </summary>
        /// <param name="gameTime">Timing variable.</param>
        private void RenderMainTitleText(GameTime gameTime)
        {
            // Each letter is drawn twice, first a dark red shadow 2 left and 2 down, then the
            // white letter, both with that letter's alpha.
            Vector2 titleOrigin = Vector2.Zero;
            Vector2 fontPos = Vector2.Zero;
            Vector2 dropShadowPos = Vector2.Zero;
            fontPos.Y = titlePosition.Y;
            fontPos.X = titlePosition.X;

            float offset = 0.0f;

            Color textColor = Color.White;
            Color dropColor = Color.DarkRed;

            float fontScale = GameFonts.TitleFontScale;

            // Render each character in the main title.
            for (int i = 0; i < gameTitle.Length; ++i)
            {
                textColor.A = (byte)charFades[i];
                dropColor.A = (byte)charFades[i];

                fontPos.X = titlePosition.X + offset;

                dropShadowPos.X = fontPos.X - 2;
                dropShadowPos.Y = fontPos.Y + 2;
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(),
                    dropShadowPos, dropColor, 0.0f, titleOrigin, fontScale, SpriteEffects.None, 0.0f);
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(),
                    fontPos, textColor, 0.0f, titleOrigin, fontScale, SpriteEffects.None, 0.0f);

                // Record sizing for spacing.
                Vector2 charMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle.Substring(0, i + 1));
                // Spacing comes from the width of the whole prefix, so letter i+1 starts where the
                // first i+1 letters end.
                offset = charMetrics.X * fontScale;
            }
        }

    }
}
