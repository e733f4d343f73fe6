/*
 * Runs a tank enemy as a state machine. The constructor builds the shared particle systems, a
 * shell, a driver character and a minigun, then picks a first attack. Update calls the handler for
 * the current state each frame, then updates the minigun and shell. Each Set* method enters a
 * state by resetting the shared counter, movement limits, speed and animation, and its handler
 * runs until it calls another Set* or ChooseNextAttack. The turret, rocket and plain move states
 * all patrol through Move, and the iterations field decides whether a turnaround ends the state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Rennovia;
using Microsoft.Xna.Framework.Audio;

namespace Parasitus
{
    public class TankAI : EnemyAI
    {
        #region Tank state values
        /// <summary>
        /// State ids stored in the inherited state field and switched on in Update; Death has no
        /// case there, so a dead tank only keeps updating its minigun and shell.
        /// </summary>
        public class TankStates : IAIStates
        {
            #region Constants
            public const int Wait = 0;
            public const int Move = 1;
            public const int TurretShot = 2;
            public const int RocketShot = 3;
            public const int Charge = 4;
            public const int Broken = 5;
            public const int Death = 6;
            #endregion
        }
        #endregion

        #region Constants
        /// <summary>
        /// Frame-time budgets for the cannon effects: the smoke puff follows the shell for
        /// SmokePuffTime, and muzzle flash particles are emitted for CannonBlastTime.
        /// </summary>
        private const float SmokePuffTime = 20.0f;
        private const float CannonBlastTime = 10.0f;
        #endregion

        #region Enumerations
        /// <summary>
        /// Cannon cycle used only by Turret: Empty starts the reload sound, Loading waits for it to
        /// stop, Loaded fires once, and Fired waits for the shell to go inactive before returning
        /// to Empty.
        /// </summary>
        public enum TurretState
        {
            Empty = 0,
            Loading,
            Loaded,
            Fired
        }
        #endregion

        #region Fields

        /// <summary>
        /// Base driver health before the difficulty adjustment in the constructor: 10 on Easy, 20
        /// on Normal, 30 on Hard.
        /// </summary>
        protected const int driverHealth = 20;
        protected const int phase2Health = 3;

        /// <summary>
        /// Animation indices for the tank tile; Forward is used while moving left and Backward
        /// while moving right.
        /// </summary>
        protected const int anim_Static = 0;
        protected const int anim_Forward = 2;
        protected const int anim_Backward = 4;

        // These move speeds were created using the value go with the
        // 48 hardcoded into the move command
        // The idea here is to allow the same tank to be used with the 
        // different move limit sizes of the levels
        private const float standardMoveSpeed = 0.5f;
        private const float chargeMoveSpeed = 2.0f; 

        /// <summary>
        /// X bounds for patrolling in the move and rocket states, a 352-unit span.
        /// </summary>
        private const float standardLeftLimit = 416f;
        private const float standardRightLimit = 768f;

        /// <summary>
        /// Charge may run further left than a patrol, down to 320 instead of 416.
        /// </summary>
        private const float chargeLeftLimit = 320f;
        /// <summary>
        /// In the turret state the tank only fires once it is right of this X; left of it, Turret
        /// skips firing and uses the faster speed.
        /// </summary>
        private const float turretLeftLimit = 592f;

        /// <summary>
        /// Static, so every tank shares these systems; each is built once and added to a scene
        /// manager only if that manager does not already hold it, and FreeStatics clears them so
        /// the next constructor rebuilds them.
        /// </summary>
        protected static FireballParticleSystem fireTrailSystem = null;
        protected static CustomParticleSystem  smokeTrailSystem = null;

        protected static FireTrailParticleSystem rocketTrailSystem = null;

        /// <summary>
        /// Per-instance smoke that follows a fired shell; it stays hidden between shots.
        /// </summary>
        protected ParticleGroup smokePuff;
        protected TankMinigun minigun;
        protected Tank.Shell shell;

        protected TankDriver driver;

        /// <summary>
        /// Cue instances fetched when the object is created; Turret relies on
        /// tankReloadSound.IsStopped to know when reloading is done.
        /// </summary>
        protected Cue tankReloadSound = SoundEngine.GetCue("tankReload");
        protected Cue tankFireSound = SoundEngine.GetCue("tankFire");

        TurretState turretState = TurretState.Empty;

        /// <summary>
        /// Countdowns set on firing and reduced by timeDelta each frame in the Fired state.
        /// </summary>
        float smokePuffTimer = 0;
        float cannonBlastTimer = 0;

        bool movingLeft;
        /// <summary>
        /// Shared elapsed-time counter, reset by each Set* method; Wait, Charge, Move and Broken
        /// each read it against their own threshold.
        /// </summary>
        float counter;
        float limit;
        /// <summary>
        /// Turnarounds left before Move calls ChooseNextAttack; -1 makes Move's decrement skip past
        /// zero, so only another condition can end that state.
        /// </summary>
        int iterations;

        float moveLeftLimit;
        float moveRightLimit;
        float moveSpeed;
        #endregion

        #region Properties
        public FireballParticleSystem FireTrailParticles
        {
            get { return fireTrailSystem; }
        }

        public FireTrailParticleSystem RocketTrailSystem
        {
            get { return rocketTrailSystem; }
        }

        /// <summary>
        /// Signed per-frame X displacement, recomputed by Move and Charge; negative while moving
        /// left.
        /// </summary>
        float speed;

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public TankDriver Driver
        {
            get { return driver; }
        }

        public Tile MiiniGunTile
        {
            get { return minigun.Tile; }
        }

        public Tile[] Hatch
        {
            get { return driver.Hatch; }
        }
        #endregion

        /// <summary>
        /// Difficulty only changes the driver's starting health, and the first attack is chosen
        /// before the first Update.
        /// </summary>
        public TankAI(BipedalEnemy ownerCharacter, string variablePath)
            : base(ownerCharacter, variablePath)
        {
            InitialiseParticleSystems();

            Tank thisTank = (Tank)ownerCharacter;
            shell = new Tank.Shell(ownerCharacter);

            int health = driverHealth;
            if (Parasitus.GameDifficulty == Difficulty.Easy)
                health -= 10;
            if (Parasitus.GameDifficulty == Difficulty.Hard)
                health += 10;

            driver = new TankDriver(ownerCharacter.ObjectLayer, health, (int)TankDriver.TankDriverType.Normal_Driver, thisTank);
            ownerCharacter.ObjectLayer.AddCharacter(driver);
            // The owner's tile is removed and added back right after the driver joins the object
            // layer, so it is the most recently added of the two tiles.
            ownerCharacter.ObjectLayer.TileLayer.RemoveTile(ownerCharacter.Tile);
            ownerCharacter.ObjectLayer.TileLayer.AddTile(ownerCharacter.Tile);

            minigun = new TankMinigun(thisTank);

            ChooseNextAttack();
        }

        /// <summary>
        /// Call between scenes so the shared particle systems are recreated against the next scene
        /// manager.
        /// </summary>
        public static void FreeStatics()
        {
            fireTrailSystem = null;
            smokeTrailSystem = null;
            rocketTrailSystem = null;
        }

        public override void SetVariables()
        {
        }

        /// <summary>
        /// Disposes the driver and minigun this instance created; the static particle systems are
        /// left for FreeStatics.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            driver.Dispose();

            minigun.Dispose();
        }

        public override void ResetAI()
        {
        }

        public override void Update()
        {
            // Keeps the smoke system at the tank, so Broken's smoke positions are set relative to
            // the tank and not to the world.
            smokeTrailSystem.Pos = character.Pos;
            switch (state)
            {
                case TankStates.Wait:
                    Wait();
                    break;
                case TankStates.Move:
                    Move();
                    break;
                case TankStates.Charge:
                    Charge();
                    break;
                case TankStates.RocketShot:
                    RocketShot();
                    break;
                case TankStates.TurretShot:
                    Turret();
                    break;
                case TankStates.Broken:
                    Broken();
                    break;
            }
            // Minigun and shell update every frame whatever the state, so a shell in flight keeps
            // moving after the tank changes state.
            minigun.Update(timeDelta);
            shell.Update();

            // The state check makes SetDeath run only once, on the first frame the driver's health
            // reaches zero or below.
            if (driver.Health <= 0 && state != TankStates.Death)
            {
                SetDeath();
            }
        }

        #region Wait State

        /// <summary>
        /// This state exists currently to allow the tank to perc me up before we reach the
        /// point of actually attacking.
        /// </summary>
        public void SetWait()
        {
            // Wait compares this counter against 30 before switching to the turret attack.
            counter = 0.0f;
            state = TankStates.Wait;
        }

        public void Wait()
        {
            counter += timeDelta;
            if (counter > 30.0f)
            {
                SetTurret();
            }
        }
        #endregion

        #region Initialise Particle Systems
        /// <summary>
        /// Static systems are created only when null, then attached to the current scene manager if
        /// missing; smokePuff belongs to this instance and is built once.
        /// </summary>
        void InitialiseParticleSystems()
        {
            if (fireTrailSystem == null)
            {
                fireTrailSystem = new FireballParticleSystem(character.SceneManager, Vector3.Zero, camera, 2, "Fireball_Fire", "");
                fireTrailSystem.AutoAdding = false;
            }
            if (!character.SceneManager.Layers.Contains(fireTrailSystem))
            {
                character.SceneManager.AddLayer(fireTrailSystem);
            }

            if (smokeTrailSystem == null)
            {
                string filePath = StringHelper.Home + "Effects\\\\smokeplume.xml";
                var blar = RennoviaGlobal.GetRootNode(filePath);
                smokeTrailSystem = new CustomParticleSystem(character.SceneManager, Vector3.Zero, camera, 2, "Blah_Smoke");
                smokeTrailSystem.Import(blar);
                smokeTrailSystem.AutoAdding = false;
            }
            if (!character.SceneManager.Layers.Contains(smokeTrailSystem))
            {
                character.SceneManager.AddLayer(smokeTrailSystem);
            }

            if (rocketTrailSystem == null)
            {
                rocketTrailSystem = new FireTrailParticleSystem(character.SceneManager, Vector3.Zero, camera, 2, "Rocket_Fire");
                rocketTrailSystem.AutoAdding = false;
                rocketTrailSystem.Settings.MaxEndSize = 35.0f;
                rocketTrailSystem.Settings.Duration = TimeSpan.FromSeconds(0.15);
                rocketTrailSystem.Settings.DurationRandomness = 0.15f;
                rocketTrailSystem.Settings.TextureName = "smoke.png";
            }
            if (!character.SceneManager.Layers.Contains(rocketTrailSystem))
            {
                character.SceneManager.AddLayer(rocketTrailSystem);
            }

            if (smokePuff == null)
            {
                smokePuff = new ParticleGroup(objectLayer);
                string filePath = StringHelper.Home + "Effects\\\\smokepuff.xml";
                var particleNode = RennoviaGlobal.GetRootNode(filePath);
                smokePuff.Import(particleNode);
                smokePuff.AllVisible = false;
                smokePuff.AllAutoAdding = true;
                // Parks the puff far off-screen until the first shot moves it onto the shell.
                smokePuff.AllPos = new Vector2(float.MaxValue, float.MaxValue);
                smokePuff.LowestDepth = 2;
                smokePuff.AddToScene();
            }
        }
        #endregion
        #region Charge State
        /// <summary>
        /// Charges toward the hero: a negative dirFromHero.X means the hero is to the left, so the
        /// tank heads left.
        /// </summary>
        protected void SetCharge()
        {
            state = TankStates.Charge;
            counter = 0.0f;

            movingLeft = dirFromHero.X < 0;
            if (movingLeft)
            {
                
                tile.SetAnimation(anim_Forward);
            }
            else
            {
                
                tile.SetAnimation(anim_Backward);
            }

            moveLeftLimit = chargeLeftLimit;
            moveRightLimit = standardRightLimit;
        }

        /// <summary>
        /// Winds up for 50 time units with only the tread animation advancing, then drives at 2.5
        /// per time unit until it passes a limit and drops into Move.
        /// </summary>
        protected void Charge()
        {
            counter += timeDelta;
            // During the wind-up the animation runs at timeDelta times 10; while driving, the
            // extra advance below doubles it to timeDelta times 20.
            tile.CurrentAnimation.AnimCounter += timeDelta * CannonBlastTime;
            if (counter > 50.0f)
            {
                // For example, with timeDelta 1 the tank moves 2.5 units per frame, so from X 700
                // moving left it passes 320 after 153 frames.
                speed = timeDelta * 2.5f;
                if (movingLeft)
                {
                    speed *= -1;
                    if (PosX < moveLeftLimit)
                        SetMove();
                    else
                    {
                        tile.CurrentAnimation.AnimCounter += timeDelta * CannonBlastTime;
                        PosX += speed;
                    }
                }
                else
                {
                    if (PosX > moveRightLimit)
                        SetMove();
                    else
                    {
                        tile.CurrentAnimation.AnimCounter += timeDelta * CannonBlastTime;
                        PosX += speed;
                    }
                }
            }
        }
        #endregion
        #region Turret State

        /// <summary>
        /// Firing is done from a patrol between 592 and 768; InitMove replaces limit with a new
        /// random value and resets counter.
        /// </summary>
        protected void SetTurret()
        {
            state = TankStates.TurretShot;
            counter = 0.0f;
            limit = 50;

            moveRightLimit = standardRightLimit;
            moveLeftLimit = turretLeftLimit;

            // With -1 Move never ends this state; only the shell going inactive after a shot calls
            // ChooseNextAttack.
            iterations = -1;

            InitMove();
        }

        /// <summary>
        /// Move runs first, so the tank keeps patrolling while the cannon cycle advances.
        /// </summary>
        protected void Turret()
        {
            Move();
            // When the tank starts left of 592, InitMove sends it right and it moves at 2.0 until
            // it crosses the line, then drops to 0.5 and starts firing.
            if (PosX < turretLeftLimit)
            {
                moveSpeed = chargeMoveSpeed;
                return;
            }
            else
            {
                moveSpeed = standardMoveSpeed;
            }

            Vector3 shellLaunchPos = Vector3.Zero;
            // The muzzle point is the tank position minus the body mask deviation, shifted 3 right
            // and 15 down.
            shellLaunchPos.Y = Pos.Y - character.BodyMask.Deviation.Y + 15;
            shellLaunchPos.X = Pos.X - character.BodyMask.Deviation.X + 3;

            // Horizontal muzzle flash direction: +0.5 when facing right, -0.5 when facing left.
            float smokeDir = FaceRight ? 1 : -1;
            smokeDir *= 0.5f;

            switch (turretState)
            {
                case TurretState.Empty:
                    SoundEngine.PlayCue(ref tankReloadSound);
                    turretState = TurretState.Loading;
                    break;
                case TurretState.Loading:
                    // Reloading lasts exactly as long as the reload sound.
                    if (tankReloadSound.IsStopped)
                        turretState = TurretState.Loaded;
                    break;
                case TurretState.Loaded:
                    // The shell is always launched toward negative X, whichever way the tank
                    // faces.
                    shell.Launch(new Vector2(shellLaunchPos.X, shellLaunchPos.Y), -Vector2.UnitX);
                    smokePuffTimer = SmokePuffTime;
                    cannonBlastTimer = CannonBlastTime;

                    smokePuff.AllVisible = true;
                    smokePuff.AllAutoAdding = true;
                    // Pushes the smoke along negative X, the same way the shell travels.
                    smokePuff.SetGravity(new Vector3(-Vector2.UnitX * 48, 0));

                    SoundEngine.PlayCue(ref tankFireSound);
                    turretState = TurretState.Fired;
                    
                    break;
                case TurretState.Fired:
                    if (!shell.IsActive)
                    {
                        turretState = TurretState.Empty;
                        ChooseNextAttack();
                    }
                    else
                    {
                        // Emits three flash particles per frame in a fan; facing right the
                        // velocities are (50, 35), (50, 0) and (50, -35), since each offset is
                        // rebuilt and then scaled by 100.
                        if (cannonBlastTimer > 0)
                        {
                            ///Muzzle flash
                            Vector3 fireOffset = Vector3.Zero;
                            fireOffset.X = smokeDir;
                            fireOffset.Y = 0.35f;
                            fireOffset *= 100f;
                            fireTrailSystem.AddParticle(shellLaunchPos, fireOffset);
                            fireOffset.X = smokeDir;
                            fireOffset.Y = 0f;
                            fireOffset *= 100f;
                            fireTrailSystem.AddParticle(shellLaunchPos, fireOffset);
                            fireOffset.X = smokeDir;
                            fireOffset.Y = -0.35f;
                            fireOffset *= 100f;
                            fireTrailSystem.AddParticle(shellLaunchPos, fireOffset);
                        }
                        cannonBlastTimer -= timeDelta;

                        //Smoke trail
                        if (smokePuffTimer > 0)
                        {
                            smokePuff.AllPos = shell.Pos;
                            // Below 5 remaining, the puff stops emitting new particles but keeps
                            // following the shell until the timer runs out, and is then hidden.
                            if (smokePuffTimer < 5)
                            {
                                smokePuff.AllAutoAdding = false;
                            }
                        }
                        else
                        {
                            smokePuff.AllVisible = false;
                        }
                        smokePuffTimer -= timeDelta;
                    }
                    break;
            }
        }

        #endregion

        #region Move State
        /// <summary>
        /// limit = start + add times a random multiplier; for example SetLimit(256, 90, 5) with a
        /// multiplier of 2 gives 436 and restarts the counter.
        /// </summary>
        protected void SetLimit(int start, int add, int mul)
        {
            limit = start + add * Gus.NextInt(0, mul);
            counter = 0;
        }

        /// <summary>
        /// Plain patrol: iterations of 1 means the first turnaround calls ChooseNextAttack.
        /// </summary>
        protected void SetMove()
        {
            character.FinishAttack();
            state = TankStates.Move;
            iterations = 1;
            counter = 0;

            moveRightLimit = standardRightLimit;
            moveLeftLimit = standardLeftLimit;
            moveSpeed = standardMoveSpeed;

            InitMove();
        }

        /// <summary>
        /// Picks the patrol direction: left only if the tank is right of the right limit and not
        /// left of the left limit, otherwise right, so a tank starting at X 500 between 416 and 768
        /// moves right.
        /// </summary>
        protected void InitMove()
        {
            SetLimit(256, 90, 5);

            movingLeft = PosX > moveRightLimit;
            if (PosX < moveLeftLimit)
                movingLeft = false;

            if (movingLeft)
            {
                tile.SetAnimation(anim_Forward);
            }
            else
            {
                tile.SetAnimation(anim_Backward);
            }
        }

        /// <summary>
        /// Moves by timeDelta times moveSpeed and turns around when it passes the limit in its
        /// travel direction or when counter exceeds limit.
        /// </summary>
        public void Move()
        {
            speed = timeDelta * moveSpeed;
            if (movingLeft)
                speed *= -1;

            counter += timeDelta;
            PosX += speed;
            //Turn ai around when they reach their limits
            if ((movingLeft && PosX < moveLeftLimit) || (!movingLeft && PosX > moveRightLimit) || counter > limit)
            {
                // The time limit often turns the tank before a bound does: with limit 436 and
                // speed 0.5, one leg covers at most 218 units, less than the 352-unit patrol span.
                SetLimit(256, 90, 5);
                iterations--;
                movingLeft = !movingLeft;
                if (movingLeft)
                {
                    tile.SetAnimation(anim_Forward);
                }
                else
                {
                    tile.SetAnimation(anim_Backward);
                }

                // Only a state that began with a positive iterations count reaches zero here; it
                // is set back to -1 before choosing the next attack.
                if (iterations == 0)
                {
                    iterations = -1;
                    ChooseNextAttack();
                }
            }
        }
        #endregion

        #region Attack Methods

        /// <summary>
        /// Entry point for every attack choice, called from the constructor and when a move,
        /// turret, rocket or broken phase ends.
        /// </summary>
        public void ChooseNextAttack()
        {
            // Set to true here, so the choice is only between a rocket shot and a charge.
            bool fireballParasite = true;

            if (fireballParasite)
            {
                // Random values up to 3 choose the rocket shot and higher values choose the
                // charge.
                int rand = Gus.NextInt(0, 5);
                if (rand <= 3)//in favour of rockets
                {
                    SetRocketShot();
                }
                else
                {
                    SetCharge();
                }
            }
            else
            {
                int rand = Gus.NextInt(0, 6);
                if (rand <= 3)
                {
                    if (dirFromHero.X < 0)
                        SetTurret();
                    else
                        SetCharge();
                }
                else if (rand <= 5)
                {
                    SetCharge();
                }
                else
                {
                    SetRocketShot();
                }
            }
        }

        /// <summary>
        /// The driver attacks while the tank patrols the standard span; the InitMove call then
        /// replaces the static animation with a moving one.
        /// </summary>
        public void SetRocketShot()
        {
            state = TankStates.RocketShot;
            tile.SetAnimation(anim_Static);
            driver.StartAttack();
            counter = 0.0f;

            moveRightLimit = standardRightLimit;
            moveLeftLimit = standardLeftLimit;

            // With -1 the patrol never ends on its own; RocketShot ends the state when the driver
            // hides.
            iterations = -1;
            moveSpeed = standardMoveSpeed;

            InitMove();
        }

        public void RocketShot()
        {
            Move();

            // ChooseNextAttack runs again on every frame the driver is found hiding, restarting
            // whichever state it picks.
            if (driver.IsHiding)
                ChooseNextAttack();
        }

        /// <summary>
        /// Stops the minigun and sets the driver attacking; Broken brings the minigun back once the
        /// driver hides.
        /// </summary>
        public void SetBroken()
        {
            state = TankStates.Broken;
            minigun.SetBroken();
            tile.SetAnimation(anim_Static);
            driver.StartAttack();
            counter = 0.0f;
        }

        /// <summary>
        /// The smoke emission below still runs on the frame the driver hides, after the next attack
        /// has been chosen.
        /// </summary>
        public void Broken()
        {
            //Relies on the driver being hidden
            if (driver.IsHiding)
            {
                minigun.SetActive();
                ChooseNextAttack();
            }

            //Smoke plume effect
            if (counter > 0.5f)
            {
                // Velocity of (0, -43, 0), since Vector3.Up is (0, 1, 0).
                Vector3 velocity = -Vector3.Up * 43f;
                Vector2 deviation = Vector2.Zero - character.BodyMask.Deviation;

                Vector3 pos = Vector3.Zero;

                pos.Y = -13.5f;
                // The first particle's X depends on facing: -268 when facing right, -71 when
                // facing left.
                pos.X = -(FaceRight ? 268f : 71f);

                smokeTrailSystem.AddParticle(pos, velocity);

                Vector3 smokePos = Vector3.Zero;
                // The second and third particles sit at the negated body mask deviation plus (224,
                // 27), the third shifted 10 further in X.
                smokePos.X = deviation.X + 224f;
                smokePos.Y = deviation.Y + 27f;

                smokeTrailSystem.AddParticle(smokePos, velocity);

                smokePos.X += CannonBlastTime;
                smokeTrailSystem.AddParticle(smokePos, velocity);
                // The counter is tested before it is incremented, so emission happens about every
                // 0.5 time units.
                counter = 0;
            }
            counter += timeDelta;

        }

        /// <summary>
        /// Entered once from Update when the driver's health runs out; the minigun is stopped and
        /// no further state change follows.
        /// </summary>
        public void SetDeath()
        {
            state = TankStates.Death;
            minigun.SetBroken();
        }

        public void Death()
        {

        }
        #endregion
    }
}
