/*
 * Runs the whole game on one screen. The constructor sets up sound, the scene manager, camera,
 * object layer, save and high-score systems and menu controls, then loads the menu stage. Stage
 * changes requested through the static ChangeStage are only recorded, and Update applies them on
 * its next pass. LoadStage opens every map of a stage, makes the start map current and spawns the
 * heroes; StageSpecificFunction attaches per-map events. For score stages, a stage clear goes from
 * StageClearScreen to StageOverCheckScores and the high-score screen, then to SetNextStage. Menus,
 * pause and stage-clear screens are shown through the inherited overlay.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// The main game screen: owns the scene, loads the stages, spawns the heroes
    /// and shows the menus as overlays.
    /// </summary>
    public class GameScreen : Screen
    {
        /// <summary>
        /// Loading this stage puts the screen in GameMode.None, which is the state that shows the
        /// main menu.
        /// </summary>
        protected const string menuStageName = "MainMenu";

        /// <summary>
        /// Set by the constructor so that the static ChangeStage methods can reach the screen; the
        /// most recently constructed screen receives the requests.
        /// </summary>
        private static GameScreen instance;

        protected SceneManager sceneManager;
        protected Camera camera;
        protected ObjectLayer objectLayer;
        protected ParasitusEventInterpreter eventInterpreter;
        protected SaveGameSystem saveGameSystem;
        protected HighScoreSystem highScoreSystem;

        protected GameControls screenControls;
        protected GameControls player1MenuControls;
        protected GameControls player2MenuControls;

        protected GameStage currentStage;
        protected GameMode gameMode;
        protected bool initialized;

        protected TutorialScreen tutorialScreen;
        private TitleScreen titleScreen;
        protected LightningSystem lightning;
        protected TrialCutEvent trialCutEvent;

        /// <summary>
        /// pendingStage is a request waiting for the next Update. nextStageName holds the stage to
        /// load after the stage-clear and score screens. gameOverCounter counts milliseconds of
        /// "Game Over".
        /// </summary>
        protected string pendingStage;
        protected bool pendingStageClear;
        protected string nextStageName;
        protected float gameOverCounter;

        /// <summary>
        /// Menu camera scroll: the camera moves from menuScrollFrom to menuScrollTo over
        /// menuScrollTime milliseconds. The scroll runs only while the counter is below the time.
        /// </summary>
        protected Vector2 menuScrollFrom, menuScrollTo;
        protected float menuScrollCounter, menuScrollTime;

        #region Properties

        public SceneManager SceneManager { get { return sceneManager; } }
        public ObjectLayer ObjectLayer { get { return objectLayer; } }
        public SaveGameSystem SaveGameSystem { get { return saveGameSystem; } }
        public HighScoreSystem HighScoreSystem { get { return highScoreSystem; } }
        public GameStage CurrentStage { get { return currentStage; } }
        public GameMode GameMode { get { return gameMode; } }
        public bool Is2PlayerGame { get; set; }

        public GameControls ScreenControls
        {
            get { return screenControls; }
            set { screenControls = value; }
        }
        public GameControls Player1MenuControls { get { return player1MenuControls; } }
        public GameControls Player2MenuControls { get { return player2MenuControls; } }

        #endregion

        #region Init Methods

        public GameScreen(Parasitus game)
            : base(game)
        {
            instance = this;

            SoundEngine.Initialize("Audio\\Parasitus.xgs", "Audio\\Sounds.xwb", "Audio\\Sounds.xsb", "Audio\\Music.xwb");
            ComboTable.Initialize();

            sceneManager = new SceneManager(game.GraphicsDevice, game.Content);
            Vector2 bufferDim = RennoviaSettings.Display.BackBufferDimensions;
            // The camera width follows the back buffer's aspect ratio. For example, a 1280×720
            // buffer gives a width of PERS_HEIGHT × 16/9, truncated to an int.
            camera = new Camera((int)(Camera.PERS_HEIGHT * bufferDim.X / bufferDim.Y), Camera.PERS_HEIGHT);
            // The object layer calls StageSpecificFunction on map changes and CreatePickupFunction
            // for pickups by name.
            objectLayer = new ObjectLayer(sceneManager, camera, StageSpecificFunction, CreatePickupFunction, "ObjectLayer");
            sceneManager.AddLayer(objectLayer);
            objectLayer.DisplayDebug = GameConfig.bDisplayDebug;

            eventInterpreter = new ParasitusEventInterpreter();
            saveGameSystem = new SaveGameSystem(game);
            game.RequestStorageDeviceAsync(saveGameSystem.AsyncReadSaveGames, false);
            highScoreSystem = new HighScoreSystem(game);

            player1MenuControls = CreateMenuControls(PlayerDevice.GamePad1);
            player2MenuControls = CreateMenuControls(PlayerDevice.GamePad2);
            // Player one's menu controls serve as the screen controls unless another set is
            // assigned through ScreenControls.
            screenControls = player1MenuControls;

            // The menu stage loads first, with gameMode None and the title screen.
            LoadStage(GameConfig.GetStageByName(menuStageName));

            isReady = true;
        }

        protected GameControls CreateMenuControls(PlayerDevice device)
        {
            GameControls controls = new GameControls(device, objectLayer);
            controls.AddInput("Up", Keys.Up, GamePadKeys.BothUp);
            controls.AddInput("Down", Keys.Down, GamePadKeys.BothDown);
            controls.AddInput("Left", Keys.Left, GamePadKeys.BothLeft);
            controls.AddInput("Right", Keys.Right, GamePadKeys.BothRight);
            controls.AddInput("Confirm", Keys.Enter, GamePadKeys.A);
            controls.AddInput("Cancel", Keys.Back, GamePadKeys.B);
            controls.AddInput("Exit", Keys.Escape, GamePadKeys.Start);
            controls.UseCheckInput = false;
            // Player two's menu controls are limited to pad input.
            controls.RestrictToPad = (device == PlayerDevice.GamePad2);
            return controls;
        }

        #endregion

        #region Starting Games

        public void StartNewGame()
        {
            Parasitus.EnableTutorialMode = false;
            saveGameSystem.NewGame();
            // A new game resets the save and begins at the intro cutscene stage.
            StartGame(GameConfig.GetStageByName("CutsceneIntro"));
        }

        /// <summary>
        /// Continues from the saved game, or retries the current stage after a game over.
        /// </summary>
        public void ContinueGame(bool bRetryStage)
        {
            if (!bRetryStage)
                Parasitus.EnableTutorialMode = false;
            // A retry keeps the current stage and leaves the tutorial flag unchanged; a plain
            // continue starts from the saved stage.
            StartGame(bRetryStage ? currentStage : saveGameSystem.GetStartStage());
        }

        public void StartStage(string stageName)
        {
            Parasitus.EnableTutorialMode = false;
            StartGame(GameConfig.GetStageByName(stageName));
        }

        public void StartTutorial()
        {
            Parasitus.EnableTutorialMode = true;
            StartGame(GameConfig.GetStageByName("Tutorial"));
        }

        protected void StartGame(GameStage stage)
        {
            StartGame(stage, stage.DefaultLevel, stage.GetLevelSpawn(stage.DefaultLevel));
        }

        protected void StartGame(GameStage stage, string mapName, Vector2 spawn)
        {
            gameMode = GameMode.Playing;
            nextStageName = null;
            // The unlocked combo is copied into the layer before loading, and Update copies it
            // back each frame while playing.
            objectLayer.comboUnlocked = Parasitus.CurrentUnlockedCombo;
            LoadStage(stage, mapName, spawn);
            // The overlay is closed after the load, so the menu that started the game goes away.
            CloseOverlay();
        }

        protected void StartupOverride()
        {
            GameStage stage = GameConfig.GetStageByName(GameConfig.sStartupStage);
            string mapName = stage.DefaultLevel;
            for (int i = 0; i < stage.MapList.Length; i++)
            {
                // An empty startup level file keeps the default map. Otherwise the last map whose
                // path ends in "\\" followed by the file name is used.
                if (GameConfig.sStartupLevelFile != "" && stage.MapList[i].EndsWith("\\" + GameConfig.sStartupLevelFile))
                    mapName = stage.MapNameList[i];
            }
            // A zero startup spawn means the level's own spawn is used.
            Vector2 spawn = GameConfig.sStartupSpawn == Vector2.Zero ? stage.GetLevelSpawn(mapName) : GameConfig.sStartupSpawn;
            StartGame(stage, mapName, spawn);
        }

        #endregion

        #region Stage Changes

        public static void ChangeStage(string stageName)
        {
            // A stage change without the second argument goes through the stage-clear flow when
            // the stage allows it.
            ChangeStage(stageName, true);
        }

        /// <summary>
        /// Requests a stage change; it happens on the next update. With bStageClear the
        /// stage clear and high score screens come first (score stages only).
        /// </summary>
        public static void ChangeStage(string stageName, bool bStageClear)
        {
            // Nothing loads here; the next Update applies the request, and a later request before
            // that replaces an earlier one.
            instance.pendingStage = stageName;
            instance.pendingStageClear = bStageClear;
        }

        protected void SwitchStage(string stageName, bool bStageClear)
        {
            // "gotobuygamescreen" opens the buy screen over the paused scene, and "gotomainmenu"
            // reloads the menu stage.
            if (stageName == "gotobuygamescreen")
            {
                if (!(overlay is BuyGameScreen))
                {
                    CloseOverlay();
                    objectLayer.PauseScene(true);
                    overlay = new BuyGameScreen(game);
                }
            }
            else if (bStageClear && highScoreSystem.GetCurrentStageIndex() > -1)
            {
                // The null check means repeated requests while the clear screen is open neither
                // save again nor stack new screens.
                if (nextStageName == null)
                {
                    saveGameSystem.SaveGame();
                    nextStageName = stageName;
                    CloseOverlay();
                    overlay = new StageClearScreen(game, stageName);
                }
            }
            else if (stageName == "gotomainmenu")
            {
                CloseOverlay();
                LoadStage(GameConfig.GetStageByName(menuStageName));
            }
            else
            {
                LoadStage(GameConfig.GetStageByName(stageName));
            }
        }

        public void StageOverCheckScores()
        {
            // This runs only from the stage-clear screen and replaces it with the high-score entry
            // screen.
            if (!(overlay is StageClearScreen))
                return;

            CloseOverlay();
            overlay = new HighScoreScreen(game, false, null, HSScreenMode.NEW_HIGH_SCORE, 0);
        }

        public void SetNextStage()
        {
            if (nextStageName == null)
                return;

            string stageName = nextStageName;
            // nextStageName is cleared and the stage is switched with bStageClear false, so the
            // stored stage loads directly instead of looping back into the clear screens.
            nextStageName = null;
            CloseOverlay();
            SwitchStage(stageName, false);
        }

        protected void LoadStage(GameStage stage)
        {
            LoadStage(stage, stage.DefaultLevel, stage.GetLevelSpawn(stage.DefaultLevel));
        }

        protected void LoadStage(GameStage stage, string mapName, Vector2 spawn)
        {
            bool cutscene = stage.Name.StartsWith("Cutscene");

            currentStage = stage;
            // The game mode follows the stage, so loading the menu stage always ends play.
            gameMode = (stage.Name == menuStageName) ? GameMode.None : GameMode.Playing;

            if (tutorialScreen != null)
            {
                sceneManager.RemoveAndDisposeLayer(tutorialScreen);
                tutorialScreen = null;
            }
            if (titleScreen != null)
            {
                titleScreen.Dispose();
                titleScreen = null;
            }
            // The trial cut event is removed only when returning to the menu. Across playable
            // stages it is kept, so the check in StageSpecificFunction adds it just once.
            if (gameMode == GameMode.None && trialCutEvent != null)
            {
                objectLayer.RemoveEvent(trialCutEvent);
                trialCutEvent = null;
            }

            // The scene is reset: unpaused, with blockade and cinematics off, stage objects and
            // maps cleared, no caption, and the menu scroll and game-over timers zeroed.
            objectLayer.PauseScene(false);
            objectLayer.DisableBlockade();
            objectLayer.DisableCinematics();
            objectLayer.TimeMultiplier = GameConfig.fTimeMultiplier;
            objectLayer.IsCutscene = cutscene;
            // The camera follows the hero only on playable, non-cutscene stages.
            objectLayer.FocusOnHero = !cutscene && gameMode != GameMode.None;
            objectLayer.RemoveStageStuff();
            objectLayer.Maps.Clear();
            sceneManager.SetCaptionText("");
            camera.LockedControls = true;
            menuScrollCounter = menuScrollTime = 0;
            gameOverCounter = 0;

            // Every map file of the stage is opened into the same object layer before the start
            // map is looked up by name.
            foreach (string path in stage.MapList)
                RennoviaGlobal.OpenScene(path, objectLayer, eventInterpreter);

            Map startMap = objectLayer.FindMap(mapName);
            // The start-map flag is set before the map becomes current. It is set only for
            // unlockable stages, and StageSpecificFunction uses it to skip a checkpoint on the
            // start map.
            startMap.IsStartMap = stage.CanUnlock;
            objectLayer.SetCurrentMap(spawn, startMap);

            // Heroes are spawned only when the camera follows a hero, and the save is applied
            // after they exist.
            if (objectLayer.FocusOnHero)
            {
                objectLayer.AddCharacter(CreateHero(Parasitus.Player1IsTrooper, PlayerDevice.GamePad1));
                if (Is2PlayerGame)
                    objectLayer.AddCharacter(CreateHero(Parasitus.Player2IsTrooper, PlayerDevice.GamePad2));
                saveGameSystem.ApplySaveGame();
            }

            if (gameMode == GameMode.None)
            {
                titleScreen = new TitleScreen(this);
                // The menu stage pauses the music. Otherwise cutscenes play one track and playable
                // stages another.
                SoundEngine.PauseBGM();
            }
            else
            {
                SoundEngine.SetBGM(cutscene ? "para_anxiety" : "para_danceatdawn");
                SoundEngine.PlayBGM();
            }
        }

        protected BasicHero CreateHero(bool isTrooper, PlayerDevice device)
        {
            // Each new hero has 10 maximum health and is played by a human.
            if (isTrooper)
                return new Trooper(objectLayer, 10, device, false);
            return new Ninja(objectLayer, 10, device, false);
        }

        /// <summary>
        /// Replaces the heroes with AI soldiers standing in line from the spawn (intro cutscene)
        /// </summary>
        protected void AddCutsceneHeroes(int count, Vector2 spawn)
        {
            // Heroes are disposed from the end of the list, and the list is then cleared.
            for (int i = objectLayer.Heroes.Count - 1; i > -1; i--)
                objectLayer.Heroes[i].Character.Dispose();
            objectLayer.Heroes.Clear();

            for (int i = 0; i < count; i++)
            {
                Trooper soldier = new Trooper(objectLayer, 10, PlayerDevice.Keyboard, true);
                objectLayer.AddCharacter(soldier);
                // The soldiers stand 40 pixels apart to the right of the spawn, each raised by its
                // own height so its feet are on the spawn.
                soldier.Pos = spawn + new Vector2(40 * i, -soldier.Rect.Dimensions.Y);
            }
        }

        /// <summary>
        /// Called by the object layer each time a map becomes current: attaches the map's scripted events.
        /// </summary>
        protected void StageSpecificFunction(Map map)
        {
            Vector2 spawn = currentStage.GetLevelSpawn(map.Name);
            // The camera snaps to the map spawn only when it is not following a hero and no menu
            // scroll is running.
            if (!objectLayer.FocusOnHero && menuScrollCounter >= menuScrollTime)
                camera.SynchronizeToPos(spawn, map.MinPoint, map.MaxPoint, objectLayer, true);

            foreach (Character c in objectLayer.Characters)
            {
                // Every tank is flagged for the train map, or has the flag cleared on any other
                // map.
                if (c is Tank)
                    ((Tank)c).IsTrainTank = map.Name == "TrainRide";
            }

            // Lightning is removed on every map change and is created again only for MountainPeak.
            if (lightning != null)
            {
                sceneManager.RemoveAndDisposeLayer(lightning);
                lightning = null;
            }

            Event e = null;
            switch (map.Name)
            {
                case "TownEntrance":
                    // The cue is started and then paused at once, and the event receives it in
                    // that paused state.
                    Cue trainCue = SoundEngine.GetCue("train");
                    trainCue.Play();
                    trainCue.Pause();
                    e = new StartTrainEvent(trainCue, map, objectLayer, "StartTrain");
                    break;
                case "TrainWreck":
                    AddMapEvent(new KnowkDownEvent(60, objectLayer, "KnockDown"));
                    e = new TellRetardsToWallJump(100, objectLayer, "WallJumpHint");
                    break;
                case "MountainPeak":
                    lightning = new LightningSystem(sceneManager, Vector3.Zero, camera, 1, "Lightning");
                    sceneManager.AddLayer(lightning);
                    objectLayer.AddDestroyableTile((Tile)map.FindObject("BreakableWallTile"), (RectangleTerrain)map.FindObject("BreakableWall"), null);
                    break;
                case "Skyway1":
                    e = new DeathPitEvent(objectLayer, new Vector2(1960, 352), new Vector2(80, 32), "DeathPit");
                    break;
                case "TutorialRoom":
                    // The tutorial layer is added only in tutorial mode and only when none exists;
                    // LoadStage disposes it.
                    if (Parasitus.EnableTutorialMode && tutorialScreen == null)
                    {
                        tutorialScreen = new TutorialScreen(game);
                        sceneManager.AddLayer(tutorialScreen);
                    }
                    break;
                case "CityShort":
                    e = new CityShortCutscene(objectLayer, "Cutscene");
                    break;
                case "CityFringes":
                    // These cutscene maps replace the heroes with AI soldiers: 7 here and 3 for
                    // CityScroll.
                    AddCutsceneHeroes(7, spawn);
                    e = new CityFringeCutscene(objectLayer, "Cutscene");
                    break;
                case "CityOutskirts":
                    e = new CityOutskirtEvent(objectLayer, "Cutscene");
                    break;
                case "CityScroll":
                    AddCutsceneHeroes(3, spawn);
                    e = new CityScrollCutscene(objectLayer, "Cutscene");
                    break;
                case "TowerMeteor":
                    e = new TowernMeteorCutscene(objectLayer, "Cutscene");
                    break;
                case "MountainMeteor":
                    e = new MountainMeteorCutscene(objectLayer, "Cutscene");
                    break;
                case "FactoryMeteor":
                    e = new FactoryMeteorCutscene(objectLayer, "Cutscene");
                    break;
                case "TimeTrip":
                    e = new TimeTripCutscene(objectLayer, "Cutscene");
                    break;
                case "Ending1":
                    e = new Ending1Cutscene(objectLayer, "Cutscene");
                    break;
                case "Ending2":
                    e = new Ending2Cutscene(objectLayer, "Cutscene");
                    break;
                case "Ending3":
                    e = new Ending3Cutscene(objectLayer, "Cutscene");
                    break;
                case "Ending4":
                    e = new Ending4Cutscene(objectLayer, "Cutscene");
                    break;
                case "WormEnding1":
                    e = new WormEndingCutscene(objectLayer, "Cutscene");
                    break;
                default:
                    // Other maps of unlockable stages get a checkpoint event, except the start
                    // map.
                    if (currentStage.CanUnlock && !map.IsStartMap)
                        e = new ReachedCheckpointEvent(100, objectLayer, "Checkpoint");
                    break;
            }

            if (e != null)
                AddMapEvent(e);

            // In trial mode, unlockable stages add the trial cut event once per game.
            if (Guide.IsTrialMode && currentStage.CanUnlock && trialCutEvent == null)
            {
                trialCutEvent = new TrialCutEvent(objectLayer, "TrialCut");
                objectLayer.AddEvent(trialCutEvent);
            }
        }

        protected void AddMapEvent(Event e)
        {
            // These events are removed when the map changes.
            e.RemoveOnMapChange = true;
            objectLayer.AddEventToCurrentMap(e);
        }

        protected Pickup CreatePickupFunction(Vector2 origPos, string name)
        {
            // An unknown pickup name gives null.
            switch (name)
            {
                case "Health":
                    return new HealthPickup(origPos, objectLayer);
                case "MaxCharge":
                    return new MaxChargePickup(origPos, objectLayer);
                case "ExtraLife":
                    return new ExtraLifePickup(origPos, objectLayer);
                case "Turbo":
                    return new TurboPickup(origPos, objectLayer);
                case "Barrier":
                    return new BarrierPickup(origPos, objectLayer);
                case "BulletTime":
                    return new BulletTimePickup(origPos, objectLayer);
            }
            return null;
        }

        #endregion

        #region Menus

        protected void CloseOverlay()
        {
            if (overlay != null)
            {
                // The overlay is shut down before it is dropped.
                overlay.Shutdown();
                overlay = null;
            }
        }

        protected void OpenPauseMenu()
        {
            objectLayer.PauseScene(true);
            SoundEngine.PauseBGM();
            overlay = new MainMenuScreen(game, true);
        }

        /// <summary>
        /// Closes the pause menu and resumes play
        /// </summary>
        public void CancelMenu()
        {
            CloseOverlay();
            objectLayer.PauseScene(false);
        }

        public void CloseBuyGameScreen()
        {
            CancelMenu();
        }

        /// <summary>
        /// Stops the stage music left over while no game is running
        /// </summary>
        public void StopCurrentMusic()
        {
            // This has effect only in menu mode and leaves the music of a running game alone.
            if (gameMode == GameMode.None)
                SoundEngine.PauseBGM();
        }

        /// <summary>
        /// Moves the menu backdrop to a map and scrolls the camera to a point over the given milliseconds
        /// </summary>
        public void SetMenuBackgroundScroll(string levelName, Vector2 cell, int time)
        {
            // The backdrop map is made current, and the camera then scrolls from its present
            // position to the given point.
            objectLayer.SetCurrentMap(cell, levelName, true);
            menuScrollFrom = new Vector2(camera.PosX, camera.PosY);
            menuScrollTo = cell;
            menuScrollCounter = 0;
            menuScrollTime = time;
        }

        #endregion

        #region Main Screen Methods

        public override GameState Update(GameTime gameTime)
        {
            // The frame time is in milliseconds and drives the game-over and menu-scroll timers.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // On the first update only, a configured startup stage is loaded, unless the setting
            // is empty or the game runs in trial mode.
            if (!initialized)
            {
                initialized = true;
                if (GameConfig.sStartupStage != "" && !Guide.IsTrialMode)
                    StartupOverride();
            }

            // A pending stage change is applied before overlays are checked, so the new stage's
            // mode decides which menu opens.
            if (pendingStage != null)
            {
                string stageName = pendingStage;
                pendingStage = null;
                SwitchStage(stageName, pendingStageClear);
            }

            // With no overlay, menu mode always opens the main menu. During play, Exit opens the
            // pause menu except in cutscenes, and Back closes an open tutorial.
            if (overlay == null)
            {
                bool exitPressed = screenControls["Exit"];
                if (gameMode == GameMode.None)
                    overlay = new MainMenuScreen(game, false);
                else if (exitPressed && !objectLayer.IsCutscene)
                    OpenPauseMenu();
                else if (tutorialScreen != null && (InputHelper.KeyDownContinous(Keys.Back) || InputHelper.GetGamepadButtonDown(GamePadKeys.Back, PlayerDevice.GamePad1)))
                    tutorialScreen.CloseTutorial();
            }

            if (gameMode != GameMode.None)
            {
                Parasitus.CurrentUnlockedCombo = objectLayer.comboUnlocked;
                saveGameSystem.CheckSaveUnlocks();
                CheckGameOver(elapsed);
            }

            if (menuScrollCounter < menuScrollTime)
            {
                menuScrollCounter = Math.Min(menuScrollCounter + elapsed, menuScrollTime);
                // For example, with a 2000 ms scroll, 500 ms in, the camera target is a quarter of
                // the way along. The counter is clamped so the target never overshoots.
                camera.PosTarget = new Vector3(Vector2.Lerp(menuScrollFrom, menuScrollTo, menuScrollCounter / menuScrollTime), camera.PosZ);
            }

            if (titleScreen != null)
                titleScreen.Update();

            sceneManager.Update();

            return base.Update(gameTime);
        }

        /// <summary>
        /// When every hero is dead with no lives left, shows "Game Over" and retries the stage
        /// </summary>
        protected void CheckGameOver(float elapsed)
        {
            // Game over is not checked while an overlay is open, during a cutscene, or with no
            // heroes.
            if (overlay != null || objectLayer.IsCutscene || objectLayer.Heroes.Count == 0)
                return;

            foreach (Hero hero in objectLayer.Heroes)
            {
                // Any hero still alive or with lives left resets the timer, so game over needs
                // every hero dead with zero lives.
                if (!hero.IsDead || hero.Lives > 0)
                {
                    gameOverCounter = 0;
                    return;
                }
            }

            sceneManager.SetCaptionText("Game Over");
            gameOverCounter += elapsed;
            // After 4000 ms of "Game Over", the current stage is retried.
            if (gameOverCounter > 4000)
                ContinueGame(true);
        }

        public override void Render(GameTime gameTime)
        {
            // Until the first update runs, only a black screen is drawn.
            if (!initialized)
            {
                game.GraphicsDevice.Clear(Color.Black);
                return;
            }

            sceneManager.Draw();

            // When enabled, the frame rate is drawn at the top-left of the UI safe region.
            if (GameConfig.bDisplayFPS)
            {
                game.SpriteBatch.Begin();
                game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, game.FPS.ToString(),
                    new Vector2(HudScale.UISafeRegion.X, HudScale.UISafeRegion.Y), Color.White);
                game.SpriteBatch.End();
            }

            base.Render(gameTime);
        }

        #endregion
    }
}
