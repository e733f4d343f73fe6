/*
 * Flies a homing rocket to a point offset from the launcher's centre and then splits it into a fan
 * of bomblets that arc outward, burn, and explode. The constructor builds a fixed pool of bomblets
 * sharing the rocket's fireball system and character. MissileUpdate triggers Explode near the
 * target, which launches every bomblet. HandleExploded then drives the bomblets each frame and
 * clears the rocket's active flag once none remain active. Each bomblet moves, checks terrain for
 * hits, explodes into a growing ring of flame, and deactivates after its flame lifetime.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Rennovia;

namespace Parasitus
{
	/// <summary>
	/// A missle that goes to its position, explodes, and releases
	/// bomblets in arcs
	/// </summary>
	public class MirvRocket : HomingRocket
	{
		#region Fields
		private const float turningSpeed = 1.75f;
		private const float missileSpeed = 1.55f;
		
		private List<Bomblet> bombs;
		
		public Vector2 MirvTarget
		{
			get { return mirvTarget; }
			set { mirvTarget = value; }
		}
		
		/// <summary>
		/// Set on Launch and read by TargetPosition, so the homing base steers toward it rather
		/// than toward any other position.
		/// </summary>
		private Vector2 mirvTarget = Vector2.Zero;
		/// <summary>
		/// Sets both the pool size and the fan spread in Explode; it is only read in the
		/// constructor and loops, so changes take effect per instance.
		/// </summary>
		private int numBomblets = 5;
		#endregion
		
		#region Public Methods
		public MirvRocket(Tank tank, 
			ref FireballParticleSystem fireSystem,
			ref ProjectileTrailParticleSystem smokeSystem,
			ref FireTrailParticleSystem rocketSystem,
			BipedalCharacter c)
			: base(tank, ref fireSystem, ref smokeSystem, ref rocketSystem, c)
		{
			bombs = new List<Bomblet>();
			for(int i = 0; i < numBomblets; i++)
			{
				bombs.Add(new Bomblet(fire, character));
			}
		}
		
		public override void Launch(Vector3 startPos, Vector3 startDir, 
			BipedalCharacter hero)
		{
			base.Launch(startPos, startDir, hero);
			
			if (character.FaceRight)
			{
				tile.CurAnim = 5;
			}
			else
			{
				tile.CurAnim = 4;
			}
			
			// Offsets the target 40 units along negative Y from the hero's centre.
			mirvTarget = hero.CentrePos + new Vector2(0, -40);
		}
		
		public override Vector2 TargetPosition()
		{
			return mirvTarget;
		}
		
		public override void MissileUpdate()
		{
			base.MissileUpdate();
			
			// Only X and Y are compared; Z of the rocket position is ignored for the proximity
			// test.
			Vector2 missilePos = Vector2.Zero;
			missilePos.X = pos.X;
			missilePos.Y = pos.Y;
			
			// The 2-unit threshold must be reachable at the rocket's speed, or Explode is never
			// triggered here.
			if(Math.Abs((mirvTarget - missilePos).Length()) < 2f)
			{
				// we are close to the target, launch the bombs
				Explode();
			}
		}
		
		public override void Explode()
		{
			base.Explode();

			// With 5 bomblets, center is 2, so X directions run -2, -1, 0, 1, 2 with Y fixed at
			// 10, giving a symmetric fan.
			int center = numBomblets / 2;
			int force = -center;

			for (int i = 0; i < numBomblets; i++)
			{
				bombs[i].Launch(
					this.pos,
					new Vector3(force, 10, 0));

				force++;
			}
		}
		
		public override void HandleExploded()
		{
			if(!hasExploded)
			{
				return;
			}
			
			int activeBombs = 0;
			for(int i = 0; i < numBomblets; i++)
			{
				bombs[i].Update();
				if(bombs[i].IsActive)
				{
					activeBombs++;
				}
			}
			
			// Only when every bomblet has finished (including its flame phase) does the rocket
			// itself stop being active.
			if(activeBombs == 0)
			{
				isActive = false;
			}
		}
		
		public override void Dispose()
		{
			base.Dispose();
			
			for(int i = 0; i < numBomblets; i++)
			{
				bombs[i].Dispose();
				bombs[i] = null;
			}
		}
		#endregion
		
		#region Bomblet class
		/// <summary>
		/// A sub missile that's launched along a trajectory after missile
		/// is done moving
		/// </summary>
		public class Bomblet
		{
			#region Fields
			protected const int flameLife = 50;
			
			protected Vector3 pos;
			protected Vector3 dir;
			
			protected FireballParticleSystem fire;
			
			protected bool isActive;
			protected bool hasExploded;
			protected int launchCounter;
			
			protected BipedalCharacter character;
			
			protected Quad quad;
			#endregion
			
			#region Properties
			public Vector3 Pos
			{
				get { return pos; }
			}
			
			public Vector2 Dir
			{
				get { return new Vector2(dir.X, dir.Y); }
			}
			
			public bool IsActive
			{
				get { return isActive; }
			}
			
			public bool HasExploded
			{
				get { return hasExploded; }
			}
			
			protected SceneManager sceneManager
			{
				get { return character.SceneManager; }
			}
			
			protected Camera camera
			{
				get { return character.ObjectLayer.LayerCamera; }
			}
			#endregion
			
			#region Public Methods
			public Bomblet(FireballParticleSystem fireSystem,
				BipedalCharacter c)
			{
				isActive = false;

				fire = fireSystem;
				
				character = c;
				
				quad = new Quad(
					sceneManager, 
					camera,
					Vector3.Zero,
					10,
					10,
					new Color(0, 100, 0, 100));
			}

			public void Launch(Vector3 startPos, Vector3 direction)
			{
				// Ignores relaunching a bomblet still in flight or burning, so a second Explode
				// does not reset it.
				if (isActive)
				{
					return;
				}
				
				this.hasExploded = false;
				this.isActive = true;
				
				this.pos = startPos;
				this.dir = direction;

				this.launchCounter = 0;
				
				int BigPart = 4;
				for(int i = 0; i < BigPart; i++)
				{
					fire.AddParticle(this.pos, Vector3.Zero);
				}
			}

			public void Update()
			{
				if (!this.isActive)
				{
					return;
				}

				// Runs before the counter increments, so on the first frame after Deactivate the
				// flame ring is drawn at radius 0.
				HandleExploded();

				this.launchCounter++;

				if (this.hasExploded)
				{
					return;
				}
				
				float xStep = 0.25f;
				
				// X speed grows by 0.25 per frame away from zero, curving the arc outward; the
				// centre bomblet with X 0 goes straight. For -2, dir.X becomes -2.25 and the step
				// is -0.9.
				if(this.dir.X < 0)
				{
					this.dir.X -= xStep;
				}
				else if(this.dir.X > 0)
				{
					this.dir.X += xStep;
				}
				
				float speed = 0.4f;
				
				// Y stays 10, so each frame moves 4 units along Y.
				this.pos += this.dir * speed;

				int BigPartNo = 4, i;
				for (i = 0; i < BigPartNo; i++)
				{
					fire.AddParticle(this.pos, Vector3.Zero);
				}
				
				CheckBombletCollision(new Vector2(10, 10), 10);

				// Falling past the map bottom plus half the camera height explodes the bomblet
				// instead of leaving it active forever.
				if (this.pos.Y > character.ObjectLayer.CurrentMap.MaxPoint.Y + camera.Perspective.Y / 2f)
				{
					Deactivate();
				}
			}
			
			public void HandleExploded()
			{
				if(!hasExploded)
				{
					return;
				}
				
				Vector3 dir = Vector3.Zero;
				// Eight directions at 45-degree steps, two particles each, placed at launchCounter
				// units out, so the ring widens one unit per frame.
				for(int ang = 0; ang < 360; ang += 45)
				{
					dir = new Vector3(MathFunctions.RotateFromOrigin(Vector2.UnitY, 
						Vector2.Zero, ang), 0);
					
					int BigPartNo = 2, i;
					for (i=0; i<BigPartNo; i++)
					{
						this.fire.AddParticle(pos + dir*launchCounter, dir);
					}
				}
				
				// Deactivate resets the counter to 0, so the flame phase ends once the counter
				// exceeds 50.
				if(launchCounter > flameLife)
				{
					hasExploded = false;
					isActive = false;
				}
			}
			
			public void Deactivate()
			{
				if(hasExploded)
				{
					return;
				}
				
				// Set before the collision check below so that its call back into Deactivate
				// returns early instead of recursing.
				this.hasExploded = true;
				
				this.launchCounter = 0;
				
				SoundEngine.PlaySound("GrenadeLauncherExplosion");
				
				// The wider 100 by 100 area applies the blast damage once at explosion time.
				CheckBombletCollision(new Vector2(100, 100), 10);
			}
			
			public void Dispose()
			{
				isActive = false;
				hasExploded = false;
			}
			
			public void CheckBombletCollision(Vector2 explosionRadius, int damage)
			{
				quad.Pos = this.Pos;
				quad.Dimensions = explosionRadius;
				quad.MapVerts();
				
				Rectangle rect = new Rectangle((int)quad.Pos.X, (int)quad.Pos.Y, 
					(int)quad.Dimensions.X, (int)quad.Dimensions.Y);
				List<Vector2> rectList = MathFunctions.VertsFromRect(rect);
				
				// Stops at the first colliding object, so at most one character takes damage per
				// check.
				foreach (TerrainObject to in character.ObjectLayer.Terrain.CollisionObjects)
				{
					if (MathFunctions.IsColliding(rectList, to.Vertices))
					{
						if (to.AttachedToCharacter)
						{
							to.OwnerCharacter.TakeDamage(null, damage, false);
						}

						if (!hasExploded)
						{
							Deactivate();
						}
						return;
					}
				}
			}
			#endregion
		}
		#endregion
	}
	
}
