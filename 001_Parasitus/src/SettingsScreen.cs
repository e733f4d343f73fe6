/*
 * Runs a settings menu whose pages (main, rumble, graphics, clear data) share one screen.
 * switchPage rebuilds the entries and title for a page and records which page is showing.
 * OnSelectEntry sends each choice to that page's handler, which changes a setting and usually
 * returns to the main page. Update animates a per-character fade on the title, and Render draws a
 * dark backdrop, then the base menu, then the title.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class SettingsScreen : MenuScreen
    {
        enum SettingsPage
        {
            Main,
            Rumble,
            ClearData,
            VSync
        }


        /// <summary>
        /// Per-character title alpha (0-255) and the per-frame step added to it; setTitleText sizes
        /// both to the title.
        /// </summary>
        float[] charFades;
        int[] fadeModifiers;
        
        Vector2 titleMetrics;
        Vector2 titlePosition;
        int iFadeTime;
        int iFadeIndex;

        bool b2PModeEnabled = false;

        SettingsPage settingsPage;

        string gameTitle = "Settings";
        public SettingsScreen(Parasitus game, bool CanCloseMenu, MenuScreen parent)
            : base(game, parent)
        {
            LeftBorder = 100;
            
            canCloseMenu = CanCloseMenu;

            InputHelper.InputTime = 30;

            switchPage(SettingsPage.Main);
        }
        /// <summary>
        /// Resets the fade so a new title starts transparent. Centres the title, scaled by the font
        /// scale, in the title-safe area 100 pixels below its top. For example, a 400-pixel-wide
        /// title in a 1280-wide area at X 0 starts at X 440.
        /// </summary>
        private void setTitleText(string text)
        {
            gameTitle = text;
            iFadeTime = 0;
            iFadeIndex = 0;
            charFades = new float[gameTitle.Length];
            fadeModifiers = new int[gameTitle.Length];
            for (int c = 0; c < charFades.Length; c++)
            {
                charFades[c] = 0;
                fadeModifiers[c] = 0;
            }

            Rectangle viewPort = this.game.GraphicsDevice.Viewport.TitleSafeArea;
            titleMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle);
            titleMetrics.X *= GameFonts.TitleFontScaleVec.X;
            titleMetrics.Y *= GameFonts.TitleFontScaleVec.Y;
            titlePosition.Y = viewPort.Y + 100;
            titlePosition.X = viewPort.X + (viewPort.Width / 2) - (titleMetrics.X / 2);
        }
        /// <summary>
        /// Every page change should go through here, so the menu entries and settingsPage stay
        /// matched.
        /// </summary>
        private void switchPage(SettingsPage page)
        {
            switch (page)
            {
                case SettingsPage.Main:
                    initMainPage();
                    break;
                case SettingsPage.ClearData:
                    initClearDataPage();
                    break;
                case SettingsPage.Rumble:
                    initRumblePage();
                    break;
                case SettingsPage.VSync:
                    initVSyncPage();
                    break;
            }
            
            settingsPage = page;
        }
        private void initMainPage()
        {
            setTitleText("Settings");

            MenuEntries.Clear();
            MenuEntries.Add("Rumble Settings");
            MenuEntries.Add("Graphics Settings");
            MenuEntries.Add("Clear Save Data");
            MenuEntries.Add("Back");
        }
        private void selectMainPage(int entryIndex)
        {
            switch (entryIndex)
            {
                //Rumble Settings
                case 0:
                    switchPage(SettingsPage.Rumble);
                    break;
                //Graphics Settings
                case 1:
                    switchPage(SettingsPage.VSync);
                    break;
                //Clear Data
                case 2:
                    switchPage(SettingsPage.ClearData);
                    break;
                case 3:
                    ExitMenu();
                    break;
            }
        }
        private void initRumblePage()
        {
            setTitleText("Settings");

            MenuEntries.Clear();
            MenuEntries.Add("Rumble On");
            MenuEntries.Add("Rumble Off");
            MenuEntries.Add("Back");

            // Preselects the entry that matches the current rumble setting.
            _selectedEntry = (RennoviaSettings.Input.Rumble) ? 0 : 1;
        }
        /// <summary>
        /// Choosing On or Off saves settings even when the value did not change; Back returns
        /// without saving.
        /// </summary>
        private void selectRumblePage(int entryIndex)
        {
            switch (entryIndex)
            {
                //Rumble On
                case 0:
                    RennoviaSettings.Input.Rumble = true;
                    game.GameScreen.SaveGameSystem.SaveSettings();
                    switchPage(SettingsPage.Main);
    	            break;
                //Rumble Off
	            case 1:
                    RennoviaSettings.Input.Rumble = false;
    	            game.GameScreen.SaveGameSystem.SaveSettings();
                    switchPage(SettingsPage.Main);
    	            break;
                case 2:
                    switchPage(SettingsPage.Main);
                    break;
            }
        }
        private void initClearDataPage()
        {
            setTitleText("Clear Saved Data?");

            MenuEntries.Clear();
            MenuEntries.Add("Yes - Clear ALL save games and unlocks!");
            MenuEntries.Add("No - Cancel");

            // Defaults to No, so confirming straight away cancels.
            _selectedEntry = 1;
        }
        private void selectClearDataPage(int entryIndex)
        {
            switch (entryIndex)
            {
                //Yes
                case 0:
                    game.GameScreen.SaveGameSystem.ClearSavedData();
                    switchPage(SettingsPage.Main);
                    break;
                //No
                case 1:
                    switchPage(SettingsPage.Main);
                    break;
            }
        }
        private void initVSyncPage()
        {
            setTitleText("Graphics Options");

            MenuEntries.Clear();
            MenuEntries.Add("Vertical Sync On");
            MenuEntries.Add("Vertical Sync Off");
            MenuEntries.Add("Back");

            _selectedEntry = (RennoviaSettings.Display.VSync) ? 0 : 1;
        }
        /// <summary>
        /// The old value is kept so that saving and the device reset run only when the choice
        /// actually changes VSync. Choosing the current value, or Back, skips both.
        /// </summary>
        private void selectVSyncPage(int entryIndex)
        {
            bool oldVSync = RennoviaSettings.Display.VSync;
            switch (entryIndex)
            {
                case 0:
                    RennoviaSettings.Display.VSync = true;
                    switchPage(SettingsPage.Main);
                    break;
                case 1:
                    RennoviaSettings.Display.VSync = false;
                    switchPage(SettingsPage.Main);
                    break;
                case 2:
                    switchPage(SettingsPage.Main);
                    break;
            }

            if (oldVSync != RennoviaSettings.Display.VSync)
            {
                //Save
                game.GameScreen.SaveGameSystem.SaveSettings();

                //Reset graphics device
                PresentationParameters parameters = game.GraphicsDevice.PresentationParameters;
                // PresentInterval.One waits for the vertical retrace and Immediate presents
                // without waiting; Reset applies the new interval to the device.
                if (RennoviaSettings.Display.VSync)parameters.PresentationInterval = PresentInterval.One;
                else parameters.PresentationInterval = PresentInterval.Immediate;
                game.GraphicsDevice.Reset(parameters);
            }
        }
        /// <summary>
        /// Routes the chosen index by the page that is showing; indexes follow the order in which
        /// that page's init added its entries.
        /// </summary>
        protected override void OnSelectEntry(int entryIndex)
        {
            switch (settingsPage)
            {
                case SettingsPage.Main:
                    selectMainPage(entryIndex);
                    break;
                case SettingsPage.Rumble:
                    selectRumblePage(entryIndex);
                    break;
                case SettingsPage.ClearData:
                    selectClearDataPage(entryIndex);
                    break;
                case SettingsPage.VSync:
                    selectVSyncPage(entryIndex);
                    break;
            }
        }
        /// <summary>
        /// Every 100 ms of game time, one character's step (chosen round-robin) rises by 1 and
        /// wraps from above 5 to -4. Time beyond the 100 ms is dropped. So each character cycles
        /// between brightening and dimming at varying rates. Every frame each alpha moves by its
        /// step and is clamped to 0-255. For example, a step of 3 takes a character from 0 to 255
        /// in 85 frames.
        /// </summary>
        public override GameState Update(GameTime gameTime)
        {
            //Do fading
            //Change the alpha of each character every certain amount of time
            iFadeTime += gameTime.ElapsedGameTime.Milliseconds;
            if (iFadeTime >= (100))
            {
                iFadeTime = 0;

                //Update fade
                int fadeIndex = iFadeIndex % fadeModifiers.Length;
                fadeModifiers[fadeIndex] += 1;
                if (fadeModifiers[fadeIndex] > 5)
                {
                    fadeModifiers[fadeIndex] = -4;
                }

                iFadeIndex++;

            }
            for (int c = 0; c < charFades.Length; c++)
            {
                charFades[c] += fadeModifiers[c];
                charFades[c] = MathHelper.Clamp(charFades[c], 0, 255);
            }
            return base.Update(gameTime);
        }
        public override void Shutdown()
        {
            //Stop music
            game.GameScreen.StopCurrentMusic();

            base.Shutdown();
        }
        public override void Render(GameTime gameTime)
        {
            // The dark overlay is drawn first so the menu and title appear over it; the title is
            // skipped while the base class has an overlay set.
            DrawDarkOverlay();

            base.Render(gameTime);

            if (overlay == null)
            {
                RenderMainTitleText(gameTime);
            }
        }
        /// <summary>
        /// Each character is drawn alone so it can have its own alpha. A dark red shadow, 2 pixels
        /// left and 2 down, shares that alpha. The next X is the scaled width of the whole prefix
        /// up to and including this character, so spacing matches drawing the string in a single
        /// call.
        /// </summary>
        private void RenderMainTitleText(GameTime gameTime)
        {
            Vector2 origin = Vector2.Zero;
            Vector2 pos = Vector2.Zero;
            Vector2 shadowPos = Vector2.Zero;
            pos.Y = titlePosition.Y;
            pos.X = titlePosition.X;
            float xOffset = 0;
            Color charColour = Color.White;
            Color shadowColour = Color.DarkRed;

            float tScale = GameFonts.TitleFontScale;

            for (int c = 0; c < gameTitle.Length; c++)
            {
                charColour.A = (byte)charFades[c];
                shadowColour.A = charColour.A;
                pos.X = titlePosition.X + xOffset;
                shadowPos.X = pos.X - 2;
                shadowPos.Y = pos.Y + 2;

                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[c].ToString(), shadowPos, shadowColour, 0.0f, origin, tScale, SpriteEffects.None, 0.0f);
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[c].ToString(), pos, charColour, 0.0f, origin, tScale, SpriteEffects.None, 0.0f);

                Vector2 charMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle.Substring(0, c + 1));
                xOffset = charMetrics.X * tScale;
            }

        }
    }
}
