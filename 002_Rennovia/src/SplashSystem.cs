/*
 * Draws water splashes as tiles in its own TileLayer: Splash holds one splash's state, and
 * SplashSystem spawns, animates and removes splashes. Callers pass each character to
 * UpdateCharacter, which first rebuilds the water tile list when the map name changes and then
 * tests the character against the water, spawning a splash when the cooldown allows. Update then
 * grows and shrinks every live splash each frame. The layer takes the depth one less than the last
 * water layer found, and both splash templates are loaded from one XML file at construction.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Rennovia
{
    public class Splash
    {
        public bool IsActive = true;
        public SplashType type;

        public Tile tile;
        /// <summary>
        /// True in the growing phase and false in the shrinking phase; fSplashTime restarts at 0
        /// when the phase changes.
        /// </summary>
        public bool bRising = true;
        public BipedalCharacter sourceCharacter;

        /// <summary>
        /// Y of the splash's bottom edge; the quad grows upward from here.
        /// </summary>
        public float fWaterLevel;
        public float fSplashTime;
    }

    public class SplashSystem : TileLayer
    {
        /// <summary>
        /// Start and end factors are multiplied by the tile height. Rise and fall times and
        /// splashCooldown are in the same units as timeDelta.
        /// </summary>
        const float bigSplashStartScale = 0.5f;
        const float bigSplashEndScale = 2.0f;
        const float bigSplashRiseTime = 200f;
        const float bigSplashFallTime = 150f;

        const float smallSplashStartScale = 0.3f;
        const float smallSplashEndScale = 0.65f;
        const float smallSplashRiseTime = 80f;
        const float smallSplashFallTime = 70f;

        const float splashCooldown = 1600f;

        /// <summary>
        /// Water tiles of the current map, gathered from the scene's water layers and rebuilt on
        /// each map change.
        /// </summary>
        List<Tile> aWaterTiles;
        List<Splash> aSplashes;

        RectangleF waterMask;

        string currentMap = "";

        public Tile bigSplashTile;
        public Tile smallSplashTile;

        public SplashSystem(SceneManager graphicsManager, Camera layerCam)
            : base(graphicsManager, Vector3.Zero, layerCam, 0, "TileLayer_SplashSystem")
        {
            aSplashes = new List<Splash>();
            aWaterTiles = new List<Tile>();
            waterMask = new RectangleF();

            deviation.Y = -2.0f;
            LoadTiles();
        }

        /// <summary>
        /// Both templates import the first Tile element of the file, so they start identical.
        /// Animations are taken in even/odd pairs, and each odd one is made the mirror of the even
        /// one before it, which needs an even count. The second loop uses the big tile's count,
        /// which matches because both tiles come from the same element.
        /// </summary>
        private void LoadTiles()
        {
            string path = StringHelper.Home + "Effects\\\\water_splash.xml";

            XElement root = RennoviaGlobal.GetRootNode(path);
            var Tiles = from tile in root.Descendants("Tile") select tile;

            bigSplashTile = new Tile(this);
            bigSplashTile.Import(Tiles.First());
            for (int i = 0; i < bigSplashTile.Animations.Count; i += 2)
            {
                FrameAnimation.SetMirrorAnimation(bigSplashTile.Animations[i], bigSplashTile.Animations[i + 1]);
            }

            smallSplashTile = new Tile(this);
            smallSplashTile.Import(Tiles.First());
            for (int i = 0; i < bigSplashTile.Animations.Count; i += 2)
            {
                FrameAnimation.SetMirrorAnimation(smallSplashTile.Animations[i], smallSplashTile.Animations[i + 1]);
            }
        }

        public void Dispose()
        {
            aSplashes.Clear();
            aWaterTiles.Clear();

            if (bigSplashTile != null)
            {
                RemoveTile(bigSplashTile);
                bigSplashTile = null;
            }

            if (smallSplashTile != null)
            {
                RemoveTile(smallSplashTile);
                smallSplashTile = null;
            }

            sceneManager = null;
        }

        /// <summary>
        /// Compares map names case-insensitively. On a change, the old map's water tiles and
        /// splashes are dropped and the water list and depth are rebuilt; the layer is then removed
        /// from the scene manager and added again at its new depth.
        /// </summary>
        void CheckUpdateMap(ObjectLayer objLayer)
        {
            if (!objLayer.CurrentMap.Name.Equals(currentMap, StringComparison.InvariantCultureIgnoreCase))
            {
                currentMap = objLayer.CurrentMap.Name;
                aWaterTiles.Clear();
                aSplashes.Clear();
                int newDepth = ExtractMapWaterBounds(objLayer);

                if (!sceneManager.Layers.Contains(this) || Depth != newDepth)
                {
                    Depth = newDepth;
                    sceneManager.RemoveLayer(this);
                    sceneManager.AddLayer(this);
                }
            }
        }

        public override void Update()
        {
            base.Update();

            Splash splash = null;

            for (int i = 0; i < aSplashes.Count; i++)
            {
                splash = aSplashes[i];

                if (!splash.IsActive) continue;

                float sx = splash.tile.Pos.X;
                float ex = splash.tile.Pos.X + splash.tile.Width;

                float newHeight = 0;
                float baseHeight = splash.fWaterLevel;

                float eventTime = 0;
                float scale = 1;

                // Rise phase: scale goes from 0 to 1 as fSplashTime reaches the rise time. On
                // reaching it, time restarts at 0 and the fall phase begins with scale 1.
                if (splash.bRising == true)
                {
                    eventTime = splash.type == SplashType.SPLASH_LARGE ? bigSplashRiseTime : smallSplashRiseTime;
                    if (splash.fSplashTime < eventTime)
                    {
                        scale = splash.fSplashTime / (float)eventTime;
                    }
                    else
                    {
                        splash.fSplashTime = 0; // Start the falling cycle back at 0
                        splash.bRising = false;
                        scale = 1;
                    }
                }
                else
                {
                    // Fall phase: scale goes from 1 back to 0. When the fall time is reached, the
                    // splash is hidden, its tile is removed from the layer and the splash is
                    // dropped from the list.
                    eventTime = splash.type == SplashType.SPLASH_LARGE ? bigSplashFallTime : smallSplashFallTime;
                    if (splash.fSplashTime < eventTime)
                    {
                        scale = splash.fSplashTime / (float)eventTime;
                        scale = 1 - scale;
                    }
                    else
                    {
                        scale = 0.0f;
                        splash.fSplashTime = 0;
                        splash.IsActive = false;
                        splash.tile.Visible = false;
                        RemoveTile(splash.tile);
                        aSplashes.Remove(splash);
                    }
                }

                if (splash.IsActive == true)
                {
                    // Example: a large splash 100 into its 200 rise has scale 0.5, and Lerp(0.5,
                    // 2.0, 0.5) is 1.25. With a tile height of 64 that gives 80, so with a water
                    // level of 300 the top edge sits at Y 220.
                    newHeight = MathHelper.Lerp(splash.type == SplashType.SPLASH_LARGE ? bigSplashStartScale : smallSplashStartScale,
                                                splash.type == SplashType.SPLASH_LARGE ? bigSplashEndScale : smallSplashEndScale, scale);
                    newHeight = newHeight * splash.tile.Height;
                    newHeight = baseHeight - newHeight;


                    Vector3 p0 = Vector3.Zero;
                    p0.X = sx; p0.Y = newHeight;


                    Vector3 p1 = Vector3.Zero;
                    p1.X = ex; p1.Y = newHeight;


                    Vector3 p2 = Vector3.Zero;
                    p2.X = sx; p2.Y = baseHeight;


                    Vector3 p3 = Vector3.Zero;
                    p3.X = ex; p3.Y = baseHeight;



                    // Corners are written top-left, top-right, bottom-right, bottom-left, spanning
                    // the tile's width from the top edge down to the water level.
                    splash.tile.SetVerts[0].Position = p0;
                    splash.tile.SetVerts[1].Position = p1;
                    splash.tile.SetVerts[2].Position = p3;
                    splash.tile.SetVerts[3].Position = p2;

                    // Time advances only for splashes that are still alive after this frame's
                    // phase checks.
                    splash.fSplashTime += timeDelta;
                }
            }
        }

        public void UpdateCharacter(BipedalCharacter character)
        {
            CheckUpdateMap(character.ObjectLayer);
            CheckWaterCollision(character);
        }

        /// <summary>
        /// Every TileLayer with "water" in its name, in any letter case, adds all its tiles; with
        /// several, the returned depth comes from the last one found. With none, int.MaxValue is
        /// returned and the list stays empty.
        /// </summary>
        int ExtractMapWaterBounds(ObjectLayer objLayer)
        {
            int waterDepth = int.MaxValue;

            for (int i = 0, c = sceneManager.Layers.Count; i < c; i++)
            {
                Layer lay = sceneManager.Layers[i];
                if (lay.Name.ToLower().Contains("water") && lay is TileLayer)
                {
                    TileLayer waterLayer = (TileLayer)lay;
                    waterDepth = waterLayer.Depth - 1;

                    for (int j = 0, c2 = waterLayer.Tiles.Count; j < c2; j++)
                    {
                        aWaterTiles.Add(waterLayer.Tiles[j]);
                    }
                }
            }
            return waterDepth;
        }

        void CheckWaterCollision(BipedalCharacter character)
        {
            // Whether the character was already in water at the previous check; if so, a small
            // splash with the "slither" sound is chosen over a large one with "splash".
            bool ignoreMySplash = character.IsTouchingWater;

            bool IsCollision = false;
            float waterHeight = 0;

            foreach (Tile tile in aWaterTiles)
            {
                waterMask.X = tile.Pos.X;
                // Each water tile's mask starts 4 below the tile's top, and the splash base is set
                // 1 above that mask; if several tiles overlap the body, the last one decides the
                // height.
                waterMask.Y = tile.Pos.Y + 4.0f;
                waterMask.Width = tile.ScaledDimensions.X;
                waterMask.Height = tile.ScaledDimensions.Y;

                RectangleF c2 = ((RectangleTerrain)character.BodyMask.TerrainObject).MainRect;

                if (RectangleF.IsCollision(waterMask, c2))
                {
                    IsCollision = true;
                    waterHeight = waterMask.Y - 1;
                }
            }

            if (IsCollision == true)
            {
                // A splash needs the cooldown at or below 0 and a walking or standing state. While
                // cooling down, the timer drops by timeDelta; outside those states it stays at or
                // below 0, so the next matching state splashes at once. Leaving the water resets
                // the cooldown to 0.
                if (character.nextSplashTime <= 0)
                {
                    if (character.States.Contains(States.Walk) || character.States.Contains(States.Stand) || 
                        character.States.Contains(States.CloudStand) || character.States.Contains(States.CloudWalk))
                    {
                        CreateSplash(character, ignoreMySplash ? SplashType.SPLASH_SMALL : SplashType.SPLASH_LARGE, waterHeight);
                        character.nextSplashTime = splashCooldown;
                        SoundEngine.PlaySound(ignoreMySplash ? "slither" : "splash");
                    }
                }
                else
                {
                    character.nextSplashTime -= timeDelta;
                }
            }
            else
            {
                character.nextSplashTime = 0;
            }

            character.IsTouchingWater = IsCollision;
        }

        /// <summary>
        /// The new tile copies the chosen template, is centred horizontally on the character's
        /// centre and is added to this layer; Update later sets its vertical placement from
        /// fWaterHeight.
        /// </summary>
        public void CreateSplash(BipedalCharacter character, SplashType type, float fWaterHeight)
        {
            Splash splash = new Splash();

            if (splash.tile == null) splash.tile = new Tile(this);

            splash.fWaterLevel = fWaterHeight;
            splash.bRising = true;
            splash.sourceCharacter = character;
            splash.type = type;
            splash.IsActive = true;
            splash.fSplashTime = 0;

            if (type == SplashType.SPLASH_LARGE) splash.tile.CloneInfo(bigSplashTile);
            else splash.tile.CloneInfo(smallSplashTile);

            Vector2 pos = character.CentrePos;
            pos.X -= (splash.tile.Width * 0.5f);

            splash.tile.Pos = pos;

            AddTile(splash.tile);

            if (!aSplashes.Contains(splash)) aSplashes.Add(splash);
        }
    }
}
