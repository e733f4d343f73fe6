/*
 * Shows a menu where one player picks Ninja or Trooper and stores the choice in a static flag on
 * Parasitus. In a two-player game, player 1's choice opens a second instance of this screen as an
 * overlay. That instance reads only its own gamepad-2 control set. After the last pick, the screen
 * opens a ContinueScreen if a save exists for the current mode, and a ChooseTutorialScreen
 * otherwise. Meanwhile Update steps a fade value for each letter of the title, and Render draws
 * the title letter by letter with those alphas while no overlay is open.
 */
using System;
using System.Linq;
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Parasitus
{
    public class CharacterSelectScreen : MenuScreen
    {
        /// <summary>
        /// The title's length sizes both fade arrays, so each letter fades on its own.
        /// </summary>
        protected const string gameTitle = "Parasitus";


        protected GameControls p2Controls;

        /// <summary>
        /// charFades holds each letter's alpha, kept in 0..255. fadeModifiers holds the step added
        /// to it on every Update.
        /// </summary>
        float[] charFades;
        int[] fadeModifiers;
        /// <summary>
        /// iFadeTime collects elapsed milliseconds toward the next 100 ms tick. iFadeIndex counts
        /// ticks and, modulo the title length, picks the letter whose step changes.
        /// </summary>
        int iFadeTime;
        int iFadeIndex;

        bool b2PModeEnabled;
        /// <summary>
        /// This flag decides whether input comes from the base menu or from p2Controls, and which
        /// of the two static character flags a choice writes.
        /// </summary>
        bool isFirstPlayer;

        Vector2 titleMetrics, titlePosition;

        public CharacterSelectScreen(Parasitus game, bool CanCloseMenu, MenuScreen parent, bool isPlayer1)
            : base(game, parent)
        {
            isFirstPlayer = isPlayer1;

            // The entry order fixes the indices used in OnSelectEntry: 0 is Ninja, 1 is Trooper
            // and 2 is Back.
            string player = "Player " + (isPlayer1 ? "1" : "2") + ": ";

            MenuEntries.Add(player + "Ninja");
            MenuEntries.Add(player + "Trooper");
            MenuEntries.Add("Back");

            LeftBorder = 100;

            this.canCloseMenu = CanCloseMenu;

            //create the fading array for the title
            this.iFadeTime = 0;
            this.iFadeIndex = 0;

            this.charFades = new float[gameTitle.Length];
            this.fadeModifiers = new int[gameTitle.Length];

            // Every letter starts fully transparent with a zero step, so the title fades in one
            // letter at a time.
            for (int i = 0; i < this.charFades.Length; i++)
            {
                this.charFades[i] = 0;
                this.fadeModifiers[i] = 0;
            }

            Rectangle screenRect = game.GraphicsDevice.Viewport.TitleSafeArea;

            // The measured size is scaled by the title font scale so that centring uses the drawn
            // width, not the raw font width.
            titleMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle);
            titleMetrics.X *= GameFonts.TitleFontScaleVec.X;
            titleMetrics.Y *= GameFonts.TitleFontScaleVec.Y;

            // The title sits 100 pixels below the top of the title-safe area, centred horizontally
            // within it.
            titlePosition.Y = screenRect.Y + 100;
            titlePosition.X = screenRect.X + screenRect.Width / 2 - titleMetrics.X / 2;

            InputHelper.InputTime = 30; // longer input time

            // Only the player-2 instance builds p2Controls. The player-1 instance never reads that
            // field, because CheckInput sends it to the base input path.
            if (!isFirstPlayer)
                CreateScreenControls();
        }

        /// <summary>
        /// Binds named inputs to the second gamepad on the game screen's object layer. CheckInput
        /// looks these inputs up by the same names, so a renamed input must be renamed there too.
        /// </summary>
        protected void CreateScreenControls()
        {
            p2Controls = new GameControls(PlayerDevice.GamePad2, game.GameScreen.ObjectLayer);
            p2Controls.AddInput("Up", Keys.Up, GamePadKeys.Up);
            p2Controls.AddInput("Down", Keys.Down, GamePadKeys.Down);
            p2Controls.AddInput("Left", Keys.Left, GamePadKeys.Left);
            p2Controls.AddInput("Right", Keys.Right, GamePadKeys.Right);
            p2Controls.AddInput("Confirm", Keys.X, GamePadKeys.A);
            p2Controls.AddInput("Cancel", Keys.S, GamePadKeys.B);
            p2Controls.AddInput("Exit", Keys.Escape, GamePadKeys.Start);
            p2Controls.UseCheckInput = false;
            p2Controls.RestrictToPad = true;
        }

        #region Events
        /// <summary>
        /// Event handler for when a menu entry is selected.
        /// </summary>
        protected override void OnSelectEntry(int entryIndex)
        {
            bool saveExists;

            switch(entryIndex)
            {
                // Back closes the menu before any character flag is written or any overlay is
                // created.
                case 2:
					ExitMenu();
					return;
            }


            if(entryIndex == 0)
            {
                if (isFirstPlayer)
                    Parasitus.Player1IsTrooper = false;
                else
                    Parasitus.Player2IsTrooper = false;
            }

            if(entryIndex == 1)
            {

                if (isFirstPlayer)
                    Parasitus.Player1IsTrooper = true;
                else
                    Parasitus.Player2IsTrooper = true;
            }

            // The save check matches the game mode, so a one-player save is not offered in a
            // two-player game.
            saveExists = game.GameScreen.Is2PlayerGame ? game.GameScreen.SaveGameSystem.HasTwoPlayerSave : game.GameScreen.SaveGameSystem.HasOnePlayerSave;

            // In a two-player game, player 1 always hands over to a player-2 screen. That screen
            // has isFirstPlayer false, so its own OnSelectEntry later makes the save or tutorial
            // choice.
            if (game.GameScreen.Is2PlayerGame && isFirstPlayer) // go to player 2 choose char screen
            {
                // The null checks keep a repeated confirm from replacing an overlay that is
                // already open.
                if (overlay == null)
                    overlay = new CharacterSelectScreen(game, false, this, false);
            }
            else if(saveExists)
            {
                if(overlay == null)
                    overlay = new ContinueScreen(game, false, this, game.GameScreen.Is2PlayerGame);
            }
            else
            {
                if (overlay == null)
                    overlay = new ChooseTutorialScreen(game, false, this, game.GameScreen.Is2PlayerGame);
            }

        }
        #endregion

        #region Methods
        public override GameState Update(GameTime gameTime)
        {
            // Every 100 ms, one letter's step goes up by one, and a step above 5 wraps to -4. With
            // the nine letters of the title, each letter is stepped every 900 ms. Its steps run
            // -4, -3, -2, -1, 0, 1, 2, 3, 4, 5 and back to -4, so its alpha falls and then rises
            // in turn.
            this.iFadeTime += gameTime.ElapsedGameTime.Milliseconds;
            if (iFadeTime >= 100)
            {
                iFadeTime = 0;
                int fadeIndex = iFadeIndex % fadeModifiers.Length;
                fadeModifiers[fadeIndex]++;

                if (fadeModifiers[fadeIndex] > 5)
                    fadeModifiers[fadeIndex] = -4;

                iFadeIndex++;
            }

            // Steps are added once per Update, not scaled by time. The clamp keeps each value
            // within range for the byte cast in RenderMainTitleText.
            for (int i = 0; i < charFades.Length; i++)
            {
                charFades[i] += fadeModifiers[i];
                charFades[i] = MathHelper.Clamp(charFades[i], 0.0f, 255.0f);
            }

            return base.Update(gameTime);
        }

        /// <summary>
        /// The player-2 instance handles its own navigation. Up and Down wrap around the entries,
        /// so Up on entry 0 selects Back.
        /// </summary>
        protected override void CheckInput()
        {
            if(isFirstPlayer)
            {
                base.CheckInput(); // player 1 can use keyboard
            }
            else
            {
                if(p2Controls["Up", false])
                { 
                    // Move to the previous entry in the menu
                    _selectedEntry--;
                    if (_selectedEntry < 0)
                        _selectedEntry = _menuEntries.Count - 1;

                    SoundEngine.PlaySound("scrollmenu");
                }

                // Navigate
                if (p2Controls["Down", false])
                {
                    // Move to the next entry in the menu
                    _selectedEntry++;
                    if (_selectedEntry >= _menuEntries.Count)
                        _selectedEntry = 0;

                    SoundEngine.PlaySound("scrollmenu");
                }

                // Select
                if (p2Controls["Confirm", false])
                {
                    OnSelectEntry(_selectedEntry);
                    bool clearedConfirm = game.GameScreen.ScreenControls["Confirm", false]; // hack to clear the input

                    SoundEngine.PlaySound("acceptmenu");
                }

                // Back
                if (p2Controls["Cancel", false] || p2Controls["Exit", false])
                {
                    // Cancel and Exit both close this screen, so player 2 can back out to player
                    // 1's choice.
                    ExitMenu();
                    bool clearedCancel = game.GameScreen.ScreenControls["Cancel", false]; // hack to clear the input

                    SoundEngine.PlaySound("backmenu");
                }
            }
        }

        /// <summary>
        /// Music is stopped before the base shutdown runs.
        /// </summary>
        public override void Shutdown()
        {
            game.GameScreen.StopCurrentMusic();

            base.Shutdown();
        }

        #region Draw methods
        public override void Render(GameTime gameTime)
        {
            DrawDarkOverlay();

            base.Render(gameTime);

            // The base render runs first, and the title is drawn on top of it only while no
            // overlay screen is open.
            if (this.overlay == null)
                RenderMainTitleText(gameTime);
        }

        /// <summary>
        /// Draws each letter separately so it can carry its own alpha from charFades. Each letter
        /// first gets a dark red shadow, offset 2 pixels left and 2 down, with the same alpha. A
        /// letter's x position comes from the scaled width of every letter before it. For example,
        /// the fourth letter starts at the measured width of "Par" times the font scale.
        /// </summary>
        private void RenderMainTitleText(GameTime gameTime)
        {
            Vector2 origin = Vector2.Zero;
            Vector2 renderPosition = Vector2.Zero;
            Vector2 shadowPos = Vector2.Zero;

            renderPosition.Y = titlePosition.Y;
            renderPosition.X = titlePosition.X;

            float prevFontOffset = 0.0f;

            Color thisColor = Color.White;
            Color shadowColor = Color.DarkRed;

            float thisFontScale = GameFonts.TitleFontScale;

            for (int i = 0; i < gameTitle.Length; i++)
            {
                //change these each iteration
                thisColor.A = (byte)charFades[i];
                shadowColor.A = thisColor.A;
                renderPosition.X = titlePosition.X + prevFontOffset;
                shadowPos.X = renderPosition.X - 2;
                shadowPos.Y = renderPosition.Y + 2;

                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(),
                    shadowPos, shadowColor, 0.0f, origin, thisFontScale, SpriteEffects.None, 0.0f);

                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(),
                    renderPosition, thisColor, 0.0f, origin, thisFontScale, SpriteEffects.None, 0.0f);

                // Measuring the whole prefix, not the single letter, keeps the letters spaced as
                // the full string would be.
                Vector2 thisSize = GameFonts.TitleSpriteFont.MeasureString(gameTitle.Substring(0, i + 1));

                prevFontOffset = thisSize.X * thisFontScale;
            }
        }


        #endregion

        #endregion

    }
}
