/*
 * Drives one playable stage. ObjectLayer owns the lists of characters, heroes, vehicles, events
 * and maps, and creates the terrain plus the tile, primitive, font and pickup layers, which it
 * registers with the SceneManager. Update turns frame time into a clamped delta and handles debug
 * input and any pending map switch. It then runs the simulation four times with a quarter of the
 * delta each, so characters, physics, camera, destroyable tiles and hazards advance in small
 * steps. Map changes are deferred: SetCurrentMap records the target and starts a fade, and
 * SwitchMap applies it on the next Update, clearing map-bound objects but keeping the heroes.
 */
using System.Collections.Generic;
using System;
using Microsoft;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
namespace Rennovia
{
	public class ObjectLayer : Layer
	{
		#region Fields
		protected List<Map> mapList;
		protected Map currentMap;
		
		protected List<Vehicle> vehicles;
		protected List<Character> characters;
		protected List<Hero> heroes;
		protected List<Event> eventList;

		protected TileLayer tileObjectLayer;//Contains all the tiles to be rendered for all objects in scene (not terrain).
		protected TileLayer vehicleTileLayer;
		protected TileLayer additiveLayer;
		protected TileLayer nonPostLayer;
		protected TileLayer nonPostAdditiveLayer;
		protected PickupLayer pickupLayer;
		protected Terrain terrain;
		public FadeOut fadeOut;
		private PrimitiveLayer primLayer;
		private FontLayer fontLayer;
		protected Cinematics cinematics;
		protected StageSpecificFunction stageSpecificFunction;
		protected Blockade blockade;
		protected Title title;
		/// <summary>
		/// Camera bounds worked out in HandleCamera from the current map and narrowed in X by an
		/// enabled blockade.
		/// </summary>
		protected Vector2 globalMinPoint, globalMaxPoint;
		protected ActiveHazardLayer activeHazardLayer;
		protected ComboDialogScreen comboDialog;
		protected List<DestroyableTile> destroyableTiles;

		/// <summary>
		/// Target of a pending switch; switchMap stays true until SwitchMap applies it.
		/// </summary>
		protected Map nextMap;
		protected bool switchMap;
		bool focusOnHero;
		protected bool bulletTime;
		protected bool paused;
		protected Vector2 spawnPoint;
		protected GameControls debugControls;
		/// <summary>
		/// Grows by the per-substep delta while bullet time runs; see HandleBulletTime.
		/// </summary>
		protected float bulletTimeCounter;
		#endregion
		#region Properties
		public Vector2 GlobalMin { get { return globalMinPoint; } }
		public Vector2 GlobalMax { get { return globalMaxPoint; } }

		public ActiveHazardLayer ActiveHazardLayer { get { return activeHazardLayer; } }
		public TileLayer TileLayer
		{
			get
			{
				return tileObjectLayer;
			}
		}
		public TileLayer VehicleTileLayer { get { return vehicleTileLayer; } }
		public TileLayer AdditiveLayer { get {return additiveLayer;} }
		public TileLayer NonPostLayer { get { return nonPostLayer; } }
		public PickupLayer PickupLayer { get { return pickupLayer; } }
		public FontLayer FontLayer { get { return fontLayer; } }
		public PrimitiveLayer PrimitiveLayer { get { return primLayer; } }

		public Terrain Terrain { get { return terrain; } }
		public List<Character> Characters { get { return characters; } }
		public List<Hero> Heroes { get { return heroes; } }
		public List<Map> Maps { get { return mapList; } }
		public List<DestroyableTile> DestroyableTiles { get { return destroyableTiles; } }
		/// <summary>
		/// Until the first switch completes, currentMap is null, so the pending nextMap is reported
		/// instead.
		/// </summary>
		public Map CurrentMap
		{
			get
			{
				if (currentMap != null)
					return currentMap;
				else
					return nextMap;
			}
		}
		public bool Paused { get { return paused; } }

		public bool BlockadeEnabled { get { return blockade.Enabled; } }

		/// <summary>
		/// True when no hero is alive, and also true when the heroes list is empty.
		/// </summary>
		public bool HerosDead
		{
			get
			{
				bool dead = true;
				foreach (Hero hero in heroes)
				{
					if (!hero.IsDead)
						dead = false;
				}
				return dead;
			}
		}
		public bool DisplayDebug
		{
			set
			{
				terrain.Visible = primLayer.Visible = value;
			}
		}

		public bool CinematicsOn { get { return cinematics.On; } }
		public bool BulletTime { get { return bulletTime; } }
		public bool CheckInput { get; set; }
        public bool FreezeEnemy { get; set; }
		/// <summary>
		/// Resets positions for all heros so that they reside on the spawn-point.
		/// </summary>
		public void SetHeroAtSpawn()
		{
			for (int a = 0; a < heroes.Count; ++a)
			{
				var model = (Character)heroes[a];

				model.Pos = spawnPoint -
				new Vector2(0,((RectangularMask)model.BodyMask).Dimensions.Y);// the height of the box basically brings the hero down the 
				// stage rather then up- i.e. how high they are going to spawn.
				heroes[a].SwitchSceneCleanup();
				// Each later hero is shifted 40 further right, so two heroes stand at spawn X and
				// spawn X + 40.
				model.PosX +=40*a;
				heroes[a].Character.Update();
			}
			// The camera sync reads currentMap bounds, so this must run only after currentMap is
			// set, as SwitchMap does.
			if (heroes.Count > 0)
				camera.SynchronizeToHeros(currentMap.MinPoint, currentMap.MaxPoint, this,true);
		}
		/// <summary>
		/// Cutscenes count as single player even when two heroes are present.
		/// </summary>
		public bool Is2Player { get { return heroes.Count > 1 && !IsCutscene; } }
		public Vector2 SpawnPoint { get { return spawnPoint; } }
		public bool IsCutscene { get; set; }
        public bool EnableTitles { get; set; }
		
		public float Gravity 
		{ 
			get 
			{ 
				return terrain.Gravity; 
			} 
			set
			{
				terrain.Gravity = value;
			}
		}
		public bool FocusOnHero { get { return focusOnHero; } set {focusOnHero = value;} }

		/// <summary>
		/// The setter loads the given value into the combo dialog rather than storing it here.
		/// </summary>
		public int comboUnlocked
		{
			get { return comboDialog.ComboUnlocked; }
			set  { comboDialog.Load(value); }
		}
		public bool SwitchingMap { get { return switchMap; } }
		#endregion
		#region Cinematic Methods
		/// <summary>
		/// Returns the state before the toggle, so true means cinematics have just been turned off.
		/// </summary>
		public bool ToggleCinematics()
		{
			bool res = cinematics.On;
			if (res)
				DisableCinematics();
			else
				EnableCinematics();
			return res;
		}
		public void EnableCinematics()
		{
			cinematics.Enable();
		}

		public void DisableCinematics()
		{
			cinematics.Disable();
		}
		#endregion
		#region Constructor
		/// <summary>
		/// CreateLayers must run first because the fade, font size, visibility flags and pickup
		/// function set below all use the layers it makes.
		/// </summary>
		public ObjectLayer(SceneManager graphicsManager, Camera layerCam, StageSpecificFunction stageFunction, CreatePickupFunction pickupFunction, string layerName)
			: base(graphicsManager, Vector3.Zero, layerCam, -int.MaxValue, layerName)
		{
			stageSpecificFunction = stageFunction;
			characters = new List<Character>();
			heroes = new List<Hero>();
			mapList = new List<Map>();
			eventList = new List<Event>();
			vehicles = new List<Vehicle>();

			CreateLayers();

			fadeOut = new FadeOut(this);
			sceneManager.FadeOut = fadeOut;
			fontLayer.FontSize = new Vector2(0.5f);
			PrimitiveLayer.Visible = terrain.Visible = true;

			pickupLayer.PickupFunction = pickupFunction;
			
			instanceable = false;
			focusOnHero = false;
			switchMap = false;
			bulletTime = false;
			IsCutscene = false;
            EnableTitles = true;

			tileObjectLayer.PostProcessable = true;

			cinematics = new Cinematics(this, sceneManager);
			title = new Title(this);
			sceneManager.AddLayer(terrain);
			sceneManager.AddLayer(tileObjectLayer);
			sceneManager.AddLayer(primLayer);
			sceneManager.AddLayer(fontLayer);
			sceneManager.AddLayer(additiveLayer);
			sceneManager.AddLayer(nonPostAdditiveLayer);
			sceneManager.AddLayer(nonPostLayer);
			sceneManager.AddLayer(vehicleTileLayer);
			sceneManager.AddLayer(pickupLayer);

			blockade = new Blockade(this);

			// Built after the sublayers; ActiveHazardLayer makes its own TileLayer through this
			// layer's SceneManager and camera.
			activeHazardLayer = new ActiveHazardLayer(this);

			destroyableTiles = new List<DestroyableTile>();

			InitControls();

			InitComboDialogscreen();
		}
		public void AddDestroyableTile(Tile sourceTile, RectangleTerrain sourceRect, OnDestroyTile destroyFunc)
		{
			DestroyableTile destBeg = new DestroyableTile(this, sourceTile, sourceRect, destroyFunc);
			destroyableTiles.Add(destBeg);
		}
		public void ShakeScreen(bool subtle)
		{
			sceneManager.RenderingChain.Camera.ShakeScreen(subtle);
		}
		public void AddToComboDialog(float rate)
		{
			comboDialog.AddCombo(rate);
		}
		/// <summary>
		/// The guard means the combo dialog layer is created and added only once.
		/// </summary>
		protected void InitComboDialogscreen()
		{
			if (comboDialog != null)
				return;

			comboDialog = new ComboDialogScreen(this);
			SceneManager.AddLayer(comboDialog);
		}
		protected void CreateLayers()
		{
			// The numeric arguments are int.MinValue for terrain, 0 for vehicle tiles, 1 for the
			// other tile layers and int.MaxValue for primitives and the debug font.
			terrain = new Terrain(this, sceneManager, camera, int.MinValue, "Coll_Layer");

			additiveLayer = new TileLayer(sceneManager, parallax, camera, 1, name + "_AdditiveLayer");
			nonPostAdditiveLayer = new TileLayer(sceneManager, parallax, camera, 1, name + "_NonPostAdditiveLayer");
			nonPostLayer = new TileLayer(sceneManager, parallax, camera, 1, name + "_NonPostLayer");
			tileObjectLayer = new TileLayer(sceneManager, parallax, camera, 1, name + "_TileLayer");
			vehicleTileLayer = new TileLayer(sceneManager, parallax, camera, 0, name + "_TileLayer");
			primLayer = new PrimitiveLayer(sceneManager, Vector3.Zero, terrain.LayerCamera, int.MaxValue, name + "_Primitives");
			fontLayer = new FontLayer(sceneManager, Vector3.Zero, camera, int.MaxValue, "debug_fontlayer");
			pickupLayer = new PickupLayer(this, camera);

			// The two non-post layers skip post-processing, and both additive layers blend with
			// Blend.One.
			nonPostLayer.PostProcessable = false;
			nonPostAdditiveLayer.PostProcessable = false;
			nonPostAdditiveLayer.BlendMode = Blend.One;
			additiveLayer.BlendMode = Blend.One;
		}
		protected void InitControls()
		{
			// Keyboard bindings for the debug actions that HandleInput checks each frame.
			debugControls = new GameControls(PlayerDevice.Keyboard, this);
			debugControls.UseCheckInput = false;
			debugControls.AddInput("EnableCinematic", Keys.P, GamePadKeys.A);
			debugControls.AddInput("DisableCinematic", Keys.O, GamePadKeys.A);
			debugControls.AddInput("ResetBloom", Keys.B, GamePadKeys.A);
			debugControls.AddInput("LoadVariables", Keys.L, GamePadKeys.A);
			debugControls.AddInput("LockUnlockCamera", Keys.K, GamePadKeys.A);
			debugControls.AddInput("ToggleSlow", Keys.Tab, GamePadKeys.A);
			debugControls.AddInput("ThrowBack", Keys.T, GamePadKeys.A);
			debugControls.AddInput("ToggleBlockade", Keys.E, GamePadKeys.A);
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Easy pausing.
		/// </summary>
		/// <param name="on"></param>
		public void PauseScene(bool on)
		{
			// Pauses both this layer's Update, which returns early once the delta is computed, and
			// the SceneManager.
			paused = on;
			sceneManager.Paused = on;
		}
		/// <summary>
		/// Matching ignores case under the current culture. The loop runs to the end, so with
		/// duplicate names the last match wins; the result is null when nothing matches.
		/// </summary>
		public Map FindMap(string name)
		{
			// Does this map belong to an object layer.
			int index = -1;
			for (int a = 0; a < mapList.Count; ++a)
			{
				if (mapList[a].Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
					index = a;
			}
			if (index > -1)
				return mapList[index];
			return null;
		}
		public void SetCurrentMap(Vector2 spawn, int index)
		{
			SetCurrentMap(spawn, mapList[index]);
		}

		/// <summary>
		/// Sets the current map instantly.
		/// </summary>
		/// <param name="spawn"></param>
		/// <param name="name"></param>
		public void SetCurrentMapInstantly(Vector2 spawn, string name)
		{
			// Switches without a fade: an unknown name returns with nothing changed. Only non-hero
			// characters are removed, so pickups, hazards and destroyable tiles stay, and no stage
			// function, title, camera sync or post-processing runs.
			Map map = FindMap(name);
			if (map == null)
				return;
			if (currentMap != null)
				currentMap.DesynchronizeFromScene(terrain);
			RemoveNonHeroCharacters();
			currentMap = map;
			spawnPoint = spawn;
			currentMap.SynchronizeToScene(terrain);

			// Clears any pending faded switch, so a map requested earlier is dropped.
			switchMap = false;
			// set characters to spawn point.
			for (int a = 0; a < heroes.Count; ++a)
			{
				// Heroes are placed with the body mask deviation applied: Pos = spawn + (dev.X,
				// dev.Y - height).
				var model = (Character)heroes[a];
				model.Pos = spawnPoint -
				new Vector2(-model.BodyMask.Deviation.X,
					((RectangularMask)model.BodyMask).Dimensions.Y - model.BodyMask.Deviation.Y);// the height of the box basically brings the hero down the 
					// stage rather then up- i.e. how high they are going to spawn.
			}
		}
		
		/// <summary>
		/// Locks the hero control-sticks.
		/// </summary>
		public void LockHeroControls()
		{
			foreach (Hero hero in heroes)
				hero.Controls.Enable = false;
		}

		/// <summary>
		/// Umlocks the hero control-sticks.
		/// </summary>
		public void UnlockHeroControls()
		{
			foreach (Hero hero in heroes)
				hero.Controls.Enable = true;
		}

		/// <summary>
		/// Sets the current map with a fade with the map stored in the object-layer.
		/// </summary>
		/// <param name="spawn">The point to spawn the hero(es).</param>
		/// <param name="map">The map to switch to.</param>
		public void SetCurrentMap(Vector2 spawn, Map map)
		{
			// Nothing changes yet: SwitchMap applies nextMap on the next Update while the fade
			// runs.
			spawnPoint = spawn;
			nextMap = map;
			switchMap = true;
			fadeOut.Activate();
		}
		/// <summary>
		/// Returns false only when a switch is already pending and force is false. An unknown name
		/// still returns true without switching.
		/// </summary>
		public bool SetCurrentMap(Vector2 spawn, string name, bool force)
		{
			if (SwitchingMap && !force)
				return false;
			// find the map first in the object-layers list of maps.

			Map map = FindMap(name);

			if (map != null)
				SetCurrentMap(spawn, map);
			return true;
		}
		/// <summary>
		/// Removes all non heroic objects & everything else apart from the terrain & terrain tiles.
		/// </summary>
		public void RemoveStageStuff()
		{
			// Heroes are disposed and dropped from both lists here, unlike RemoveMapStuff, which
			// keeps them.
			RemoveMapStuff();
			foreach (Hero hero in heroes)
				hero.Character.Dispose();
			heroes.Clear();
			characters.Clear();
		}
		/// <summary>
		/// Calls removeStage on a disposal.
		/// </summary>
		public override void Dispose()
		{
			RemoveStageStuff();
			base.Dispose();
		}
		/// <summary>
		/// Clears everything tied to one map: non-hero characters, pickups, hazards and destroyable
		/// tiles.
		/// </summary>
		public void RemoveMapStuff()
		{
			RemoveNonHeroCharacters();
			pickupLayer.ClearPickups();
			activeHazardLayer.Clear();
			foreach (DestroyableTile tile in destroyableTiles)
				tile.Dispose(this);
			destroyableTiles.Clear();
		}
		#endregion

		/// <summary>
		/// The old map detaches from the terrain before its objects are cleared. The new map
		/// attaches before heroes are placed, since SetHeroAtSpawn reads currentMap bounds. Events
		/// and the stage function then run against the new map, and post-processing is rebuilt
		/// last.
		/// </summary>
		protected void SwitchMap()
		{
			if (switchMap)
			{
				if (currentMap != null)
					currentMap.DesynchronizeFromScene(terrain);
				RemoveMapStuff();
				currentMap = nextMap;
				currentMap.SynchronizeToScene(terrain);
				SetHeroAtSpawn();
				UpdateEvents();
				stageSpecificFunction(currentMap);
				if (currentMap.IsStartMap)
				{
					if (EnableTitles)
					{
						title.Init(currentMap.Name);
					}
				}
				switchMap = false;

				foreach (Hero hero in Heroes)
					hero.Character.ResetToLayer();
				AddPostProcessing();
			}
		}
		public  void EnableBlockade(Vector2 pos1, Vector2 pos2)
		{
			blockade.EnableBlockade(pos1, pos2);
		}

		public void DisableBlockade()
		{
			blockade.DisableBlockade();
		}
		protected void AddPostProcessing()
		{
			sceneManager.RenderingChain.Passes.Clear();
			RennoviaSettings.Display.Bloom = true;
			sceneManager.AddPostProcessing();
		}
		/// <summary>
		/// Heroes are stored in both characters and heroes, so characters.Count includes them.
		/// </summary>
		public Character AddCharacter(Character character)
		{
			characters.Add(character);
			if (character is Hero)
				heroes.Add((Hero)character);
			return character;
		}
		public Vehicle AddVehicle(Vehicle vehicle)
		{
			vehicles.Add(vehicle);
			return vehicle;
		}
		/// <summary>
		/// The duplicate check uses this layer's eventList, so an event already listed is not added
		/// to the map either.
		/// </summary>
		public void AddEventToCurrentMap(Event e)
		{
			if (eventList.Contains(e))
				return;
			currentMap.AddEvent(e);
			eventList.Add(e);
		}
		public void AddEvent(Event e)
		{
			if (eventList.Contains(e))
				return;
			eventList.Add(e);
		}

		public void RemoveEvent(Event e)
		{
			eventList.Remove(e);
		}
		public void RemoveEvent(string name)
		{
			// Walks backward so RemoveAt doesn't skip the next entry; every event whose name
			// matches, ignoring case, is removed.
			for (int a = eventList.Count - 1; a > -1; --a)
			{
				if (eventList[a].Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
					eventList.RemoveAt(a);
			}
		}
		public void RemoveNonHeroCharacters()
		{
			// Walks backward and steps the index down if the list has shrunk below it, in case
			// disposing a character removes entries.
			for (int a = characters.Count - 1; a > -1; a--)
			{
				if (a >= characters.Count)
					a--;
				if (!characters[a].IsHero)
					characters[a].Dispose();
			}
		}
		public void RemoveHeroCharacter()
		{
			// Only the first character is checked. Nothing is removed if it isn't a hero, and the
			// heroes list is left unchanged.
			Character hero = characters[0];

			if (hero.IsHero)
			{
				characters.Remove(hero);
			}
		}
		/// <summary>
		/// Dead heroes are skipped. When none is alive, dist stays float.MaxValue, dir is left
		/// untouched, and a still-null closestHero falls back to heroes[0].
		/// </summary>
		public float DistFromClosestHero(Vector2 pos, ref Vector2 dir, ref Hero closestHero)
		{
			float dist = float.MaxValue;
			foreach (Hero hero in heroes)
			{
				if (hero.IsDead)
					continue;

				float heroDist = Vector2.Distance(pos, ((Character)hero).CentrePos);

				if (heroDist < dist)
				{
					dist = heroDist;
					closestHero = hero;
					dir = ((Character)hero).CentrePos - pos;
				}
			}
			if (closestHero == null && heroes.Count > 0)
				closestHero = heroes[0];

			return dist;
		}
		protected void HandleInput()
		{
			if (debugControls["EnableCinematic", false])
				EnableCinematics();

			if (debugControls["DisableCinematic", false])
				DisableCinematics();

			if (debugControls["ToggleBlockade", false])
			{
				if (blockade.Enabled)
					blockade.DisableBlockade();
				else
					blockade.EnableBlockade(characters[0].Pos - new Vector2(160, -64), characters[0].Pos + new Vector2(160, 64));
			}
			if (debugControls["ResetBloom", false])
				sceneManager.Bloom.Reset();

			if (debugControls["ToggleSlow", false])
				TimeMultiplier = (TimeMultiplier == 1.0f) ? 0.5f : 1.0f;

			if (debugControls["LoadVariables", false])
			{
				foreach (var character in characters)
					character.SetVariables();
				terrain.SetVariables();
			}
			if (debugControls["LockUnlockCamera", false])
				camera.LockedControls = !camera.LockedControls;
		}
		public void EnableBulletTime()
		{
			bulletTime = true;
			bulletTimeCounter = 0;
		}
		/// <summary>
		/// Runs once per frame but adds the per-substep delta, so a frame delta of 1.4 adds 0.35.
		/// That ends bullet time after about 1143 frames.
		/// </summary>
		protected void HandleBulletTime()
		{
			if (!bulletTime)
				return;

			bulletTimeCounter += timeDelta;

			if (bulletTimeCounter > 400.0f)
				bulletTime = false;
		}
		public override void Update()
		{
			// Frame time is scaled by 0.07 and the multiplier, clamped to 4 and split across four
			// substeps. Example: frametime 20 at multiplier 1 gives 1.4, so each substep advances
			// 0.35; a spike that gives 7 is clamped to 4, which is 1 per substep. GlobalDelta
			// keeps the unsplit value.
			int loop = 4;
			timeDelta = (TimeHelper.GetFrametime * 0.07f * timeMultiplier);
			if (timeDelta > 4.0f)
				timeDelta = 4.0f;
			TimeHelper.GlobalDelta = timeDelta;
			timeDelta /= loop;

			// Paused frames still compute the delta but skip everything else.
			if (paused)
				return;
			HandleBulletTime();

			title.Update();

			HandleInput();

			SwitchMap();

			fontLayer.Clear();

			UpdateEvents();
			// CheckInput is true only for the first of the four substeps.
			CheckInput = true;
			for (int a = 0; a < loop; ++a)
			{
				// Backward loop with an index guard, so removing a destroyed character, or one
				// dropped during another's Update, neither skips an entry nor overruns the list.
				for (int d = characters.Count - 1; d > -1; d--)
				{
					if (d >= characters.Count)
						d--;
					else
					{
						characters[d].Update();
						if (characters[d].totallyDestroyed)
						{
							Character delCharacter = characters[d];
							characters.Remove(delCharacter);
							delCharacter.Dispose();
						}
					}
				}


				for (int d = vehicles.Count - 1; d > -1; d--)
				{
					vehicles[d].Update();
				}
			
				terrain.UpdatePhysics();

				if (focusOnHero && heroes.Count > 0)
					HandleCamera();

				foreach (DestroyableTile tile in destroyableTiles)
					tile.Update();

				// Hazards, the camera and destroyable tiles also run each substep after physics,
				// so they see the positions settled in that substep.
				activeHazardLayer.Update();

				camera.Update();
				CheckInput = false;
			}
			// HUDs, the fade and cinematics update once per frame, after all substeps.
			foreach (Hero hero in heroes)
				hero.UpdateHud();
			fadeOut.Update();
			cinematics.Update();
		}

        /// <summary>
        /// Acts only while the camera's LockedControls is set. The map bounds are used as-is unless
        /// a blockade narrows X. Example: a blockade left edge at 1000 with PersWidth 640 gives a
        /// minimum X of 1000 - 32 + 320 = 1288.
        /// </summary>
        protected void HandleCamera()
        {
            var mainHero = (Character)Heroes[0];

            if (camera.LockedControls)
            {
                var objPos = mainHero.BodyMask.TerrainObject.Pos;

                // force the map boundaries. 
                globalMinPoint = currentMap.MinPoint;
                globalMaxPoint = currentMap.MaxPoint;

                if (blockade.Enabled)
                {
                    globalMinPoint.X = blockade.LeftPos - 32 + (camera.PersWidth / 2);
                    globalMaxPoint.X = blockade.RightPos + 32 - (camera.PersWidth / 2);
                }

                camera.SynchronizeToHeros(globalMinPoint, globalMaxPoint, this, false);
            }
        }
		/// <summary>
		/// Walks backward and removes each event that reports inactive after its Update. If the
		/// list has shrunk below the current index, the pass stops early.
		/// </summary>
		public void UpdateEvents()
		{
			var max = eventList.Count - 1;
			for (var a = max; a > -1; --a)
			{
				if (a >= eventList.Count)
					return;
				var e = eventList[a];
				e.Update();
				if (!e.IsActive)
					eventList.Remove(e);
			}
		}
	}
}
