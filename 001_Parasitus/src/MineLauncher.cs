/*
 * Fires volleys of up to eight mines for a BipedalEnemy owner and simulates each one. A mine arcs
 * through the air, sticks where it first touches terrain, then waits for a hero or enemy contact
 * or a timeout before it goes off. PrepareLaunch must run before each volley to set how many mines
 * are used and to refill the pool of spread values. Each LaunchMine call then fires the next mine
 * in order until it returns false. Update, called once per frame, advances only the mines in use
 * and emits their particles. SwitchModes turns every mine into a flame mine, which burns for a
 * while and then vanishes instead of exploding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Rennovia;
using System.Xml.Linq;

namespace Parasitus
{
    public class MineLauncher
    {
        /// <summary>
        /// Holds one mine's flight, landing and explosion state; launcher supplies the mode flags
        /// and the owner used for collision queries.
        /// </summary>
        public class Mine
        {
            public Vector3 Pos;
            protected MineLauncher launcher;
            public bool Stopped;
            public bool Launched;
            protected bool shotRight;
            protected RectangleF mask;
            protected RectangleF flameMask;
            protected float yVel;
            protected float xVel;
            protected float yAccel;
            /// <summary>
            /// Counts timeDelta while the mine is stuck, toward its timeout, and after an explosion
            /// counts how long the spark burst has run.
            /// </summary>
            protected float counter;
            protected bool detonated;

            protected BipedalEnemy owner
            {
                get { return launcher.owner; }
            }
            /// <summary>
            /// True from launch until the explosion. A flame mine never sets detonated, but its
            /// Detonate clears Launched, so it stops drawing when it burns out.
            /// </summary>
            public bool CanDraw
            {
                get { return Launched && !detonated; }
            }
            
            public Mine(MineLauncher mineLauncher)
            {
                launcher = mineLauncher;
                mask = new RectangleF(0, 0, 4, 4);
                Launched = false;
                detonated = false;
                Stopped = false;
                counter = 0f;
            }
            public void Deactivate()
            {
                detonated = false;
                Launched = false;
                Stopped = false;
            }
            public void Launch(Vector3 launchPos, bool shootRight, float dev)
            {
                // Relaunching a mine that is still live sets it off first, so the armed mine in a
                // reused slot explodes instead of vanishing.
                if (Launched == true && detonated == false)
                {
                    Detonate();
                }
                shotRight = shootRight;
                

                // Horizontal speed is 4 plus the spread value and is mirrored for a left shot. For
                // example, dev 2 gives 6 to the right or -6 to the left. StraightDown removes all
                // sideways motion.
                xVel = 4f;
                xVel += dev;
                if (shootRight == false) xVel *= -1;
                if (launcher.StraightDown) xVel = 0;

                // A positive yVel moves the mine up (Y decreases), and gravity lowers yVel by 0.15
                // per unit of timeDelta.
                yVel = 3f;
                yAccel = 0.15f;

                Pos = launchPos;
                mask.Width =  mask.Height = 4;
                Launched = true;
                detonated = false;
                Stopped = false;
                counter = 0;

                if (launcher.isFlameMine) SoundEngine.PlaySound("firecollision");
                else SoundEngine.PlaySound("grenadelaunch");
            }
            public void Update(CustomParticleSystem explosion, CustomParticleSystem wall, float timeDelta)
            {
                if (Launched == false) return;
                // After an explosion a standard mine bursts 5 sparks per update, one every 72
                // degrees (360 / 5). Each spark is the vector (0, -32) rotated and scaled to
                // length 128. The burst repeats until more than 100 units of timeDelta have
                // passed, and then the mine is freed.
                if (detonated == true)
                {
                    if (launcher.isFlameMine == false)
                    {
                        //Add sparks
                        int sparks = 5;
                        float sparkDev = 360 / sparks;
                        for (int c = 0; c < sparks; c++)
                        {
                            float groundDir = (sparkDev * c);
                            Vector3 sparkVel = new Vector3(MathFunctions.RotateFromOrigin(new Vector2(0, -32), Vector2.Zero, groundDir), 0);
                            sparkVel *= 4;
                            explosion.AddParticle(Pos, sparkVel);
                        }

                        counter += timeDelta;
                        if (counter > 100f)
                        {
                            Launched = false;
                            return;
                        }
                    }
                
                    return;
                }
                // A landed mine waits. After 1000 units of timeDelta (2000 for a flame mine) it
                // goes off. A hero touching its mask takes 3 damage and triggers it. A standard
                // mine also goes off when any enemy collision object overlaps it.
                if (Stopped == true)
                {
                    counter += timeDelta; if (counter > (launcher.isFlameMine ? 2000 : 1000)) { Detonate(); return; }
                    Character ownerHero = owner.Terrain.IsCollidingWithHero(mask);
                    if (ownerHero != null)
                    {
                        ownerHero.TakeDamage(null, 3, true);
                        Detonate();
                        return;
                    }
                    if (launcher.isFlameMine == false)
                    {
                        List<TerrainObject> enemies = owner.Terrain.IsCollidingWithEnemies(mask);
                        if (enemies.Count > 0) Detonate();
                    }
                    return;
                }

                // In flight, sideways speed decays by 0.1 per timeDelta toward zero without
                // changing sign, and falling speed is capped at 4.
                Pos.X += xVel*timeDelta;
                Pos.Y -= yVel * timeDelta;
                if (shotRight == true)
                {
                    xVel -= 0.1f * timeDelta;
                    if (xVel < 0) xVel = 0;
                }
                else
                {
                    xVel += 0.1f * timeDelta;
                    if (xVel > 0) xVel = 0;
                }
                yVel -= yAccel * timeDelta;
                if (yVel < -4) yVel = -4;
                
                mask.X = Pos.X - 2;
                mask.Y = Pos.Y - 2;
                TerrainObject terrainObj = owner.Terrain.IsCollidingWithRest(mask);
                // Any object returned by IsCollidingWithRest sticks the mine. A flame mine's mask
                // grows to 24x20 and sits above Pos, so the flame covers the ground around the
                // landing point.
                if (terrainObj != null)
                {
                    Stopped = true;
                    if (launcher.isFlameMine)
                    {
                        mask.Width = 24; mask.Height = 20; mask.X = Pos.X - 12; mask.Y = Pos.Y - 20;
                    }
                    else SoundEngine.PlaySound("mineclick");
                }
            }
            /// <summary>
            /// A flame mine simply ends here. A standard mine's mask grows to 100x100, centred on
            /// Pos. If the hero is inside, the hero takes 5 damage and no enemy is hurt. Otherwise
            /// every overlapping enemy is forced to take 3.
            /// </summary>
            public void Detonate()
            {
                if (detonated == true) return;
                if (launcher.isFlameMine)
                {
                    Launched = false;
                    return;
                }
                SoundEngine.PlaySound("GrenadeLauncherExplosion");
                detonated = true;
                counter = 0;
                mask.Width = mask.Height = 100;
                mask.X = Pos.X - 50; mask.Y = Pos.Y - 50;
                Character ownerHero = owner.Terrain.IsCollidingWithHero(mask);
                if (ownerHero != null)
                {
                    ownerHero.TakeDamage(null, 5, true);
                    return;
                }
                List<TerrainObject> enemies = owner.Terrain.IsCollidingWithEnemies(mask);
                foreach (TerrainObject enemy in enemies)
                {
                    enemy.OwnerCharacter.ForceTakeDamage(null, 3, true);
                }
            }
        }

        /// <summary>
        /// A fixed pool of eight mines, reused volley after volley; minesInUse chooses how many of
        /// them are active.
        /// </summary>
        private Mine[] mines;
        private CustomParticleSystem mineParticles;
        private CustomParticleSystem explosions;
        private CustomParticleSystem flameWall;
        public bool ForceUseAll { get; set; }
        public bool StraightDown { get; set; }

        private BipedalEnemy owner;
        
        private int minesInUse;
        private int currentMine;
        protected bool isFlameMine;

        /// <summary>
        /// Spread values -1 through 6, one per mine, drawn without replacement, so no two mines in
        /// a volley share a deviation.
        /// </summary>
        protected List<int> randList;

        public bool IsFlame
        {
            get { return isFlameMine; }
        }
        public int MinesInUse { get { return minesInUse; } }

        /// <summary>
        /// Builds the mine pool and three particle layers from effect files. AutoAdding is off on
        /// each, so particles appear only where Update adds them. The explosion and flame-wall
        /// systems get four times their imported particle cap, and Reinitialize is called after
        /// that change. Explosion gravity is zeroed, so sparks keep their launch direction.
        /// </summary>
        public MineLauncher(BipedalEnemy ownerCharacter)
        {
            owner = ownerCharacter;
            mines = new Mine[8];
            for (int c = 0; c < 8; c++)
            {
                mines[c] = new Mine(this);
            }

            string mineEffectPath = StringHelper.Home + "Effects\\doppelgangermine.xml";
            mineParticles = new CustomParticleSystem(owner.SceneManager, Vector3.Zero, owner.ObjectLayer.LayerCamera, 2, owner + "_MineLauncher");
            XElement node = RennoviaGlobal.GetRootNode(mineEffectPath);
            mineParticles.Import(node);
            mineParticles.AutoAdding = false;
            mineParticles.Depth = 2;
            mineParticles.Pos = Vector2.Zero;
            owner.SceneManager.AddLayer(mineParticles);

            string explosionsEffectPath = StringHelper.Home + "Effects\\explosionfire.xml";            
            explosions = new CustomParticleSystem(owner.SceneManager, Vector3.Zero, owner.ObjectLayer.LayerCamera, 2, owner.Name + "sword_explosion");
            node = RennoviaGlobal.GetRootNode(explosionsEffectPath);
            explosions.Import(node);
            explosions.Pos = Vector2.Zero;
            explosions.Settings.MaxParticles *= 4;
            explosions.Reinitialize();
            explosions.AutoAdding = false; explosions.Settings.Gravity = Vector3.Zero;

            string flameWallEffectPath = StringHelper.Home + "Effects\\doppelgangerlitflame.xml";
            flameWall = new CustomParticleSystem(owner.SceneManager, Vector3.Zero, owner.ObjectLayer.LayerCamera, 2, owner.Name + "flamewall");
            node = RennoviaGlobal.GetRootNode(flameWallEffectPath);
            flameWall.Import(node);
            flameWall.Settings.MaxParticles *= 4;
            flameWall.Reinitialize();
            flameWall.AutoAdding = false;
            flameWall.Pos = Vector2.Zero;

            ForceUseAll = false;
            StraightDown = false;

            owner.SceneManager.AddLayer(explosions);
            owner.SceneManager.AddLayer(flameWall);

            isFlameMine = false;

            randList = new List<int>();
        }
        /// <summary>
        /// At full health the health ratio times 4 is 4, so 8 - 4 = 4 mines are used, and lower
        /// health removes fewer. ForceUseAll keeps all eight. The spread values are refilled here,
        /// so this must come before the volley's LaunchMine calls.
        /// </summary>
        public void PrepareLaunch()
        {
            minesInUse = 8;
            if (ForceUseAll == false) minesInUse -= (int)((owner.Health / owner.MaxHealth) * 4);
            currentMine = 0;
            randList.Clear();
            for (int c = -1; c < 7; c++) randList.Add(c);
        }
        /// <summary>
        /// Fires from 32 pixels ahead of and 32 pixels above the owner's centre, in the facing
        /// direction. It uses a random unused spread value, multiplied by 2.5 when StraightDown. It
        /// returns false once the last mine in use has been fired; with 6 in use, the sixth call
        /// returns false.
        /// </summary>
        public bool LaunchMine()
        {
            Vector3 launchPosition = new Vector3(owner.CentrePos, 0);
            float launchDist = 32;
            launchPosition.X += (owner.FaceRight ? launchDist : -launchDist);
            launchPosition.Y -= 32;
            
            int randIndex = Gus.NextInt(0, randList.Count);
            int randValue = randList[randIndex];
            randList.RemoveAt(randIndex);
            float mult = (StraightDown ? 2.5f : 1f);
            mines[currentMine].Launch(launchPosition, owner.FaceRight, randValue * mult);
            
            currentMine++;
            if (currentMine >= minesInUse) return false;
            return true;
        }
        /// <summary>
        /// Works like the other overload but takes a caller-given position and direction. The
        /// 32-pixel forward offset still follows the owner's facing. Spread is the random value
        /// times 1.5. With StraightDown, each mine is instead shifted sideways by the value times
        /// 96 pixels (-96 to 576), because Launch then zeroes sideways speed.
        /// </summary>
        public bool LaunchMine(Vector3 launchPos, bool shootRight)
        {
            float launchDist = 32;
            launchPos.X += (owner.FaceRight ? launchDist : -launchDist);
            launchPos.Y -= 32;

            int randIndex = Gus.NextInt(0, randList.Count);
            int randValue = randList[randIndex];
            randList.RemoveAt(randIndex);

            launchDist = 1.5f;
            if (StraightDown)
            {
                launchDist = 96;
                launchPos.X += randValue * launchDist;
            }
            mines[currentMine].Launch(launchPos, shootRight, randValue * launchDist);
            currentMine++;
            if (currentMine >= minesInUse) return false;
            return true;
        }
        /// <summary>
        /// Adds one flame particle per call at the mine's height, randomly offset sideways by up to
        /// about 12 pixels, so the flames spread across the mask's width.
        /// </summary>
        protected void AddFlameWallParticles(Mine mine)
        {
            for (int c = 0; c < 1; c++)
            {
                flameWall.AddParticle(new Vector3(mine.Pos.X + (Gus.NextInt(-12, 13)), mine.Pos.Y, 0), Vector3.Zero);
            }
        }
        /// <summary>
        /// Clears every mine, including live ones, before turning on flame mode, so no standard
        /// mine carries over into it.
        /// </summary>
        public void SwitchModes()
        {
            foreach (Mine mine in mines)
            {
                mine.Deactivate();
            }
            isFlameMine = true;
        }
        public void DeactivateAll()
        {
            foreach (Mine mine in mines)
            {
                mine.Deactivate();
            }
        }
        /// <summary>
        /// Only slots below minesInUse are advanced, so mines in higher slots are neither updated
        /// nor drawn. Each drawable mine adds one particle per frame: a flame particle in flame
        /// mode, otherwise a mine particle.
        /// </summary>
        public void Update()
        {
            for (int c = 0; c < minesInUse; c++)
            {
                mines[c].Update(explosions, flameWall, owner.ObjectLayer.TimeDelta);
                if (mines[c].CanDraw)
                {
                    if (isFlameMine) AddFlameWallParticles(mines[c]);
                    else mineParticles.AddParticle(mines[c].Pos, Vector3.Zero);
                }
            }
            
        }
    }
}
