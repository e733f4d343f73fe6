/*
 * Top-level menu that builds its entry list from trial status, connected input devices and whether
 * a game is running, then keeps that list in step as those change during Update. Selecting an
 * entry either opens a child overlay screen or leaves the menu or the game, and every index after
 * 0 shifts by one when the 2P entry is present. The menu cue plays and sound effects stay disabled
 * until Shutdown undoes both. The title is drawn letter by letter, each with its own alpha that
 * Update ramps in a rolling wave.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{    
    public class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Drawn one character at a time; its length sizes both fade arrays.
        /// </summary>
        const string gameTitle = "Parasitus";               
        /// <summary>
        /// Current alpha of each title letter, clamped to 0..255 and cast to the draw colour's
        /// alpha byte.
        /// </summary>
        float[] charFades;
        /// <summary>
        /// Amount added to each letter's alpha on every Update; starting from 0 it steps 1..5, then
        /// jumps to -4 and climbs again, so a letter brightens, fades and brightens.
        /// </summary>
        int[] fadeModifiers;

        Vector2 titleMetrics;
        Vector2 titlePosition;

        /// <summary>
        /// Milliseconds accumulated toward the next 100 ms step of the fade wave.
        /// </summary>
        int iFadeTime = 0;
        /// <summary>
        /// Counts fade steps; taken modulo the title length it picks which letter's modifier is
        /// advanced next, so letters are visited round-robin.
        /// </summary>
        int iFadeIndex = 0;

        /// <summary>
        /// True while a 2P entry sits at index 1; OnSelectEntry and Update use it to know how the
        /// indexes are shifted.
        /// </summary>
        bool b2PModeEnabled = false;

        #region menu music

        protected Cue menuSong;

        #endregion

        #region check for trial mode

        /// <summary>
        /// Trial status as last seen by this menu; Update compares it with Guide.IsTrialMode to
        /// detect the switch to the full game and relabel the entries once.
        /// </summary>
        protected bool bWasTrial;
        /// <summary>
        /// Static, so Parasitus.WasTrial is recorded by the first Render of any main menu and not
        /// again for the rest of the process.
        /// </summary>
        protected static bool HasCheckedTrial = false;

        #endregion

        #region Init Methods
        public MainMenuScreen(Parasitus game, bool CanCloseMenu): base(game, null)
        {            
            menuSong = SoundEngine.GetCue("para_menu");
            menuSong.Play();

            // Stays disabled until Shutdown re-enables sound effects and starts the background
            // music.
            SoundEngine.DisableSoundEffects();

            bWasTrial = Guide.IsTrialMode;
            
            // Entry order built here, optional ones in brackets: 1P, [2P], Controls / Help, High
            // Scores, Settings, [Buy Full Game if trial], [Return to Game if a game mode is set],
            // Exit. OnSelectEntry's cases follow this order.
            string firstEntry = Guide.IsTrialMode ? "Trial Game" : "1P Game";
            _menuEntries.Add(firstEntry);

            // The 2P entry needs at least two connected input devices; Update adds or removes it
            // later if that count changes.
            if (InputHelper.NumDevicesConnected > 1)
            {
                string twoPlayerEntry = Guide.IsTrialMode ? "Trial 2P Game" : "2P Game";
                _menuEntries.Add(twoPlayerEntry);

                b2PModeEnabled = true;
            }

            _menuEntries.Add("Controls / Help");
            _menuEntries.Add("High Scores");
            _menuEntries.Add("Settings");

            if (Guide.IsTrialMode)
            {
                _menuEntries.Add("Buy Full Game");
            }
            if (this.game.GameScreen.GameMode != GameMode.None)
            {
                _menuEntries.Add("Return to Game");
            }
            
            _menuEntries.Add("Exit");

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

            // The title is centred horizontally in the title-safe area and placed 100 pixels below
            // its top, using the measured string size scaled by the title font scale.
            Rectangle safeRegion = game.GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 bufferDim = RennoviaSettings.Display.BackBufferDimensions;

            titleMetrics = GameFonts.TitleSpriteFont.MeasureString(gameTitle);
            titleMetrics.X *= GameFonts.TitleFontScaleVec.X;
            titleMetrics.Y *= GameFonts.TitleFontScaleVec.Y;
            titlePosition.Y = safeRegion.Y + 100;
            titlePosition.X = safeRegion.X + safeRegion.Width / 2 - titleMetrics.X / 2;

            InputHelper.InputTime = 30;
            // Lets the inherited DrawDarkOverlay dim whatever is behind this menu.
            drawOverlay = true;
        }

#endregion

#region menu input
        /// <summary>
        /// Maps the selected index to an action; Guide.IsTrialMode and GameMode are checked again
        /// here to tell which optional entries sit at the higher indexes. Entries that open a child
        /// screen do nothing while an overlay is already open.
        /// </summary>
        protected override void OnSelectEntry(int entryIndex)
        {
            if (b2PModeEnabled)
            {
                switch (entryIndex)
                {
                    case 0:
                        {
                            Start1PGame();
                            break;
                        }
                    case 1:
                        {
                            Start2PGame();
                            break;
                        }
                    case 2:
                        {
                            if (overlay == null)
                            {
                                overlay = new ChooseHelpScreen(game, false, this);
                            }
                            break;
                        }
                    case 3:
                        {
                            if (overlay == null)
                            {
                                overlay = new HighScoreScreen(game, true, this, HSScreenMode.HIGH_SCORE_LIST, 0);
                            }
                            break;
                        }
                    case 4:
                        {
                            if (overlay == null)
                            {
                                overlay = new SettingsScreen(game, true, this);
                            }
                            break;
                        }
                    // Index 5 is Buy Full Game in trial; otherwise it is Return to Game when a
                    // game is running, else Exit.
                    case 5:
                        {
                            if (Guide.IsTrialMode)
                            {
                                OpenEndTrial(false);
                                break;
                            }
                            else
                            {
                                if (game.GameScreen.GameMode != GameMode.None)
                                {
                                    ExitMenu();
                                }
                                else
                                {
                                    CheckTrialThenExitGame();
                                }
                            }
                            break;
                        }
                    // Index 6 is Return to Game only when both optional entries are listed; in the
                    // other layouts it is Exit.
                    case 6:
                        {
                            if ((game.GameScreen.GameMode != GameMode.None) && Guide.IsTrialMode)
                            {
                                ExitMenu();
                                break;
                            }
                            else
                                CheckTrialThenExitGame();
                            break;   
                        }
                    case 7:
                        {
                            // Reached as Exit when both Buy Full Game and Return to Game are
                            // listed with 2P: 8 entries, Exit at index 7.
                            CheckTrialThenExitGame();
                            break;
                        }
                    default:
                        {
                            game.Exit();
                            break;
                        }
                }
            }
                
            else
            {

                // Same mapping with every index one lower because there is no 2P entry, e.g. trial
                // with a running game lists 7 entries and Exit is index 6.
                switch (entryIndex)
                {
                    case 0:
                        {
                            Start1PGame();
                            break;
                        }
                    case 1:
                        {
                            if (overlay == null)
                            {
                                overlay = new ChooseHelpScreen(game, false, this);
                            }
                            break;
                        }
                    case 2:
                        {
                            if (overlay == null)
                            {
                                overlay = new HighScoreScreen(game, true, this, HSScreenMode.HIGH_SCORE_LIST, 0);
                            }
                            break;
                        }
                    case 3:
                        {
                            if (overlay == null)
                            {
                                overlay = new SettingsScreen(game, true, this);
                            }
                            break;
                        }
                    case 4:
                        {
                            
                            if (Guide.IsTrialMode)
                            {
                                OpenEndTrial(false);
                                break;
                            }
                            else
                            {
                                if (game.GameScreen.GameMode != GameMode.None)
                                {
                                    ExitMenu();
                                }
                                else
                                {
                                    CheckTrialThenExitGame();
                                }
                            }
                            break;
                        }
                    case 5:
                        {
                            if ((game.GameScreen.GameMode != GameMode.None) && Guide.IsTrialMode)
                            {
                                ExitMenu();
                            }
                            else
                                CheckTrialThenExitGame();    
                            break;
                        }
                    case 6:
                        {
                            CheckTrialThenExitGame();
                            break;
                        }
                    default:
                        {
                            game.Exit();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// In trial mode an exit attempt is redirected to the end-of-trial screen in exit mode
        /// until Parasitus.HasSeenNagScreen is set; outside trial, or once it is set, the game
        /// exits at once.
        /// </summary>
        public void CheckTrialThenExitGame()
        {
            if(Guide.IsTrialMode)
            {
                if(!Parasitus.HasSeenNagScreen)
                {
                    OpenEndTrial(true);
                    return;
                }
            }
            game.Exit();
        }

        /// <summary>
        /// Unlike the other entries this replaces any open overlay, shutting it down first, so the
        /// end-of-trial screen can appear over another child screen.
        /// </summary>
        public void OpenEndTrial(bool bIsExit)
        {
            if( overlay != null)
            {
                overlay.Shutdown();
            }
            overlay = new EndTrialScreen(game, false, this, bIsExit);
        }

        public void Start1PGame()
        {
            game.GameScreen.Is2PlayerGame = false;            
            // If the second gamepad is driving the menu, the player indexes are swapped so that
            // pad becomes player 1 for the single-player game, and the screen switches to player
            // 1's menu controls.
            if(game.GameScreen.ScreenControls.PlayerDevice == PlayerDevice.GamePad2)
            {
                var temp = InputHelper.Player1Index;
                InputHelper.Player1Index = InputHelper.Player2Index;
                InputHelper.Player2Index = temp;
                game.GameScreen.ScreenControls = game.GameScreen.Player1MenuControls;
            }
            
            if (overlay == null)
            {
               overlay = new ChooseDifficultyScreen(game, false, this);
            }
        }

        public void Start2PGame()
        {
            // Only sets the 2P flag and opens the difficulty screen; the player indexes are left
            // in their current order.
            game.GameScreen.Is2PlayerGame = true;
            if (overlay == null)
            {
                overlay = new ChooseDifficultyScreen(game, false, this);
            }
        }
#endregion        

#region updating / rendering
        public override GameState Update(GameTime gameTime)
        {
            // Static request flag; it is cleared right after opening so the end-of-trial screen
            // opens once per request.
            if (Parasitus.OpenTrialScreen)
            {
                OpenEndTrial(false);
                Parasitus.OpenTrialScreen = false;
            }

            // Keeps the 2P entry in step with connected devices; it is removed only when the count
            // is exactly 1.
            if (InputHelper.NumDevicesConnected > 1 && !b2PModeEnabled)
            {
                MenuEntries.Insert(1, Guide.IsTrialMode ? "Trial 2P Game" : "2P Game");
                b2PModeEnabled = true;
            }

            else if(InputHelper.NumDevicesConnected == 1 && b2PModeEnabled)
            {
                MenuEntries.RemoveAt(1);
                b2PModeEnabled = false;
            }

            // Runs once when trial mode ends: the first one or two labels lose their Trial wording
            // and Buy Full Game is removed, which sits at index 5 with the 2P entry (1P, 2P, Help,
            // High Scores, Settings, Buy) and at index 4 without it.
            if (!Guide.IsTrialMode)
            {
                if (bWasTrial)
                {
                    bWasTrial = false;

                    MenuEntries[0] = "1P Game";

                    if (InputHelper.NumDevicesConnected > 1)
                    {
                        MenuEntries[1] = "2P Game";
                        MenuEntries.RemoveAt(5);
                    }
                    else
                    {
                        MenuEntries.RemoveAt(4);
                    }
                }
            }

            // Every 100 ms of accumulated time one letter's modifier is advanced, and any time
            // past 100 is dropped; with the 9-letter title each letter is advanced once every 900
            // ms.
            iFadeTime += gameTime.ElapsedGameTime.Milliseconds;

            if (iFadeTime >= 100)
            {
                iFadeTime = 0;
                int iIndex = iFadeIndex % fadeModifiers.Length;
                fadeModifiers[iIndex] += 1;
                
                if (fadeModifiers[iIndex] > 5)
                {
                    fadeModifiers[iIndex] = -4;
                }

                iFadeIndex++;
            }

            // Alpha moves by the modifier on every Update, not once per 100 ms step, and is
            // clamped: a letter with modifier 3 goes from 0 to 255 in 85 updates.
            for (int i = 0; i < charFades.Length; i++)
            {
                charFades[i] += fadeModifiers[i];
                charFades[i] = MathHelper.Clamp(charFades[i], 0, 255);
            }

            return base.Update(gameTime);
        }

        /// <summary>
        /// Reverses the constructor's audio setup, stopping the menu cue at once, then the game's
        /// current music, re-enabling effects and starting background music, before any overlay is
        /// shut down.
        /// </summary>
        public override void Shutdown()
        {
            menuSong.Stop(AudioStopOptions.Immediate);
            game.GameScreen.StopCurrentMusic();
            SoundEngine.EnableSoundEffects();
            SoundEngine.PlayBGM();
            base.Shutdown();
        }

        /// <summary>
        /// One sprite batch spans the dark overlay, the menu items and any child overlay drawn
        /// through base.Render.
        /// </summary>
        public override void Render(GameTime gameTime)
        {            
            if (!HasCheckedTrial)
            {
                Parasitus.WasTrial = Guide.IsTrialMode;
                HasCheckedTrial = true;
            }
                
            game.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            DrawDarkOverlay();

            base.Render(gameTime);

            // The title is hidden while a child screen is open.
            if (overlay == null)
                    RenderMainTitleText(gameTime);

            game.SpriteBatch.End();            
        }

        /// <summary>
        /// Each letter is drawn separately so it can take its own alpha; a DarkRed shadow offset 2
        /// pixels left and down is drawn first so it sits beneath.
        /// </summary>
        private void RenderMainTitleText(GameTime gameTime)
        {            
            Vector2 scaleval = Vector2.Zero;
            Vector2 pos = Vector2.Zero;
            Vector2 shadPos = Vector2.Zero;

            pos.Y = titlePosition.Y;
            pos.X = titlePosition.X;

            float scale = GameFonts.TitleFontScale;
            float xDraw = 0;

            Color color = Color.White;
            Color shadowColor = Color.DarkRed;

            for (int i = 0; i < gameTitle.Length; i++)
            {
                color.A = (byte)charFades[i];
                shadowColor.A = color.A;
                pos.X = titlePosition.X + xDraw;
                shadPos.X = pos.X - 2;
                shadPos.Y = pos.Y + 2;
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(), shadPos, shadowColor, 0, scaleval, scale, SpriteEffects.None, 0);
                game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, gameTitle[i].ToString(), pos, color, 0, scaleval, scale, SpriteEffects.None, 0);

                // The next letter's x offset is the scaled width of the whole prefix up to and
                // including this letter, so spacing matches drawing the string in one call.
                Vector2 loc = GameFonts.TitleSpriteFont.MeasureString(gameTitle.Substring(0, i+1));
                xDraw = loc.X * scale;
                
            }
        }
#endregion        

    }     
}
