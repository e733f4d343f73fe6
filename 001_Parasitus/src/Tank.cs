/*
 * Implements a tank enemy and the shell it fires. Tank clones a shared template tile loaded once
 * from tank.xml and keeps a separate turret collision mask in step with its position every frame.
 * It hands behaviour to TankAI, and on death it fades that AI's driver, hatch and minigun tiles
 * while four Hexplosions and a repeating explosion sound run. Taking damage only breaks the tank
 * when the giver is another Tank. Shell moves a particle group in a straight line: it deactivates
 * off screen, reverses once when it meets an attacking hero and damages other characters it
 * touches.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Rennovia;
using Microsoft.Xna.Framework;

namespace Parasitus
{
    public class Tank : BipedalEnemy
    {
        protected override float iceResistance { get { return 0.0f; } }


        /// <summary>
        /// Casts ai to TankAI; the constructor always assigns one.
        /// </summary>
        public TankDriver Driver { get { return ((TankAI)ai).Driver; } }
        public bool IsTrainTank
        {
            get;
            set;
        }


        protected Hexplosion[] hexplosions;
        
        protected Mask turretMask;

        /// <summary>
        /// Health is fixed at 20 whatever maximumHealth is passed. The fire system is created and
        /// added to the scene before the four Hexplosions that share it, which receive 0, 50, 100
        /// and 150 as their last argument.
        /// </summary>
        public Tank(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            LoadTile();
            ai = new TankAI(this, "");
            this.health = this.maxHealth = 20;
            IsTrainTank = false;
            hexplosions = new Hexplosion[4];
            const float deg = 50.0f;
            fire = new FireParticleSystem(SceneManager, Vector3.Zero, camera, 2, "Train_FlameDeath");
            fire.AutoAdding = false;
            // Halves the fire effect's configured duration, counted in ticks.
            fire.Settings.Duration = new System.TimeSpan(fire.Settings.Duration.Ticks / 2);
            SceneManager.AddLayer(fire);
            for (int i = 0; i < 4; i++)
            {
                hexplosions[i] = new Hexplosion(fire, this, new Vector2(64, 32), deg * i);
            }
        }
        
        protected FireParticleSystem fire;

        /// <summary>
        /// Template tile shared by all tanks; it is loaded on first use and cleared by FreeStatics.
        /// </summary>
        protected static Tile baseTile;

        protected void LoadTile()
        {
            if (baseTile == null)
            {
                string path = StringHelper.Home + "Characters\\\\Enemies\\\\tank.xml";
                node = RennoviaGlobal.GetRootNode(path);
                baseTile = new Tile(charLayer);
                baseTile.Import(node);

                // Animations are stored in pairs, and each odd-indexed one becomes the mirror of
                // the even one before it. The count must therefore be even, or the last i + 1
                // index throws.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                {
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i + 1], baseTile.Animations[i]);
                }
            }

            // Each tank draws its own tile, cloned from the template.
            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);

            this.standardMaskInfo = new RectMaskInfo(new Vector2(80.0f, 29.0f), new Vector2(176.0f, 48.0f));
            this.crawlMaskInfo = new RectMaskInfo(new Vector2(40.0f, 64.0f), new Vector2(12.0f, 24.0f));
            this.bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);
            
            RectMaskInfo turretMaskInfo = new RectMaskInfo(new Vector2(124, 0), new Vector2(92, 27));
            turretMask = new RectangularMask(this, turretMaskInfo.dev, turretMaskInfo.dimensions, 100);
            // The turret is registered as a separate terrain object in the Box collision category.
            turretMask.TerrainObject.CollisionCategory = (int)CollisionCategory.Box;
            

            SetMaskCat();
            charLayer.AddTile(tile);
        }

        /// <summary>
        /// Clears the shared template and TankAI's statics, so the next Tank reloads tank.xml.
        /// </summary>
        public static void FreeStatics()
        {
            baseTile = null;
            TankAI.FreeStatics();
        }

        public override void Update()
        {
            base.Update();
            // Places the turret at its offset from the tank's origin rather than from the body
            // mask. With the deviations given in LoadTile, (80, 29) for the body and (124, 0) for
            // the turret, it lands at Pos + (44, -29).
            turretMask.Pos = this.Pos - this.BodyMask.Deviation + (this.turretMask.Deviation);
            
        }

        public override void Dispose()
        {
            // The turret's terrain object is removed first; the base disposal runs next, then the
            // AI's.
            terrain.RemoveCollisionObject(turretMask.TerrainObject);
            turretMask = null;
            SceneManager.RemoveAndDisposeLayer(fire);
            base.Dispose();
            ai.Dispose();
        }

        /// <summary>
        /// Runs each frame while the tank is dying. After the base fade it fades the driver, both
        /// hatches and the minigun with no randomness and advances each Hexplosion. An explosion
        /// sound plays whenever deathCounter passes 20, which with timeDelta 1 is every 21 frames.
        /// </summary>
        public override void Die(Vector2 dev, Vector2 rand)
        {
            TankAI tankAI = (TankAI)ai;
            base.Die(dev, rand);
            
            this.DeathFade(tankAI.Driver.Tile, Vector2.Zero);
            for (int i = 0; i < 2; i++)
            {
                DeathFade(tankAI.Hatch[i], Vector2.Zero);
            }
            DeathFade(tankAI.MiiniGunTile, Vector2.Zero);

            foreach (Hexplosion hex in hexplosions)
            {
                hex.Update(timeDelta);
            }
            deathCounter += timeDelta;
            if (deathCounter > 20)
            {
                deathCounter = 0;
                SoundEngine.PlaySound("GrenadeLauncherExplosion");
            }
        }
        float deathCounter = 0;

        /// <summary>
        /// Also marks the AI's driver inactive.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            ((TankAI)ai).Driver.IsActive = false;
        }

        /// <summary>
        /// Returns false when the tank is inactive or the giver is not a Tank. A hit from a Tank
        /// breaks it through TankAI.SetBroken and returns true, which is what lets a deflected
        /// shell deactivate in Shell.CheckCollision.
        /// </summary>
        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            if (!isActive) return false;
            
            if (giver is Tank)
            {
                ((TankAI)ai).SetBroken();
                return true;
            }
            
            return false;
        }

        // Inner Classes	======================
        public class Shell
        {
            protected Vector2 pos;
            protected Vector2 dir;
            protected ParticleGroup particle;
            protected BipedalCharacter character;
            protected bool isActive;
            protected bool isDeflected;
            protected bool isDeactivating;
            protected float strength;
            protected float speed;
            protected float launchTime;
            protected float invisibleTime;

            public Vector2 Pos { get { return pos; } }
            public Vector2 Dir { get { return new Vector2(dir.X, dir.Y); } }
            public bool IsActive { get { return isActive; } }
            public ParticleGroup Particles { get { return particle; } }

            /// <summary>
            /// Both are read through the owning character on each use.
            /// </summary>
            protected ObjectLayer objectLayer { get { return character.ObjectLayer; } }
            protected bool belongsToHero { get { return character.IsHero; } }

            protected int bulletLife = 160;
            
            /// <summary>
            /// Starts inactive with speed 4 and strength 4, and loads its particles at once.
            /// </summary>
            public Shell(BipedalCharacter biCharacter)
            {

                launchTime = 0.0f;
                speed = 4.0f;
                this.isActive = false;
                this.isDeflected = false;
                character = biCharacter;
                strength = 4.0f;
                InitParticles();
            }

            /// <summary>
            /// Loads the bullet effect and adds it to the scene hidden and parked at
            /// float.MaxValue, out of view until Launch.
            /// </summary>
            protected virtual void InitParticles()
            {
                particle = new ParticleGroup(objectLayer);
                string path = StringHelper.Home + "Effects\\\\enemybullet.xml";
                XElement node = RennoviaGlobal.GetRootNode(path);
                particle.Import(node);
                particle.AllVisible = false;
                particle.AllAutoAdding = true;
                particle.AllPos = new Vector2(float.MaxValue, float.MaxValue);
                particle.LowestDepth = 2;
                particle.AddToScene();
            }

            /// <summary>
            /// Ignored while the shell is already flying. Particle gravity is set to direction *
            /// 48, and launchTime restarts at 0.
            /// </summary>
            public void Launch(Vector2 startPos, Vector2 direction)
            {
                if (isActive) return;
                this.isActive = true;
                this.isDeflected = false;
                particle.AllVisible = true;
                particle.AllAutoAdding = true;
                particle.SetGravity(new Vector3(direction * 48.0f, 0));
                pos = startPos;
                dir = direction;
                launchTime = 0.0f;
            }

            /// <summary>
            /// Stops emission; when the owner is a dead enemy, the particles are also removed from
            /// the scene.
            /// </summary>
            public void Deactivate()
            {
                this.isActive = false;
                particle.AllAutoAdding = false;
                if (!belongsToHero && character.IsDead)
                {
                    Dispose();
                }
            }

            /// <summary>
            /// Takes effect once per launch, since Launch clears isDeflected. The direction
            /// reverses and the X gravity of the first particle system is mirrored.
            /// </summary>
            public void Deflect()
            {
                if (!isDeflected)
                {
                    isDeflected = true;
                    dir = -dir;
                    particle.Particles[0].Settings.Gravity = new Vector3(-particle.Particles[0].Settings.Gravity.X, particle.Particles[0].Settings.Gravity.Y, 0);
                }
            }

            /// <summary>
            /// An inactive shell only switches off emission. An active one moves by dir * speed *
            /// TimeDelta, places its particles there and checks for hits. launchTime grows by speed
            /// * |dir.X| per frame, without TimeDelta scaling.
            /// </summary>
            public virtual void Update()
            {
                if (!isActive)
                {
                    if (particle.AllVisible)
                        particle.AllAutoAdding = false;
                    return;
                }

                Vector2 move = dir * speed * objectLayer.TimeDelta;
                launchTime += speed * System.Math.Abs(dir.X);


                pos += move;

                particle.AllPos = pos;

                CheckCollision();
            }

            public void Dispose()
            {
                particle.RemoveFromScene();
            }

            /// <summary>
            /// Tests a 4x4 box at the shell position, and deactivates the shell if it is more than
            /// 384 units horizontally or 240 vertically from the camera. Only solid, active,
            /// character-attached objects count, and hero shells skip hero bodies. The first
            /// overlap ends the loop: an attacking hero deflects the shell, a Tank is damaged only
            /// by a deflected shell, and any other character by any shell. The shell deactivates
            /// only when TakeDamage returns true.
            /// </summary>
            public void CheckCollision()
            {
                List<Vector2> gunVerts = MathFunctions.VertsFromRect(new Rectangle((int)pos.X, (int)pos.Y,
                    4, 4));

                Camera camera = character.ObjectLayer.LayerCamera;
                if (System.Math.Abs(camera.PosX - pos.X) > 384.0f ||
                    System.Math.Abs(camera.PosY - pos.Y) > 240.0f)
                {
                    this.Deactivate();
                    return;
                }
                bool collide;
                foreach (TerrainObject obj in character.ObjectLayer.Terrain.CollisionObjects)
                {
                    if (!obj.IsSolid || !obj.IsActive || !obj.AttachedToCharacter) continue;
                    if (belongsToHero && obj.AttachedToCharacter && obj.OwnerCharacter is BasicHero) continue;
                    collide = MathFunctions.IsColliding2(gunVerts, obj.Vertices);


                    if (collide)
                    {
                        if (!obj.AttachedToCharacter || obj.OwnerCharacter == null)
                            break;
                        bool collObjIsTank = obj.OwnerCharacter is Tank;

                        if (obj.OwnerCharacter is BasicHero && ((BasicHero)obj.OwnerCharacter).IsAttacking)
                        {
                            
                            Deflect();
                            break;
                        }
                        else if ((collObjIsTank && isDeflected) || (!collObjIsTank))
                        {
                            
                            if (obj.OwnerCharacter.TakeDamage(character, strength, true))
                            {
                                Deactivate();
                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }
    }
}
