/*
 * Runs one tank rocket through launch, flight and explosion, driven by a per-frame Update call.
 * Launch arms it and shows its sprite; Update first plays any explosion, then emits the launch
 * flame for the first frames, moves the rocket through MissileUpdate, drops smoke and checks
 * terrain collision, which calls Explode. HandleExploded then spreads a growing ring of fire and
 * clears isActive so the rocket can be launched again. Sprite data is parsed once into a static
 * tile shared by all rockets and cloned per instance; FreeStatics drops it. Subclasses change
 * steering, smoke placement and explosion through the virtual methods.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Microsoft.Xna.Framework;

using Rennovia;

namespace Parasitus
{
	/// <summary>
	/// Represents the guided missile for the tank which is fired
	/// from the character's shoulder
	/// </summary>
	public class Rocket
	{
		#region Fields
		/// <summary>
		/// Updates the fire ring grows after Explode before the rocket goes inactive.
		/// </summary>
		protected const int flameLife = 50;
		
		protected const float fuel = 5;
		protected const float fuelBurn = 0.1f;
		/// <summary>
		/// The launch flame runs until launchFrames passes this.
		/// </summary>
		protected const int launchTime = 20;
		private const float missileSpeed = 2.35f;
		
		protected const int missileDamage = 8;
		
		protected BipedalCharacter character;
		protected Tank tankOwner;
		
		protected Vector3 pos;
		protected Vector3 dir;
		protected Vector3 launchPos;
		
		protected FireballParticleSystem fire;
		protected FireTrailParticleSystem rocket;
		protected ProjectileTrailParticleSystem smoke;
		
		protected bool isActive;
		protected bool hasExploded;
		protected bool isLaunched;
		/// <summary>
		/// Frames since Launch or, once Explode resets it, since the explosion; it also serves as
		/// the fire ring radius.
		/// </summary>
		protected int launchCounter;
		
		protected Tile tile;
		protected Quad quad;
		
		protected int launchFrames;
		
		protected float Counter;
		
		/// <summary>
		/// Shared by all rockets and loaded by the first constructor call.
		/// </summary>
		protected static Tile baseTile;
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
		
		protected SceneManager sceneManager
		{
			get { return character.SceneManager; }
		}
		
		protected Camera camera
		{
			get { return character.ObjectLayer.LayerCamera; }
		}
		
		public bool IsActive
		{
			get { return isActive; }
		}
		
		public bool HasExploded
		{
			get { return hasExploded; }
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Facing captured at Launch; HomingRocket steers and places smoke from this rather than
		/// the character's current facing.
		/// </summary>
		public bool initialFaceRight = true;
		
		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="fireSystem">Particle system for the launching effect</param>
		/// <param name="smokeSystem">Particle system for the smoke trailing behind the rocket</param>
		/// <param name="rocketSystem">Rocket trail particle system</param>
		public Rocket(Tank tank, 
		              ref FireballParticleSystem fireSystem,
		              ref ProjectileTrailParticleSystem smokeSystem,
		              ref FireTrailParticleSystem rocketSystem,
		              BipedalCharacter c)
		{
			tankOwner = tank;
			
			isActive = false;
			hasExploded = false;
			isLaunched = false;
			launchFrames = 0;
			
			fire = fireSystem;
			smoke = smokeSystem;
			rocket = rocketSystem;
			
			character = c;
			
			LoadTile();
		}
		
		private void LoadTile()
		{
			if(baseTile == null)
			{	
				string file = StringHelper.Home + 
					"Characters\\\\Enemies\\\\rockets.xml";
				XElement data = RennoviaGlobal.GetRootNode(file);
				
				baseTile = new Tile(character.ObjectLayer.TileLayer);
				baseTile.Import(data);
				
				// Animations are paired (0,1), (2,3) and so on as mirror images; the plain rocket
				// uses 0/1, HomingRocket 2/3 and MirvRocket 4/5 by facing. The count must be even.
				for(int i = 0; i < baseTile.Animations.Count; i+=2)
				{
					FrameAnimation.SetMirrorAnimation(baseTile.Animations[i],
						baseTile.Animations[i+1]);
				}
			}
			
			tile = new Tile(character.ObjectLayer.TileLayer);
			tile.CloneInfo(baseTile);
			// Each rocket gets its own clone in the tile layer, hidden until Launch; Dispose
			// removes it again.
			character.ObjectLayer.TileLayer.AddTile(tile);
			
			tile.CurAnim = 0;
			tile.Visible = false;
			
			quad = new Quad(sceneManager, camera, Vector3.Zero, 
				12, 3,
				new Color(0, 100, 0, 100));
			character.ObjectLayer.PrimitiveLayer.AddObject(quad);
		}
		
		public static void FreeStatics()
		{
			baseTile = null;
		}
		
		/// <summary>
		/// Launches the rocket if it's not active.  User must
		/// specify the position and the direction of the launch.
		/// </summary>
		/// <param name="startPos">Where the launching rocket should
		/// start in the game engine space</param>
		/// <param name="startDir">The direction of the missile.
		/// Should be normalized.</param>
		public virtual void Launch(Vector3 startPos, Vector3 startDir,
			BipedalCharacter hero)
		{
			// Ignored while a rocket is in flight or still exploding.
			if(isActive) return;
			
			hasExploded = false;

			isActive = true;
			isLaunched = false;
			initialFaceRight = character.FaceRight;
			launchFrames = 0;
			
			dir = startDir;
			dir.Normalize();
			
			pos = startPos;
			launchPos = startPos;
			
			launchCounter = 0;

			if (character.FaceRight)
			{
				tile.CurAnim = 1;
			}
			else
			{
				tile.CurAnim = 0;
			}
			tile.Visible = true;
		}
		
		/// <summary>
		/// Updates this rocket if it's active
		/// </summary>
		public void Update()
		{
			if(!isActive) return;
			
			// Runs before the exploded check so the fire ring keeps growing while the rest of the
			// update is skipped.
			HandleExploded();
			
			launchCounter++;
			
			if(hasExploded)
			{
				return;	
			}
			
			if(!isLaunched)
			{
				// launchFrames counts 0..20 while emitting, so 21 flame particles are shot
				// backward from an offset of the launch point before isLaunched is set; the offset
				// follows the character's current facing.
				if(launchFrames > launchTime)
				{
					isLaunched = true;
				}
				else
				{
					Vector3 posFire = launchPos;
					Vector3 dirFire;
					
					if (character.FaceRight)
					{
						posFire += new Vector3(-22, 1, 0);
						dirFire = new Vector3(-1, 0, 0);  
					}
					else
					{
						posFire += new Vector3(41, 1, 0);
						dirFire = new Vector3(1, 0, 0); 
					}
					
					fire.AddParticle(posFire, dirFire);
					
					launchFrames++;
				}
			}
			
			MissileUpdate();
			
			// Puffs are spaced by about one unit of accumulated TimeDelta and start only once the
			// rocket is 12 (facing right) or 2 (facing left) units from its launch X; trail
			// particles move opposite the flight direction.
			if (this.Counter > 1f)
			{
				float dist = 12f;
				if (!character.FaceRight) dist = 2;

				if (System.Math.Abs(this.launchPos.X - this.Pos.X) >= dist)
				{
					Vector3 smokePos = calcSmokePos();

					int BigPartNo = 2, i;
					for (i = 0; i < BigPartNo; i++)
					{
						this.smoke.AddParticle(smokePos, Vector3.Zero);
						this.rocket.AddParticle(smokePos, -this.dir * 10);
					}
				}
				this.Counter = 0;
			}
			Counter += this.character.ObjectLayer.TimeDelta;

			CheckCollision();
		}

		public virtual Vector3 calcSmokePos()
		{
			Vector3 smokePos = this.pos;
			if (character.FaceRight)
			{
				smokePos.Y += 1;
			}
			else
			{
				smokePos.Y += 1; smokePos.X += 7;
			}

			return smokePos;
		}
		
		public virtual void MissileUpdate()
		{
			this.pos = this.pos + this.dir * missileSpeed * this.character.ObjectLayer.TimeDelta;
			
			this.tile.Pos = new Vector2(Pos.X, Pos.Y);
		}
		
		public virtual void HandleExploded()
		{
			if(!hasExploded)
			{
				return;
			}
			
			Vector3 dir = Vector3.Zero;
			for(int ang = 0; ang < 360; ang += 45)
			{
				dir = new Vector3(MathFunctions.RotateFromOrigin(Vector2.UnitY, 
					Vector2.Zero, ang), 0);
				
				int BigPartNo = 4, i;
				for (i=0; i<BigPartNo; i++)
				{
					this.fire.AddParticle(pos + dir*launchCounter, dir);
				}
			}
			
			// After more than 50 updates the ring stops and the rocket is free for Launch.
			if(launchCounter > flameLife)
			{
				hasExploded = false;
				isActive = false;
			}
		}
		
		public virtual void Explode()
		{
			// Repeat calls do nothing, so the sound and bloom reset happen once per flight.
			if (hasExploded)
			{
				return;
			}

			this.hasExploded = true;
			this.launchCounter = 0;
			this.tile.Visible = false;
			
			SoundEngine.PlaySound("GrenadeLauncherExplosion");
			
			this.fire.SceneManager.Bloom.Reset();
		}

		/// <summary>
		/// Checks collision with terrain and possibly other objects
		/// </summary>
		public void CheckCollision()
		{
			if(hasExploded)
			{
				return;
			}
			
			quad.Pos = Pos;
			quad.Dimensions = new Vector2(12, 5);
			quad.MapVerts();
			
			Rectangle rect = new Rectangle((int)quad.Pos.X, (int)quad.Pos.Y, 
				(int)quad.Dimensions.X, (int)quad.Dimensions.Y);
			List<Vector2> rectList = MathFunctions.VertsFromRect(rect);
			
			foreach (TerrainObject to in character.ObjectLayer.Terrain.CollisionObjects)
			{
				// Objects belonging to the firing character, the tank or its driver never stop the
				// rocket, nor do inactive ones.
				if (to.AttachedToCharacter && 
					(to.OwnerCharacter == character || 
					 to.OwnerCharacter == tankOwner ||
					 to.OwnerCharacter == tankOwner.Driver))
				{
					continue;
				}
				
				if(!to.IsActive)
				{
					continue;
				}
				
				// Only the first colliding object takes damage, 8 credited to the character,
				// before the rocket explodes.
				if (MathFunctions.IsColliding2(rectList, to.Vertices))
				{
					if(to.AttachedToCharacter)
					{
						to.OwnerCharacter.TakeDamage(character, missileDamage, false);
					}

					if (!hasExploded)
					{
						Explode();
					}
					return;
				}
			}
		}
		
		/// <summary>
		/// Checks whether the given ray collides with terrain that
		/// isn't attached to a character.
		/// </summary>
		/// <returns>True if there was a collision, false if 
		/// there wasn't</returns>
		public bool CheckCollisionRay(List<Vector2> ray)
		{
			foreach (TerrainObject to in character.ObjectLayer.Terrain.CollisionObjects)
			{
				if (MathFunctions.IsColliding2(ray, to.Vertices))
				{
					// Objects attached to characters are passed over, so only plain terrain blocks
					// the ray.
					if (!to.AttachedToCharacter)
					{
						return true;
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// Disposes this rocket
		/// </summary>
		public virtual void Dispose()
		{
			isActive = false;
			hasExploded = false;
			
			// The shared static tile is kept; only this rocket's clone leaves the layer.
			character.ObjectLayer.TileLayer.RemoveTile(tile);
		}
		#endregion
	}
}
