/*
 * Runs the difficulty menu: the Easy, Normal and Kusoge Hard entries set the global difficulty and
 * Back leaves. After a difficulty is set, the screen opens one follow-up overlay: character select
 * if the trooper is unlocked, otherwise a continue screen when a save exists for the current
 * player count, or else the tutorial prompt. While no overlay is open, the game title is drawn
 * above the menu one letter at a time. Each letter has its own fading alpha, and Update drives
 * those fades on a 100 ms tick that moves from letter to letter.
 */
using Rennovia;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Parasitus
{
    public class ChooseDifficultyScreen : MenuScreen
    {
        const string gameTitle = "Parasitus";
        /// <summary>
        /// Alpha of each title letter, kept between 0 and 255, with one entry per character of
        /// gameTitle. Update adds the matching fadeModifiers value every frame and then clamps the
        /// result.
        /// </summary>
        private float[] charFades;
        /// <summary>
        /// Per-letter step added to charFades each frame. Each tick raises one letter's step by
        /// one, and once it passes 5 it drops to -4, so after the first climb from 0 it cycles -4
        /// to 5 and the letter alternately dims and brightens.
        /// </summary>
        private int[] fadeModifiers;
        private Vector2 titleMetrics;
        private Vector2 titlePosition;
        /// <summary>
        /// Milliseconds gathered since the last tick. iFadeIndex counts ticks, and its remainder by
        /// the title length picks which letter the next tick changes.
        /// </summary>
        private int iFadeTime;
        private int iFadeIndex;

        private bool b2PModeEnabled;

        public ChooseDifficultyScreen(Parasitus game, bool CanCloseMenu, MenuScreen parent)
            : base(game, parent)
        {
            this.b2PModeEnabled = b2PModeEnabled;
            MenuEntries.Add("Easy");
            MenuEntries.Add("Normal");
            MenuEntries.Add("Kusoge Hard");
            MenuEntries.Add("Back");
            LeftBorder = 100.0f;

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

            Rectangle titleSafeBounds = game.GraphicsDevice.Viewport.TitleSafeArea;
            titleMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle);
            titleMetrics.X *= GameFonts.TitleFontScaleVec.X;
            titleMetrics.Y *= GameFonts.TitleFontScaleVec.Y;

            titlePosition.Y = titleSafeBounds.Y + 100;
            // Centres the scaled title width inside the title-safe area, 100 pixels below the
            // area's top.
            titlePosition.X = (titleSafeBounds.X + (titleSafeBounds.Width / 2)) - (titleMetrics.X / 2);

            // Starts with Normal highlighted.
            _selectedEntry = 1;

            InputHelper.InputTime = 30;
        }

        protected override void OnSelectEntry(int entryIndex)
        {
            // Index 3 is Back, which closes this menu without touching the difficulty.
            if (entryIndex == 3)
            {
                ExitMenu();
                return;
            }

            // Entry indices 0 to 2 are cast straight to Difficulty, so the enum values must follow
            // the same order as the menu entries.
            Parasitus.GameDifficulty = (Difficulty)entryIndex;

            if (Parasitus.UnlockedTrooper)
            {
                // Each branch creates an overlay only when none is open, so a repeated selection
                // cannot replace a screen that is already showing.
                if (overlay == null)
                {
                    overlay = new CharacterSelectScreen(game, false, this, true);
                }
            }
            else
            {
                // The save check follows the current game's player count, so a one-player save
                // does not offer Continue in a two-player game.
                bool hasSaveData = game.GameScreen.Is2PlayerGame ? game.GameScreen.SaveGameSystem.HasTwoPlayerSave : game.GameScreen.SaveGameSystem.HasOnePlayerSave;

                if (hasSaveData)
                {
                    if (overlay == null)
                    {
                        overlay = new ContinueScreen(game, false, this, game.GameScreen.Is2PlayerGame);
                    }
                }
                else if (overlay == null)
                {
                    overlay = new ChooseTutorialScreen(game, false, this, game.GameScreen.Is2PlayerGame);
                }
            }
        }

        public override GameState Update(GameTime gameTime)
        {
            iFadeTime += gameTime.ElapsedGameTime.Milliseconds;

            // Example: at about 16 ms per frame the tick fires every seventh frame. With the
            // nine-letter title, each letter's step changes once every nine ticks, so roughly
            // every 900 ms.
            if (iFadeTime >= 100)
            {
                iFadeTime = 0;

                int iBox = iFadeIndex % fadeModifiers.Length;
                fadeModifiers[iBox]++;

                if (fadeModifiers[iBox] > 5)
                {
                    fadeModifiers[iBox] = -4;
                }

                iFadeIndex++;
            }

            for (int i = 0; i < charFades.Length; i++)
            {
                charFades[i] += fadeModifiers[i];
                charFades[i] = MathHelper.Clamp(charFades[i], 0.0f, 255.0f);
            }

            return base.Update(gameTime);
        }

        public override void Shutdown()
        {
            // The menu is done ... stop the menu music
            game.GameScreen.StopCurrentMusic();
            base.Shutdown();
        }

        public override void Render(GameTime gameTime)
        {
            // Darken the background
            DrawDarkOverlay();

            base.Render(gameTime);

            // The title is skipped while a follow-up screen is showing, so it does not draw over
            // that screen.
            if (overlay == null)
            {
                RenderMainTitleText(gameTime);
            }
        }

        private void RenderMainTitleText(GameTime gameTime)
        {
            Vector2 origin = Vector2.Zero;
            Vector2 textPos = Vector2.Zero;
            Vector2 deviation = Vector2.Zero;

            textPos.Y = titlePosition.Y;
            textPos.X = titlePosition.X;

            float width = 0;

            Color charColor = new Color(255, 255, 255);
            Color shadowColor = Color.DarkRed;

            float fScale = GameFonts.TitleFontScale;

            for (int c = 0; c < gameTitle.Length; c++)
            {
                charColor.A = (byte)charFades[c];
                // The shadow takes the letter's alpha, so both fade together.
                shadowColor.A = charColor.A;

                textPos.X = titlePosition.X + width;
                // The shadow sits 2 pixels left of and 2 pixels below the letter.
                deviation.X = textPos.X - 2;
                deviation.Y = textPos.Y + 2;

                // shadow
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[c].ToString(),
                    deviation, shadowColor, 0, origin, fScale, SpriteEffects.None, 0);

                // char
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[c].ToString(),
                    textPos, charColor, 0, origin, fScale, SpriteEffects.None, 0);

                // Measuring the prefix up to and including letter c gives the x where the next
                // letter starts. The value is scaled by the same factor the letters are drawn
                // with.
                Vector2 charWidth = GameFonts.TitleSpriteFont.MeasureString(gameTitle.Substring(0, c + 1));
                width = charWidth.X * fScale;
            }
        }
    }
}
