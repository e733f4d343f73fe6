/*
 * Runs the driver of a tank boss through a timed loop: the two hatch tiles slide open, the driver
 * rises, fires one homing rocket, stays damageable for a while, sinks back, the hatch closes, and
 * after a pause the cycle repeats. Each frame `Update` pins the hatch tiles and the driver to the
 * tank's position plus their current offsets, then runs the handler for the current state, then
 * moves the rocket. Each `SetX` method only switches state and resets `Counter`, and the matching
 * handler does the per-frame work. A public `SetDeath` call switches to a scripted death sequence
 * of two MIRV rockets, camera shake, sparks and fire, and it ends by queuing a white-fade map
 * change. The particle systems are static, so every instance shares them; they are created lazily
 * and cleared only by `FreeStatics`.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

using Rennovia;

namespace Parasitus
{
	public class TankDriverAI : EnemyAI 
	{
		const float hatchTime = 45.0f;
		const float emergeTime = 35.0f;
        const float fireMissileTime = 50.0f;
        const float vulnerableTime = 400.0f;

        const int numDeathRockets = 2;

        protected const float explosionShake = 0.35f;
        protected const int explosionShakeDuration = 100;
        protected const float derailShake = 0.05f; 

        /// <summary>
        /// Shared by every driver instance and created only on first use. The rockets take them by
        /// reference, so all rockets draw their trails into the same systems.
        /// </summary>
        protected static FireballParticleSystem fireTrailSystem = null;
        protected static ProjectileTrailParticleSystem smokeTrailSystem = null;
        protected static FireTrailParticleSystem rocketTrailSystem = null;
        protected static CustomParticleSystem trainSparkSystem = null;
        protected static FireParticleSystem deathFireSystem = null;

        /// <summary>
        /// Number of whole `Counter` steps between death-fire particles. The death sequence lowers
        /// it to 3 and then 1, and `SetDeath` does not reset it.
        /// </summary>
        protected int deathFireInterval = 10;
		
		public class DriverStates : IAIStates
		{
			public const int Hiding = 0;
			public const int OpenHatch = 1;
			public const int Emerge = 2;
			public const int Fire = 3;
			public const int Submerge = 4;
			public const int CloseHatch = 5;
            public const int Death = 6;
            public const int FadeOut = 7;
		}
		
        Tank tank;
        TankAI tankAI;
		Vector2 driverOffset;
		
		/// <summary>
		/// Hatch tiles are built against the character's tile layer but are added to, and removed
		/// from, the tank's tile layer.
		/// </summary>
		Tile[] hatch;
		Vector2[] hatchOpenPos;
		Vector2[] hatchClosedPos;
		/// <summary>
		/// Current offset of each hatch half from the tank origin. It is interpolated while the
		/// hatch opens or closes and reapplied every frame in `Update`.
		/// </summary>
		Vector2[] hatchOffset;
		Vector2 submergedPos;
		Vector2 emergedPos;
		
		/// <summary>
		/// Time accumulated from `timeDelta` within the current state. Every state setter resets it
		/// to zero.
		/// </summary>
		float Counter;
		/// <summary>
		/// Missile cooldown. `FireMissile` sets it to 600, and it counts down only while the driver
		/// is in the Fire state.
		/// </summary>
		float MissileCounter;

        protected bool firedMissile;

        Rocket activeRocket;
        MirvRocket[] deathRockets;

        /// <summary>
        /// Per-rocket flags so each death rocket is launched once and triggers its explosion shake
        /// once.
        /// </summary>
        bool[] deathRocketsFired;
        bool[] deathRocketsShake;

        protected float screenShakeSpeed;
        protected int screenShakeDuration;
        protected float screenShakeCounter;
        protected Vector3 cameraLockPos;

        public bool IsDying
        {
            get 
            { 
                return state == DriverStates.Death; 
            }
        }

        public bool IsHiding
        {
            get
            {
                return state == DriverStates.Hiding;
            }
        }

        /// <summary>
        /// Set once the fade event is queued, so the 800 threshold in `Death` adds only one event.
        /// </summary>
        public bool SceneFading;

		public Tile[] Hatch
		{
			get
			{
				return hatch;
			}
		}
		
		/// <summary>
		/// `LoadTile` must run before the offset loop, because that loop writes to the hatch tiles.
		/// The driver starts below the hatch with its offset at `submergedPos`. The last call
		/// places the driver in OpenHatch, so the first cycle skips the 500-unit hiding wait.
		/// </summary>
		public TankDriverAI( BipedalEnemy ownerCharacter, Tank owningTank )
			: base( ownerCharacter, "" )
		{
			tank = owningTank;
			tankAI = (TankAI)tank.AI;
			
			LoadTile();
			
			hatchClosedPos = new Vector2[2];
            hatchClosedPos[0].X = 150;
            hatchClosedPos[0].Y = -7;
            hatchClosedPos[1].X = 167;
            hatchClosedPos[1].Y = -7;
            
            hatchOpenPos = new Vector2[2];
			hatchOpenPos[0].X = 134;
            hatchOpenPos[0].Y = -7;
			hatchOpenPos[1].X = 184;
            hatchOpenPos[1].Y = -7;
			
			hatchOffset = new Vector2[2];
			for ( int i = 0; i < 2; i++ )
			{
				hatchOffset[i] = hatchClosedPos[i];
				// Anchor used throughout: tank position minus its body-mask deviation, plus an
				// offset in tank-local pixels.
				hatch[i].Pos = tank.Pos - tank.BodyMask.Deviation + hatchOffset[i];
			}
			
			submergedPos = Vector2.Zero;
			submergedPos.X = 157;
			submergedPos.Y = 10;
			
			emergedPos = Vector2.Zero;
			emergedPos.X = 157;
			emergedPos.Y = -23;
			
			driverOffset = submergedPos;
			character.Pos = tank.Pos - tank.BodyMask.Deviation + driverOffset;

            InitialiseParticleSystems();

            activeRocket = new HomingRocket(tank, ref fireTrailSystem, ref smokeTrailSystem, ref rocketTrailSystem, ownerCharacter);
			
			SetOpenHatch();
		}

        public static void FreeStatics()
        {
            fireTrailSystem = null;
            smokeTrailSystem = null;
            rocketTrailSystem = null;
            trainSparkSystem = null;
            deathFireSystem = null;
        }

        public override void Dispose()
        {
            // Removes the three trail layers from the scene but keeps the static references.
            // `InitialiseParticleSystems` re-adds them later when a scene lacks them.
            sceneManager.RemoveAndDisposeLayer(fireTrailSystem);
            sceneManager.RemoveAndDisposeLayer(smokeTrailSystem);
            sceneManager.RemoveAndDisposeLayer(rocketTrailSystem);

            // `deathRockets` exists only after `SetDeath` has run, hence the null check.
            if (deathRockets != null)
            {
                for (int i = 0; i < deathRockets.Length; i++)
                {
                    deathRockets[i].Dispose();
                }
            }

            if (hatch != null)
            {
                for (int i = 0; i < hatch.Length; i++)
                {
                    tank.ObjectLayer.TileLayer.RemoveTile(hatch[i]);
                }
            }

            activeRocket.Dispose();

            base.Dispose();
        }

		private void LoadTile()
		{
            // The hatch halves come from the first and last child elements of the root node. With
            // a single child, both halves import the same element.
            string filePath = StringHelper.Home + @"Characters\\Enemies\\tank_door.xml";
            System.Xml.Linq.XElement root = RennoviaGlobal.GetRootNode(filePath);

			hatch = new Tile[2];
			
            hatch[0] = new Tile(character.ObjectLayer.TileLayer);
            hatch[0].Import((System.Xml.Linq.XElement)root.Nodes().First());

			hatch[1] = new Tile(character.ObjectLayer.TileLayer);
            hatch[1].Import((System.Xml.Linq.XElement)root.Nodes().Last());
            
			// Animations are taken in pairs, and each odd index becomes the mirror of the even
			// index before it. Both tiles are walked using the first tile's animation count.
			for ( int i = 0; i < hatch[0].Animations.Count; i += 2 )
			{
				FrameAnimation.SetMirrorAnimation(hatch[0].Animations[i + 1], hatch[0].Animations[i]);
				FrameAnimation.SetMirrorAnimation(hatch[1].Animations[i + 1], hatch[1].Animations[i]);
			}
			
            tank.ObjectLayer.TileLayer.AddTile(hatch[0]);
            tank.ObjectLayer.TileLayer.AddTile(hatch[1]);
		}
        
        private void InitialiseParticleSystems()
        {
            // Each trail system is built once but is added to the current scene manager whenever
            // that scene's layer list lacks it, so a new scene gets it back after `Dispose`
            // removed it.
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
                smokeTrailSystem = new ProjectileTrailParticleSystem(character.SceneManager, Vector3.Zero, camera, 3, "Rocket_Smoke");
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
            }

            if (!character.SceneManager.Layers.Contains(rocketTrailSystem))
            {
                character.SceneManager.AddLayer(rocketTrailSystem);
            }

            // Unlike the trail systems, the spark and death-fire layers are added only when they
            // are first created.
            if (trainSparkSystem == null)
            {
                trainSparkSystem = new CustomParticleSystem(character.SceneManager, Vector3.Zero, camera, 2, "Train_Sparks");
                trainSparkSystem.Import(RennoviaGlobal.GetRootNode(StringHelper.Home + @"Effects\\trainsparks.xml"));
                trainSparkSystem.Reinitialize();
                trainSparkSystem.Depth = 2;
                trainSparkSystem.AutoAdding = false;
                sceneManager.AddLayer(trainSparkSystem);
            }

            if (deathFireSystem == null)
            {
                deathFireSystem = new FireParticleSystem(character.SceneManager, Vector3.Zero, camera, 2, "Train_FlameDeath");
                deathFireSystem.AutoAdding = false;
                // Halves the particle lifetime by halving its tick count.
                deathFireSystem.Settings.Duration = new TimeSpan(deathFireSystem.Settings.Duration.Ticks / 2);
                sceneManager.AddLayer(deathFireSystem);
            }
        }
		
        public override bool CheckCanTakeDamage()
        {
            // The driver can be hit only during the Fire window, between emerging and submerging.
            return state == DriverStates.Fire;
        }
		
		public override void SetVariables()
		{
		}
		
		public override void ResetAI() { }
		
		public override void Update()
        {
			// Re-anchoring happens before the state switch, so the hatch and driver follow a
			// moving tank even in states that do not move them. The FadeOut state has no case, so
			// it does nothing beyond this re-anchoring and the rocket update.
			for ( int i = 0; i < 2; i++ )
			{
				hatch[i].Pos = tank.Pos - tank.BodyMask.Deviation + hatchOffset[i];
			}
			
			character.Pos = tank.Pos - tank.BodyMask.Deviation + driverOffset;
			
			switch (state)
			{
				case DriverStates.Hiding:
					Hiding();
					break;
				case DriverStates.OpenHatch:
					OpenHatch();
					break;
				case DriverStates.Emerge:
					Emerge();
					break;
				case DriverStates.Fire:
					Fire();
					break;
				case DriverStates.Submerge:
					Submerge();
					break;
				case DriverStates.CloseHatch:
					CloseHatch();
					break;
                case DriverStates.Death:
                    Death();
                    break;
			}

            // Runs in every state, so a rocket already in flight keeps moving while the driver
            // hides or dies.
            UpdateRocket();
		}
		
		private void SetHiding()
		{
			state = DriverStates.Hiding;
			Counter = 0;
		}

        private void Hiding()
		{
			// Snaps both hatch halves to their closed offsets every frame and keeps the driver
			// hidden below the hatch.
			for ( int i = 0; i < 2; i++ )
			{
				hatch[i].Pos = tank.Pos - tank.BodyMask.Deviation + hatchClosedPos[i];
			}
			
			character.Visible = false;
			character.Tile.Visible = false; 
			character.Pos = tank.Pos - tank.BodyMask.Deviation + submergedPos;
			
			Counter += timeDelta;
			// After 500 time units of hiding, a new cycle begins.
			if ( Counter > 500.0f )
			{
				SetOpenHatch();
			}
		}
		
        public void SetOpenHatch()
        {
            state = DriverStates.OpenHatch;
            Counter = 0;
        }

		private void OpenHatch()
		{
			// `p` runs from 0 to 1 over `hatchTime` (45). Because `Counter` is advanced after use,
			// the first frame draws fully closed. The frame that passes 1 is clamped so it draws
			// fully open, then switches to Emerge. At p = 0.5, hatch 0's X is halfway from 150 to
			// 134, which is 142, and hatch 1's X is halfway from 167 to 184, which is 175.5. Y
			// stays at -7.
			float p = Counter / hatchTime;
			
			if ( p > 1.0f )
			{
				p = 1.0f;
				SetEmerge();
			}
			
			for ( int i = 0; i < 2; i++ )
			{
				hatchOffset[i].X = MathHelper.Lerp(hatchClosedPos[i].X, hatchOpenPos[i].X, p);
				hatchOffset[i].Y = MathHelper.Lerp(hatchClosedPos[i].Y, hatchOpenPos[i].Y, p);
				hatch[i].Pos = tank.Pos - tank.BodyMask.Deviation + hatchOffset[i];
			}
			
			Counter += timeDelta;
		}
		
		private void SetCloseHatch()
		{
			state = DriverStates.CloseHatch;
			Counter = 0;
		}

        private void CloseHatch()
		{
			// Mirror of `OpenHatch`, running from the open to the closed offsets and then going to
			// Hiding.
			float p = Counter / hatchTime;
			
			if ( p > 1.0f )
			{
				p = 1.0f;
				SetHiding();
			}
			
			for ( int i = 0; i < 2; i++ )
			{
				hatchOffset[i].X = MathHelper.Lerp(hatchOpenPos[i].X, hatchClosedPos[i].X, p);
				hatchOffset[i].Y = MathHelper.Lerp(hatchOpenPos[i].Y, hatchClosedPos[i].Y, p);
				hatch[i].Pos = tank.Pos - tank.BodyMask.Deviation + hatchOffset[i];
			}
			
			Counter += timeDelta;
		}
		
		private void SetEmerge()
		{
			state = DriverStates.Emerge;
			Counter = 0;
			character.Visible = true;
			character.Tile.Visible = true;
			
			// The starting animation is chosen from the sign of the hero direction's X component:
			// 1 when it is positive, 0 otherwise.
			if ( dirFromHero.X > 0.0f )
			{
                tile.SetAnimation(1);
			}
			else
			{
                tile.SetAnimation(0);
			}
		}

        private void Emerge()
		{
			// The driver moves from (157, 10) to (157, -23) over `emergeTime` (35). At p = 0.5 the
			// Y offset is -6.5. The clamped final frame lands exactly on `emergedPos`, then Fire
			// starts.
			float p = Counter / emergeTime;
			
			if ( p > 1.0f )
			{
				p = 1.0f;
				SetFire();
			}
			
			driverOffset.X = MathHelper.Lerp(submergedPos.X, emergedPos.X, p);
			driverOffset.Y = MathHelper.Lerp(submergedPos.Y, emergedPos.Y, p);
			
			character.Pos = tank.Pos - tank.BodyMask.Deviation + driverOffset;
			
			Counter += timeDelta;
		}
		
		private void SetSubmerge()
		{
			state = DriverStates.Submerge;
			Counter = 0;
			
			// Unlike `SetEmerge`, this picks the animation from `FaceRight` rather than from the
			// hero direction.
			if ( FaceRight )
			{
                tile.SetAnimation(1);
			}
			else
			{
                tile.SetAnimation(0);
			}
		}

		private void Submerge()
		{
			float p = Counter / emergeTime;
			
			if ( p > 1.0f )
			{
				p = 1.0f;
				SetCloseHatch();
			}
			
			// Reverses `Emerge`, lowering the driver back to `submergedPos`, and then starts
			// closing the hatch.
			driverOffset.X = MathHelper.Lerp(emergedPos.X, submergedPos.X, p);
			driverOffset.Y = MathHelper.Lerp(emergedPos.Y, submergedPos.Y, p);
			
			character.Pos = tank.Pos - tank.BodyMask.Deviation + driverOffset;
			
			Counter += timeDelta;
		}
		
		private void SetFire()
		{
			state = DriverStates.Fire;
			Counter = 0;
			
			// Clearing `MissileCounter` lets the first launch attempt in this window go through
			// once the old rocket is inactive.
			MissileCounter = 0;
			firedMissile = false;
		}
		
		private void Fire()
		{
			// After 50 time units, a launch is attempted every frame until one succeeds, because
			// `firedMissile` is set only on launch.
			if ( !firedMissile && Counter > fireMissileTime )
			{
				FireMissile();
			}
			
			// The vulnerable window lasts 400 time units from emerging, whether or not a missile
			// was fired.
			if ( Counter > vulnerableTime )
			{
				SetSubmerge();
			}
			
			Counter += timeDelta;
			
			if ( MissileCounter > 0 )
			{
				MissileCounter -= timeDelta;
			}
		}

        protected void UpdateRocket()
        {
            Map map = character.ObjectLayer.CurrentMap;

            // The kill bounds are the map extents widened by half the camera perspective on each
            // side. A rocket leaving them is exploded before its update.
            Vector2 maxPoint = map.MaxPoint + camera.Perspective / 2f;
            Vector2 minPoint = map.MinPoint - camera.Perspective / 2f;

            if (activeRocket.IsActive)
            {
                if (activeRocket.Pos.X > maxPoint.X || activeRocket.Pos.Y > maxPoint.Y ||
                    activeRocket.Pos.X < minPoint.X || activeRocket.Pos.Y < minPoint.Y)
                {
                    activeRocket.Explode();
                }
            }

            activeRocket.Update();
        }

        protected void FireMissile()
        {
            // Launching is skipped only when the rocket is still in flight and the cooldown has
            // run out. An inactive rocket is always relaunched.
            if (activeRocket.IsActive && MissileCounter <= 0f)
            {
                return;
            }

            MissileCounter = 600;

            Vector3 rocketDir = Vector3.Zero;
            rocketDir.X = 1;

            // The muzzle is offset from the body's deviated position: (-20, -46) when facing right
            // and (-56, -46) when facing left. The direction is horizontal, with magnitude 0.8.
            Vector2 startPos = character.BodyMask.DeviatedPos;

            if (FaceRight)
            {
                startPos.X += -20;
                startPos.Y += -46;

                rocketDir.X = 0.8f;
            }
            else
            {
                startPos.X += -56;
                startPos.Y += -46;

                rocketDir.X = -0.8f;
            }

            BipedalCharacter closestHero = ClosestHero();

            firedMissile = true;

            activeRocket.Launch(new Vector3(startPos.X,
                                                 startPos.Y,
                                                 0),
                                     rocketDir,
                                     closestHero);
        }

        public void SetDeath()
        {
            state = DriverStates.Death;

            // Clears any homing rocket in flight before the death rockets take over.
            if (activeRocket.IsActive)
            {
                activeRocket.Explode();
            }

            deathRockets = new MirvRocket[numDeathRockets];
            deathRocketsFired = new bool[numDeathRockets];
            deathRocketsShake = new bool[numDeathRockets];

            for (int i = 0; i < numDeathRockets; i++)
            {
                deathRocketsFired[i] = false;
                deathRocketsShake[i] = false;

                // The death rockets share the same static trail systems as the homing rocket.
                deathRockets[i] = new MirvRocket(tank, ref fireTrailSystem, ref smokeTrailSystem, ref rocketTrailSystem, character);
            }

            // For the death sequence, each hero's controls are switched off and its HUD is hidden.
            // Each hero's character is assumed to be a `BasicHero`.
            int numHeroes = objectLayer.Heroes.Count;
            for (int i = 0; i < numHeroes; i++)
            {
               objectLayer.Heroes[i].Controls.Enable = false;

                BasicHero bHero = (BasicHero)objectLayer.Heroes[i].Character;

                bHero.Hud.SetVisible(false);
            }

            // Restarts `Counter` at zero, because `Death` runs as a timeline keyed on `Counter`
            // thresholds.
            Counter = 0;

            camera.LockedControls = false;
            camera.RestrictTo1PView = true;

            screenShakeSpeed = 0f;
            screenShakeCounter = 0f;
            screenShakeDuration = 0;
        }

        public void Death()
        {
            Counter += timeDelta;

            int counterInt = 0;

            // Beyond 700, an explosion sound plays on each frame where the integer part of
            // `Counter` is a multiple of 20. Depending on `timeDelta`, a multiple can repeat
            // across frames or be skipped.
            if (Counter > 700)
            {
                counterInt = (int)Counter;
                counterInt = counterInt % 20;

                if (counterInt == 0)
                { 
                    SoundEngine.PlaySound("GrenadeLauncherExplosion");
                }
            }

            // Past 50 units, when not facing right, `CurAnim` is incremented on every frame.
            if (Counter > fireMissileTime && !FaceRight)
            {
                tile.CurAnim++;
            }

            if (Counter > 100 && !objectLayer.CinematicsOn)
            {
                objectLayer.EnableCinematics();
            }

            // Timeline: cinematics switch on after 100, rocket 0 launches toward (1230, 30) after
            // 150, and rocket 1 launches toward (1300, 30) after 200.
            if (Counter > 150 && !deathRocketsFired[0])
            {
                FireDeathRocket(ref deathRockets[0], new Vector2(1230, 30));
                deathRocketsFired[0] = true;

            }

            // While rocket 0 flies, the camera target's X follows it.
            if (deathRockets[0].IsActive)
            {
                Vector3 camTargetPos = camera.PosTarget;

                camTargetPos.X = deathRockets[0].Pos.X;

                camera.PosTarget = camTargetPos;
            }

            if (Counter > 200 && !deathRocketsFired[1])
            {
                FireDeathRocket(ref deathRockets[1], new Vector2(1300, 30));
                deathRocketsFired[1] = true;
            }

            for (int i = 0; i < numDeathRockets; i++)
            {
                deathRockets[i].Update();

                // Each rocket's first frame after exploding starts a shake of speed 0.35 lasting
                // 100 units. It also records the camera target as the point the noise below
                // jitters around.
                if (deathRocketsFired[i] && deathRockets[i].HasExploded && !deathRocketsShake[i])
                { 
                    screenShakeSpeed = explosionShake;
                    screenShakeDuration = explosionShakeDuration;
                    screenShakeCounter = 0f;

                    deathRocketsShake[i] = true;

                    cameraLockPos = camera.PosTarget;
                }
            }

            if (screenShakeSpeed > 0f)
            {
                screenShakeCounter += TimeHelper.GlobalDelta;
                // The roll oscillates as sin(total ticks × 0.35) × 2. It is reset to 0 once the
                // shake counter exceeds its duration.
                camera.Roll = (float)Math.Sin(TimeHelper.GetTotalTicks * screenShakeSpeed) * 2f;
            }

            if (screenShakeCounter > screenShakeDuration && screenShakeDuration > 0)
            {
                screenShakeSpeed = 0f;
                camera.Roll = 0f;
                screenShakeDuration = 0;
            }

            counterInt = (int)Counter;

            // After rocket 0's explosion, on frames where the integer part of `Counter` is a
            // multiple of 3, the camera target jumps to the locked position plus random noise. A
            // draw k maps to k/4 of the way across ±3 in X and ±2 in Y. For example, k = 2 gives
            // no X offset.
            if (deathRocketsShake[0] && counterInt % 3 == 0)
            {
                Vector3 cameraNoise = cameraLockPos;
                int randInt = Gus.NextInt(0, 4);
                float randFloat = randInt / (float)4;

                cameraNoise.X += MathHelper.Lerp(-3, 3, randFloat);

                randInt = Gus.NextInt(0, 4);
                randFloat = randInt / (float)4;

                cameraNoise.Y += MathHelper.Lerp(-2f, 2f, randFloat);

                camera.PosTarget = cameraNoise;
            }

            // After 450, sparks come from seven points at Y 190, with X values 1300, 1252, down to
            // 1012. Point i emits when the integer part of `Counter` is a multiple of 30 + 15i, so
            // intervals run from 30 up to 120.
            if (Counter > 450 && deathRocketsShake[0])
            {
                Vector2 startPos = Vector2.Zero;

                startPos.X = 1300;
                startPos.Y = 190;

                int sparkCounterInt = 30;

                for (int i = 0; i < 7; i++)
                { 
                    if (counterInt % sparkCounterInt == 0)
                    {
                        AddTrainSparks(startPos);
                    }

                    sparkCounterInt += (15);
                    startPos.X -= (48);
                }

                if (counterInt % deathFireInterval == 0)
                {
                    startPos.X = 1250;
                    startPos.Y = 145;

                    // Fire particles spawn around (1250, 145) with a random offset of up to about
                    // ±125 in X and ±30 in Y.
                    Vector2 randomOffset = new Vector2(Gus.NextInt(-125, 125), Gus.NextInt(-30, 30));

                    deathFireSystem.AddParticle(new Vector3(startPos + randomOffset, 0f), Vector3.Zero);
                }
            }

            // Once rocket 1 has exploded, fire spawns more often: every 3 counter steps after 550
            // and every step after 700.
            if (Counter > 550 && deathRocketsShake[1])
            {
                deathFireInterval = 3;
            }

            if (Counter > 700 && deathRocketsShake[1])
            {
                deathFireInterval = 1;
            }

            if (Counter > 800 && !SceneFading)
            {
                // Queues the white-fade transition to the next area, with the event's size,
                // position and target names passed as given.
                WhiteFadeNextAreaEvent nextMapEvent = new WhiteFadeNextAreaEvent(objectLayer, Vector2.Zero, 
                                                                                 new Vector2(64f),
                                                                                 new Vector2(32f, 208f),
                                                                                 "TrainWreck", "TrainCrashToNextMap");

                objectLayer.AddEventToCurrentMap(nextMapEvent);
                SceneFading = true;
            }
        }

        private void FireDeathRocket(ref MirvRocket rocket, Vector2 targetPos)
        {
            Vector3 rocketDir = Vector3.Zero;

            Vector2 startPos = character.BodyMask.DeviatedPos;

            // The direction (±1, 1) is normalised to about (±0.707, 0.707), a 45-degree launch.
            // The muzzle offsets match those in `FireMissile`.
            rocketDir.Y = 1f;

            if (FaceRight)
            {
                startPos.X += -20;
                startPos.Y += -46;

                rocketDir.X = 1f;
            }
            else
            {
                startPos.X += -56;
                startPos.Y += -46;

                rocketDir.X = -1f;
            }

            rocketDir.Normalize();

            BipedalCharacter closestHero = ClosestHero();

            rocket.Launch(new Vector3(startPos.X, startPos.Y, 0), rocketDir, closestHero);
            // The MIRV target is set after `Launch`, so the launch call cannot have already used
            // the new target.
            rocket.MirvTarget = targetPos;
        }

        private void AddTrainSparks(Vector2 pos)
        {
            // Sparks always head left, with the vertical part chosen by k/7. For k = 1, Y is about
            // -0.671, and normalising (-1, -0.671) gives about (-0.830, -0.557).
            int randInt = Gus.NextInt(1, 7);
            float randFloat = randInt / (float)7;

            Vector3 particleVel = Vector3.Zero;

            particleVel.X = -1f;
            particleVel.Y = MathHelper.Lerp(-0.8f, 0.1f, randFloat);

            particleVel.Normalize();

            // The speed uses `fireMissileTime` (50), which turns the example above into about
            // (-41.5, -27.9).
            particleVel *= fireMissileTime;

            Vector3 particlePos = Vector3.Zero;

            particlePos.X = pos.X;
            particlePos.Y = pos.Y;

            trainSparkSystem.AddParticle(particlePos, particleVel);
        }
	}
}
