/*
 * Tile layer that runs a repeating storm. After a random wait of 3500 to 8000 time units, three
 * bolt tiles appear one after another and fade out. A grey flash tile and a thunder sound follow,
 * and then the cycle restarts with a new wait. The phases are tracked with activated and
 * doneLightning: waiting, bolts showing (faded by HandleCounters, which also starts the flash),
 * and the flash fading in Update. Tiles 0 to 2 are the bolts and tile 3 is the flash; the counters
 * and phases refer to the tiles by this position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// Handles the periodic flashes of lightning.
    /// </summary>
    public class LightningSystem : TileLayer
    {
        // Track time
        protected float globalCounter;
        /// <summary>
        /// Brightness counters: indices 0 to 2 belong to the bolts and index 3 to the flash. Once a
        /// counter falls below its threshold (255 for bolts, 120 for the flash), it is also used as
        /// the tile's grey level.
        /// </summary>
        protected float[] counter;

        protected int limit;
        protected int unlocked;
        protected int dev;
        protected bool activated;
        protected bool doneLightning;
        protected bool allUnlocked;

        /// <summary>
        /// Lightning system, creates the tileset
        /// </summary>
        /// <param name="graphicsManager">Graphics Manager</param>
        /// <param name="parallaxScroll">parallax</param>
        /// <param name="layerCam">camera for the layer</param>
        /// <param name="layerDepth">depth of the layer, smaller means closer</param>
        /// <param name="layerName">name of the layer</param>
        public LightningSystem(SceneManager graphicsManager, Vector3 parallaxScroll, 
                               Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
            // Set the blend mode
            this.blendMode = Blend.One;

            // Pre-create the bolt tiles
            Texture2D tex = sceneManager.Media.CreateTexture2DFromFile("smalllightning.png");
            
            // The first bolt uses a 64×64 texture region stretched 2.5 times vertically. The next
            // two clone it and change only the texture region.
            Tile t = new Tile(this, tex, new Rectangle(0, 0, 64, 64),
                                    Vector2.Zero, Vector3.Zero, new Vector2(1, 2.5f),
                                    Vector3.Zero, false, false);
            AddTile(t);

            Tile t1 = new Tile(this);
            t1.CloneInfo(t);
            t1.TexCoord = new Vector2(64, 0);
            AddTile(t1);

            Tile t2 = new Tile(this);
            t2.CloneInfo(t);
            t2.TexCoord = new Vector2(0, 64);
            AddTile(t2);

            // Flash tile: the white 32×32 texture scaled to 448×384 and shifted by -32 on both
            // axes.
            Tile t3 = new Tile(this, MediaManager.WhiteTexture, new Rectangle(0, 0, 32, 32),
                                     Vector2.Zero, Vector3.Zero, Vector2.One,
                                     Vector3.Zero, false, false);
            t3.Scale = new Vector2(14, 12);
            t3.Pos = new Vector2(-32, -32);
            AddTile(t3);

            // Set them all to invisible
            foreach (Tile tile in Tiles)
            {
                tile.Visible = false;
            }

            // Counter stuff
            globalCounter = 0;
            counter = new float[4];

            // Find a limit for the global counter
            FindLimit();
        }


        protected void FindLimit()
        {
            // Random wait before the next storm, in time units compared against globalCounter.
            limit = Gus.NextInt(3500, 8000);
        }


        /// <summary>
        /// Start lightning
        /// </summary>
        public void Activate()
        {
            activated = true;
            allUnlocked = false;

            // Bolts start at 500 and lose 2 per time unit, so they stay fully white for about 122
            // units before the counter drops below 255 and they begin to dim.
            counter[0] = counter[1] = counter[2] = 500;
            counter[3] = 300;

            // Delay between bolts: bolt n appears once globalCounter passes limit + n*100.
            dev = 100;

            unlocked = 0;
            doneLightning = false;
        }


        protected void HandleCounters()
        {
            bool running = false;

            // Bolt counters fall at twice the rate of elapsed time.
            float decrement = 2 * this.timeDelta;

            for (int i = 0; i < 3; i++)
            {
                if (tileList[i].Visible)
                {
                    running = true;

                    counter[i] -= decrement;

                    if (counter[i] < 0)
                    {
                        counter[i] = 0;
                        tileList[i].Visible = false;
                    }

                    // Below 255, the counter is used directly as the grey level, so the bolt
                    // darkens to black as the counter reaches 0.
                    if (counter[i] < 255)
                    {
                        byte b = (byte)counter[i];
                        tileList[i].SetVertColour(-1, new Color(b, b, b));
                    }
                }
            }

            // The flash starts only when no bolt is visible, all three bolts have appeared, and
            // the flash has not already started. allUnlocked stops it from firing before every
            // bolt has been shown.
            if (!running && !doneLightning && allUnlocked)
            {
                doneLightning = true;
                globalCounter = 0;
                tileList[3].Visible = true;
                tileList[3].SetVertColour(-1, new Color(120, 120, 120));
                SoundEngine.PlaySound("thunder");
            }
        }



        public override void Update()
        {
            if (!doneLightning)
            {
                // Waiting and bolt phases: the counter keeps rising. The first frame past limit
                // activates the storm, and the same frame shows bolt 0.
                globalCounter += timeDelta;

                if (globalCounter > limit)
                {
                    if (!activated)
                    {
                        Activate();
                    }

                    // Example with limit 5000: bolts appear on the first frames past 5000, 5100
                    // and 5200, at x = 64, 128 and 192, each shifted by a random -64 to 64.
                    if (unlocked < 3 && globalCounter > limit + unlocked * dev)
                    {
                        float offset = Gus.NextInt(-64, 64);

                        tileList[unlocked].Pos = new Vector2(64 * (unlocked + 1) + offset, 0);
                        tileList[unlocked].Visible = true;
                        tileList[unlocked].SetVertColour(-1, Color.White);
                        unlocked++;

                        if (unlocked > 2)
                        {
                            allUnlocked = true;
                        }
                    }
                }
            }
            else
            {
                // Flash phase: the counter falls by 0.5 per time unit from 300. It holds at grey
                // 120 until it drops below 120 after 360 units, then darkens, and it ends at 0
                // after 600 units.
                counter[3] -= timeDelta * 0.5f;

                if (counter[3] < 120)
                {
                    byte b = (byte)counter[3];
                    tileList[3].SetVertColour(-1, new Color(b, b, b));
                }

                if (counter[3] < 0)
                {
                    // Resetting the flags and counters and picking a new limit returns the layer
                    // to the waiting phase.
                    counter[3] = 0;
                    tileList[3].Visible = false;
                    doneLightning = false;
                    activated = false;

                    unlocked = 0;
                    globalCounter = 0;

                    FindLimit();
                }
            }

            // Bolt fading runs only between activation and the start of the flash.
            if (activated && !doneLightning)
            {
                HandleCounters();
            }

            base.Update();
        }
    }
}
