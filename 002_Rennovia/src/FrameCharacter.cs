using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Rennovia;
namespace Rennovia
{
	/// <summary>
	/// A Character that has a Tile (possibly multiple tiles/limbs) as part of it. 
	/// </summary>
	public abstract class FrameCharacter : Character
	{
		protected BloodSplatterParticleSystem blood;

		/// <summary>
		/// This character's Tile representative (may be animated)
		/// </summary>
		protected Tile tile;
		protected TileLayer charLayer { get { return ObjectLayer.TileLayer; } }

		/// <summary>
		/// Scaled by the tile's AnimMul, so damage recovery, invulnerability flashing and freeze
		/// decay all run at animation speed. The tile must be set before Update runs.
		/// </summary>
		public override float timeDelta
		{
			get
			{
				//Dependent on time scale multiplier and
				//dependent on animation speed multiplier
				return base.timeDelta * tile.AnimMul;
			}
		}
		
		//Character the direction of his front
		public override bool FaceRight
		{
			get
			{
				// Animations come in left/right pairs: left at the even index, right at the odd
				// index after it. An odd current index therefore means facing right.
				return !(tile.CurAnim % 2 == 0);
			}
		}
		public Tile Tile { get { return tile; } }
	
		public FrameCharacter(ObjectLayer objectLayer, int maximumHealth)
			: base(objectLayer, maximumHealth)
		{
			camera = charLayer.LayerCamera;
			invinTime = 100f;

			blood = new BloodSplatterParticleSystem(SceneManager, Vector3.Zero, camera, 1, "Player_Blood");
			blood.AutoAdding = false;
			blood.PostProcessable = true;
			// Blood particles run at 2.5 times the layer's time rate.
			blood.TimeMultiplier *= 2.5f;
			SceneManager.AddLayer(blood);
		}

		/// <summary>
		/// Cycling mirrored animations hack - Sets the leftward animations as a mirror of the corresponding rightward ones.
		/// Adjusts each animation's deviations as well. 
		/// </summary>
		protected virtual void SetMirrorFrames(Vector2 deviation, int startFrame)
		{
			//Starts at startFrame, and proceeds through every second animation
			//Testing that i+1 < tile.Animations.Count not necessary because # of anims must be even
			for (var i = startFrame; i < tile.Animations.Count; i += 2)
			{
				// Animation i gets animation i+1 as its mirror, so an i+1 must exist for every i
				// this loop reaches.
				FrameAnimation.SetMirrorAnimation(tile.Animations[i], tile.Animations[i + 1]);
			}
			//Starts at 0, and proceeds through every second animation 
			for (var i = 0; i < tile.Animations.Count; i += 2)
			{
				// Only the even-indexed (left) animations get the deviation added.
				tile.Animations[i].AddDeviation(deviation);
			}
		}

		public virtual void AttachToVehicle(Vehicle vehicle)
		{
			AttachVehicle(vehicle, Vector2.Zero);
		} 

		/// <summary>
		/// Sets the position taking into account frame deviation
		/// </summary>
		public void SetDeviatedPosition(Vector2 absPos)
		{
			// Subtracts the current frame's deviation so the frame, not the raw origin, lands at
			// absPos. For example, absPos (100,50) with deviation (8,-4) gives pos (92,54).
			pos = absPos - tile.CurrentFrame.Deviation;
		}

		protected void AttachVehicle(Vehicle vehicle, Vector2 dev)
		{
			if (vehicle.Attach(this, dev))
			{
				// The vehicle is recorded only when it accepts the attachment.
				attachedVehicle = vehicle;
			}
		}
		public override void Destroy()
		{
			RemoveIceTile();
			base.Destroy();
		}

		public override void Dispose()
		{
			// The base is disposed first, then the tile leaves its layer and the blood layer is
			// removed and disposed.
			base.Dispose();
			charLayer.RemoveTile(tile);
			SceneManager.RemoveAndDisposeLayer(blood);
		}

		public override void Update()
		{
			base.Update();
			HandleDamage();			
			HandleInvulnerability();

			UpdateMaskPos();
		}
		protected virtual void UpdateMaskPos()
		{
			if (isActive)
			{
				// While active, the tile is offset by the negated mask deviation and uses the
				// mask's world transform.
				tile.Pos = -bodyMask.Deviation;
				tile.Transform = bodyMask.TerrainObject.World;
			}
		}

		#region Damage/Invulnerability

		protected virtual void SetTakeDamageAnim()
		{
			SetAnimation(takeDamageAnim);
		}

		protected virtual void DamageBlood()
		{
			var rand = new System.Random(TimeHelper.GetRandTicks);
			for (var i = 0; i < 4; i++)
			{
				// x is in [-64,63] and y in [-15,0]. After scaling by 0.25 these become
				// [-16,15.75] and [-3.75,0].
				var vel = new Vector3(rand.Next(-64, 64), rand.Next(0, 16) * -1, 0) * 0.25f;
				blood.AddParticle(new Vector3(CentrePos, 0), vel);
			}
		}

		public override bool TakeDamage(Character giver, float damage, bool stun)
		{
			// Blood needs both an accepted hit and positive damage. Any accepted hit sets tile
			// animation back on.
			bool ret = base.TakeDamage(giver, damage, stun);
			if (ret)
			{
				//Show blood!
				if (damage > 0)
				{
					DamageBlood();
				}

				if (tile != null)
				{
					tile.Animate = true;
				}
			}
			return ret;
		}
		protected virtual void HandleDamage()
		{
			if (isDead)
				return;
			if (takingDamage)
			{
				var delta = timeDelta;
				takingDamageCounter += delta;

				// Recovery comes once the accumulated scaled delta exceeds 50.
				if (takingDamageCounter > 50)
				{
					RecoverFromDamage();
				}
			}
		}

		protected virtual void RecoverFromDamage()
		{
			takingDamage = false;
		}

		#endregion Damage/Invulnerability

		#region Animation

		/// <summary>
		/// Cycling mirrored animations hack - Sets corresponding animation from a starting left anim, namely: anim+1
		/// </summary>
		/// 
		protected void SetCorrespondingAnim(int leftIndex)
		{
			// Keeps the frame and counter so the other animation of the pair carries on from the
			// same point.
			int curFrame = tile.CurrentAnimation.CurFrame;
			float animCount = tile.CurrentAnimation.AnimCounter;
			SetAnimation(leftIndex);
			tile.CurrentAnimation.CurFrame = curFrame;
			tile.CurrentAnimation.AnimCounter = animCount;
		}

		public bool IsAnim(int leftIndex)
		{
			// leftIndex is the even index of a pair; either side of the pair counts as a match.
			return (tile.CurAnim == leftIndex || tile.CurAnim == leftIndex + 1); 
		}

		public virtual void SetAnimation(int leftIndex)
		{
			// Facing right selects the odd partner of the pair.
			tile.SetAnimation(FaceRight ? leftIndex + 1 : leftIndex);
		}

		#endregion Animation

		protected void LaunchBlood(float iterations, Vector2 pos, int xMin, int xMax, int yMin, int yMax, float speed)
		{
			// A fraction below 1 accumulates across calls. For example, 0.4 per call gives 0.4,
			// 0.8, then 1.2, which emits one particle and drops the remainder. Whole values emit
			// that many particles at once.
			int iterInt = (int)iterations;
			if (iterInt == 0)
			{
				iterationCounter += iterations;
			}
			if (iterationCounter >= 1)
			{
				iterInt = 1;
				iterationCounter = 0;
			}
			for (var i = 0; i < iterInt; i++)
			{			
				// The y value is negated as in DamageBlood.
				var vel = new Vector3(Gus.NextInt(xMin, xMax), Gus.NextInt(yMin, yMax) * -1, 0);
				blood.AddParticle(new Vector3(pos, 0), vel * speed);
			}
		}

		protected void LaunchBlood(float iterations, Vector2 pos)
		{
			LaunchBlood(iterations, pos, -64, 64, 0, 16, 1f);
		}

		#region Invulnerability Flashing
		protected override void DisableInvulnerable()
		{
			base.DisableInvulnerable();
			tile.SetVertColour(-1, Color.White);
		}

		protected virtual void HandleInvulnerability()
		{
			if (!invulnerable)
				return;
			var delta = timeDelta;
			// The counter advances at half the delta, so an invinTime of 100 lasts 200 delta
			// units.
			invinCounter += delta * 0.5f;
            // |cos(counter × 50°)| repeats every 3.6 counter units. For example, a counter of 1.8
            // gives cos 90° = 0, so the channel is 0.
            var rgColour = (byte)(Math.Abs(Math.Cos(MathHelper.ToRadians(invinCounter * 50))) * 255);

			if (invinCounter >= invinTime)
			{
				DisableInvulnerable();
				rgColour = 255;
				invinCounter = 0;
				// Restores plain white after the counter is reset, so no tint is left behind.
				tile.SetVertColour(-1, Color.White);
			}
			else
			{
				if (takingDamage)
				{
                    // While taking damage, alpha stays 255 and only green and blue pulse, so the
                    // tint flashes red. Otherwise alpha pulses too.
                    tile.SetVertColour(-1, new Color(255, (int)rgColour, rgColour, 255));	
				}
				else
				{
                    tile.SetVertColour(-1, new Color(255, (int)rgColour, rgColour, rgColour));
				}
			}
		}
		#endregion Invulnerability Flashing

		#region Ice
		public override void Freeze()
		{
			AddIceTile();
			if (freezeCounter == 0)
			{
				HandleFreeze();
			}
			freezeCounter++;
			// Freezing happens once calls exceed iceResistance. For example, with iceResistance 3
			// it happens on the fourth call.
			if (freezeCounter > iceResistance)
			{
				SetFreeze();
			}
		}

		protected override void SetFreeze()
		{
			// These guards make SetFreeze and Defreeze no-ops when repeated.
			if (isFrozen)
			{
				return;
			}
			isFrozen = true;
			tile.Animate = false;
		}

		public override void Defreeze()
		{
			if (!isFrozen)
			{
				return;
			}
			isFrozen = false;
			tile.Animate = true;
		}

		/// <summary>
		/// Handles janky translucent fading ice overlay
		/// </summary>
		protected override void HandleFreeze()
		{
			if (isFrozen)
			{
				return;
			}
			if (freezeCounter > 0)
			{
				//Decrease faster depending on running time of system
				freezeCounter -= (iceResistance / 200f * timeDelta);
				var val = freezeCounter / iceResistance;
				val = MathHelper.Clamp(val, 0, 1);
				// Alpha follows the fraction remaining. For example, a counter of 5 of 10 gives
				// 127.
				tile.SetAlpha((byte)(val * 255));
			}
			//Defreeze when counter's gone
			if (freezeCounter < 0)
			{
				// Clears any negative overshoot and restores full opacity once the overlay is
				// gone.
				freezeCounter = 0;
				RemoveIceTile();
				tile.SetAlpha(255);
			}
		}

		protected virtual void AddIceTile() { }
		protected virtual void RemoveIceTile()
		{
		}
		#endregion Ice
	}
}
