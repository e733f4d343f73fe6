/*
 * Runs the game loop: a single current screen receives each Update and Render, and any state it
 * returns switches screens through ChangeState. Storage selection runs as a small state machine
 * spread over Update, RequestStorageDeviceAsync, OpenStorage and CloseStorage. Flags in that
 * machine record whether the selector was shown, finished or cancelled. A pending callback
 * receives the opened container. While the Guide is visible, screen updates and rendering pause,
 * but sound and base updates continue. Static fields hold progress and option flags shared between
 * screens.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;


namespace Parasitus
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Parasitus : Microsoft.Xna.Framework.Game
    {
        // The current game state determines which screen is active.
        // The Update() and Draw() methods just pass the call onto the current game screen.
        static private GameState gameState = GameState.Started;
        /// <summary>
        /// None means the screen asked for no change. The field is reset to None before each screen
        /// update.
        /// </summary>
        static private GameState changeState = GameState.None;
        static private Screen currentScreen;

        public static Difficulty GameDifficulty = Difficulty.Normal;
        public static bool UnlockedTrooper = false;
        public static int  CurrentUnlockedCombo = 0;
        public static bool KilledTowerWorm = false;
        public static bool KilledMountainWorm = false;
        public static bool IsShowingBuy = false;
        public static bool OpenTrialScreen = false;

        public static bool Player1IsTrooper = false;
        public static bool Player2IsTrooper = false;

        public static bool EnableTutorialMode = false;

        // Save game stuff
        private StorageDevice storageDevice;
        private StorageContainer storageContainer;
        /// <summary>
        /// This is the handle of the pending selector call. Update reads it only while
        /// bDeviceRequested is true.
        /// </summary>
        private IAsyncResult result;

        /// <summary>
        /// When requested and finished are both false and the Guide is hidden, the next Update
        /// shows the storage selector. Finished stays true once a connected device is chosen.
        /// RequestStorageDeviceAsync clears it again when the device is gone.
        /// </summary>
        private bool bDeviceRequested;
        private bool bDeviceRequestFinished;
        private bool bSavePathInitialised;
        /// <summary>
        /// This is set when the selector returns no device. The next Update with the Guide hidden
        /// shows a message box, and the box's callback clears this flag and bDeviceRequested so the
        /// selector is offered again.
        /// </summary>
        private bool bDeviceRequestCancelled;

        public bool IsSavePathInitialised
        {
            get { return bSavePathInitialised; }
        }

        StorageReadyCallback storageReadyCallback;
        /// <summary>
        /// When true, the container is disposed right after the callback runs, so the next request
        /// opens it fresh.
        /// </summary>
        private bool bCloseStorageAfterCallback;

        public bool IsCurrentlySaving
        {
            // A callback is held from RequestStorageDeviceAsync until a container has been opened
            // and handed to it.
            get { return (storageReadyCallback != null); }
        }

        // Base variables
        public GraphicsDeviceManager graphicsManager;

        GameFonts gameFonts;

        // Frame counting
        private int iFramesThisSecond;
        private int iFPSTime;

        // Sprite batch for drawing sprites.
        public SpriteBatch SpriteBatch { get; private set; }

        public static GamerServicesComponent GamerServices { get; private set; }

        /// <summary>
        /// This is true only with a connected device and an open container that has not been
        /// disposed. OpenStorage is what supplies that container.
        /// </summary>
        public bool CanSaveNow
        {
            get
            {
                if (storageDevice == null) return false;
                if (!storageDevice.IsConnected) return false;
                if (storageContainer == null) return false;
                if (storageContainer.IsDisposed) return false;
                return true;
            }
        }

        public static bool WasTrial = false;

        public static bool HasSeenNagScreen = false;

        public GameFonts GameFonts
        {
            get { return gameFonts; }
        }

        public GameScreen mainGameScreen = null;

        public GameScreen GameScreen
        {
            get { return mainGameScreen; }
        }

        public Parasitus()
        {
            Content.RootDirectory = "ParaContent";

            bSavePathInitialised = false;
            bDeviceRequested = false;
            bDeviceRequestFinished = false;

            // Settings are initialised before the graphics manager is created, because its
            // full-screen flag and back buffer size are read from them.
            RennoviaSettings.PathPrefix = "ParaContent\\";

            GameConfig.Initialise();

            RennoviaSettings.Initialize();

            graphicsManager = new GraphicsDeviceManager(this);
            graphicsManager.IsFullScreen = RennoviaSettings.Display.FullScreen;
            graphicsManager.PreferredBackBufferWidth = (int)RennoviaSettings.Display.BackBufferDimensions.X;
            graphicsManager.PreferredBackBufferHeight = (int)RennoviaSettings.Display.BackBufferDimensions.Y;
            graphicsManager.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            graphicsManager.SynchronizeWithVerticalRetrace = true;

            iFramesThisSecond = 0;
            iFPSTime = 0;
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Replaces the proposed presentation parameters with ones that RennoviaSettings builds
            // from them and the window handle.
            PresentationParameters newPresentParams = RennoviaSettings.CreatePresentParameters(e.GraphicsDeviceInformation.PresentationParameters, Window.Handle);
            e.GraphicsDeviceInformation.PresentationParameters = newPresentParams;
        }

        public int FPS { get; set; }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The component is static, so a later instance of this class reuses the one already
            // created rather than making another.
            if (GamerServices == null)
                GamerServices = new GamerServicesComponent(this);

            Components.Add(GamerServices);
            GamerServices.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            // Set up fonts
            Rectangle titleSafe = GraphicsDevice.Viewport.TitleSafeArea;
            
            Microsoft.Xna.Framework.Vector2 UISpaceSize = Microsoft.Xna.Framework.Vector2.Zero;
            UISpaceSize.X = titleSafe.Width;
            UISpaceSize.Y = titleSafe.Height;
            gameFonts = new GameFonts(Content, UISpaceSize, RennoviaSettings.Display.BackBufferDimensions);

            // Create a new SpriteBatch, which can be used to draw textures.
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            // HUD scaling maps a 768 by 480 layout onto the real viewport and its title safe
            // region.
            HudScale.UIBaseScaleWidth = 768;
            HudScale.UIBaseScaleHeight = 480;
            HudScale.ViewportWidth = GraphicsDevice.Viewport.Width;
            HudScale.ViewportHeight = GraphicsDevice.Viewport.Height;

            HudScale.UISafeRegion = titleSafe;

            TimeHelper.InitializeTimer();

            // Start the game screen.
            mainGameScreen = new GameScreen(this);

            // The main game screen is created in every case, since the splash screen waits on its
            // IsReady flag and ChangeState switches to it.
            gameState = GameConfig.GetStartupState();
            // If first state is the splash (aka state not equal to primary) then create it.
            if (gameState == GameState.Splash)
                currentScreen = new SplashScreen(this);
            else
                currentScreen = mainGameScreen;
        }

        /// <summary>
        /// If no connected device is held, the flags are cleared and any open container is
        /// disposed. The next Update then shows the selector and delivers the callback once a
        /// device is chosen. Otherwise, the container is opened and the callback runs before this
        /// method returns. A later call replaces any callback that is still waiting.
        /// </summary>
        public void RequestStorageDeviceAsync(StorageReadyCallback func, bool bCloseAfter)
        {
            storageReadyCallback = func;
            bCloseStorageAfterCallback = bCloseAfter;

            if (storageDevice == null || !storageDevice.IsConnected)
            {
                bDeviceRequested = false;
                bDeviceRequestFinished = false;
                bSavePathInitialised = false;

                if (storageContainer != null && !storageContainer.IsDisposed)
                {
                    storageContainer.Dispose();
                    storageContainer = null;
                }
            }
            else
            {
                // If opening fails, the callback stays pending and IsCurrentlySaving remains true.
                if (OpenStorage())
                {
                    if (storageReadyCallback != null)
                        storageReadyCallback(storageContainer);
                    storageReadyCallback = null;

                    if (bCloseStorageAfterCallback)
                        CloseStorage();
                }
            }
        }

        /// <summary>
        /// Reuses a container that is already open. Otherwise it opens the container named
        /// Parasitus and blocks on the wait handle until the open completes. It returns false when
        /// no connected device is held or when opening throws.
        /// </summary>
        public bool OpenStorage()
        {
            if (storageDevice != null && storageDevice.IsConnected)
            {
                if (storageContainer == null || storageContainer.IsDisposed)
                {
                    try
                    {
                        IAsyncResult asres = storageDevice.BeginOpenContainer("Parasitus", null, null);
                        asres.AsyncWaitHandle.WaitOne();
                        storageContainer = storageDevice.EndOpenContainer(asres);
                        asres.AsyncWaitHandle.Close();
                    }
                    catch (Exception)
                    {
                        // Just in case... Might not be needed?
                        storageContainer = null;
                        return false;
                    }
                }
                return (storageContainer != null);
            }
            return false;
        }

        public void CloseStorage()
        {
            if (storageContainer != null && !storageContainer.IsDisposed)
                storageContainer.Dispose();
            storageContainer = null;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The Guide check makes the box appear only once, because the Guide is visible while
            // the box is shown and the box's callback clears the flags that lead here.
            if (bDeviceRequestCancelled == true && !Guide.IsVisible)
            {
                string[] blah = new string[1];
                blah[0] = "Ok";

                Guide.BeginShowMessageBox("Storage Device Required", "No storage device was selected. A storage device is required to continue.", blah, 0, MessageBoxIcon.None,
                    delegate (IAsyncResult asresult)
                    {
                        Guide.EndShowMessageBox(asresult);
                        bDeviceRequestCancelled = false;
                        bDeviceRequested = false;

                    }, null);
            }

            // If the Guide is already up, the exception leaves bDeviceRequested false, so the next
            // Update tries again.
            if (bDeviceRequested == false && bDeviceRequestFinished == false && Guide.IsVisible == false)
            {
                try
                {
                    result = StorageDevice.BeginShowSelector(null, null);
                    bDeviceRequested = true;
                }
                catch (GuideAlreadyVisibleException)
                {
                    // Already visible? Can't do this then
                    bDeviceRequested = false;
                }
            }

            // The result is polled each update rather than waited on, so the game keeps running
            // while the selector is open.
            if (bDeviceRequested == true && result.IsCompleted == true)
            {
                storageDevice = StorageDevice.EndShowSelector(result);

                // A device that is returned but not connected sets neither flag. Only
                // bDeviceRequested is cleared below, so the selector reopens on the next update.
                if (storageDevice != null)
                {
                    if (storageDevice.IsConnected == true)
                    {
                        bDeviceRequestFinished = true;

                        if (OpenStorage())
                        {
                            if (storageReadyCallback != null)
                                storageReadyCallback(storageContainer);
                            storageReadyCallback = null;

                            if (bCloseStorageAfterCallback)
                                CloseStorage();
                        }
                    }
                }
                else
                {
                    bDeviceRequestCancelled = true;
                }
                bDeviceRequested = false;
            }

            // Time, input and the screen update are skipped while the Guide is shown, so gameplay
            // freezes under system overlays.
            if (!Guide.IsVisible)
            {
                changeState = GameState.None;
                TimeHelper.GameTime = gameTime;
                TimeHelper.UpdateTime();
                InputHelper.Update();
                // A screen returns None to stay. Any other state is passed to ChangeState.
                changeState = currentScreen.Update(gameTime);

                if (changeState != GameState.None)
                    ChangeState(changeState);
            }

            SoundEngine.Update();

         
            base.Update(gameTime);
        }

        protected override bool BeginDraw()
        {
            
            
            return base.BeginDraw();
        }

        protected override void EndDraw()
        {
            // Skipping base.EndDraw while a scene is initialising leaves that frame unpresented.
            if (SceneManager.InitializingScene)
            {
                return;
            }

            base.EndDraw();
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            if (!Guide.IsVisible)
            {
                // Counts the frames drawn in a window of at least 1000 ms, dropping milliseconds
                // past 1000. For example, 60 frames counted when the total reaches 1004 give FPS
                // 60, and the next window starts again at zero.
                iFPSTime += gameTime.ElapsedGameTime.Milliseconds;
                iFramesThisSecond++;

                if (iFPSTime >= 1000)
                {
                    FPS = iFramesThisSecond;
                    iFramesThisSecond = 0;
                    iFPSTime = 0;
                }
                // Render everything.
                currentScreen.Render(gameTime);
            }
            else
            {
                // While the Guide is up, only a black clear is drawn.
                GraphicsDevice.Clear(Color.Black);
            }
        }

        /// <summary>
        /// Only Splash and MainGame are handled, and any other state leaves the current screen and
        /// gameState unchanged. The previous screen is shut down before it is replaced. MainGame
        /// reuses the screen built in LoadContent rather than creating a new one.
        /// </summary>
        internal void ChangeState(GameState NextState)
        {
            if (NextState == GameState.Splash)
            {
                // Previous exists, destroy it!
                if (currentScreen != null)
                    currentScreen.Shutdown();
                currentScreen = new SplashScreen(this);
                gameState = GameState.Splash;
            }
            else if (NextState == GameState.MainGame)
            {
                // Previous exists, destroy it!
                if (currentScreen != null)
                    currentScreen.Shutdown();
            
                currentScreen = mainGameScreen;
                gameState = GameState.MainGame;
            }
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            base.OnExiting(sender, args);
        }
    }
}
