/*
 * Steers a rocket toward a point by turning its sprite roll at a capped rate each frame and flying
 * along the heading that roll gives, so it curves toward the target rather than pointing straight
 * at it. Launch lets Rocket arm the flight, then levels the roll and picks the homing animations.
 * Rocket.Update calls MissileUpdate every frame, which asks the virtual TargetPosition where to
 * go, so a subclass can aim elsewhere.
 */
using System;

using Microsoft.Xna.Framework;

using Rennovia;

namespace Parasitus
{
	/// <summary>
	/// Homing missile that locks onto the target character
	/// </summary>
	public class HomingRocket : Rocket
	{
		#region Fields
		private const float turningSpeed = 2.75f;
		/// <summary>
		/// Forward speed per unit of TimeDelta.
		/// </summary>
		private const float missileSpeed = 1.55f;
		
		public BipedalCharacter target;
		private double currentSteeringAngle;
		private double lastTargetAngle;
		private bool bFirstUpdate;
		#endregion
		
		#region Public Methods
		public HomingRocket(Tank tank, 
			ref FireballParticleSystem fireSystem,
			ref ProjectileTrailParticleSystem smokeSystem,
			ref FireTrailParticleSystem rocketSystem,
			BipedalCharacter c)
			: base(tank, ref fireSystem, ref smokeSystem, ref rocketSystem, c)
		{
			
		}
		
		/// <summary>
		/// Launches the missile on the given position with given
		/// direction
		/// </summary>
		/// <param name="startPos">Initial launch position</param>
		/// <param name="startDir">Initial launch direction</param>
		/// <param name="hero">Character for the missile to hone in on</param>
		public override void Launch(Vector3 startPos, Vector3 startDir,
			BipedalCharacter hero)
		{
			base.Launch(startPos, startDir, hero);
			
			this.tile.Roll = 0;
			target = hero;
			
			lastTargetAngle = 0;
			bFirstUpdate = true;
			
			if (character.FaceRight)
			{
				tile.CurAnim = 3;
			}
			else
			{
				tile.CurAnim = 2;
			}
		}
		
		public virtual Vector2 TargetPosition()
		{
			return target.CentrePos;
		}
		
		/// <summary>
		/// Updates the missile and moves it towards the target character
		/// </summary>
		public override void MissileUpdate()
		{
			Vector2 missilePos = new Vector2(pos.X, pos.Y);
			Vector2 targetPosition = TargetPosition();
			
			Vector2 targetDir = targetPosition - missilePos;
			
			double dx = targetDir.X;
			double dy = targetDir.Y;
			
			// Atan2(dx, dy) measures from the +Y axis toward +X, wrapped into 0..360 degrees.
			// Example: a target straight along +X gives 90, so a right-facing rocket wants roll 0
			// and flies along (1, 0).
			double targetAngle = Math.Atan2(dx, dy);
			if (targetAngle < 0) { targetAngle += 2*Math.PI; }
			targetAngle *= MathHelper.ToDegrees(1);

			// A jump over 180 means the angle wrapped past 0/360; shifting roll by 360 keeps it
			// comparable with idealRoll so the rocket does not turn the long way round.
			if(Math.Abs(targetAngle - lastTargetAngle) > 180)
			{
				if(tile.Roll < 0)
				{
					tile.Roll += 360;
				}
				else if(tile.Roll > 0)
				{
					tile.Roll -= 360;
				}
			}
			
			float idealRoll = 0;

			if (initialFaceRight)
			{
				idealRoll = (float)(90 - targetAngle);
			}
			else
			{
				idealRoll = (float)(270 - targetAngle);
			}

			// A one-degree dead zone keeps the roll from jittering.
			if (idealRoll < tile.Roll - 1)
			{
				this.tile.Roll -= turningSpeed * this.character.ObjectLayer.TimeDelta;
			}
			else if (idealRoll > tile.Roll + 1)
			{
				this.tile.Roll += turningSpeed * this.character.ObjectLayer.TimeDelta;
			}

			// Left-facing sprites are flipped, so 180 is added: roll 0 then flies along (-1, 0).
			currentSteeringAngle = (initialFaceRight) ? 
				tile.Roll :
				180 + tile.Roll;

			double dirAngle = currentSteeringAngle * (Math.PI/180);
			dir.X = (float)Math.Cos(dirAngle);
			dir.Y = (float)Math.Sin(dirAngle);
			
			this.pos = this.pos + this.dir * missileSpeed * this.character.ObjectLayer.TimeDelta;
			this.tile.Pos = new Vector2(pos.X, pos.Y);
			
			lastTargetAngle = targetAngle;
			
			bFirstUpdate = false;
		}
		
		public override Vector3 calcSmokePos()
		{
			Vector2 offset = Vector2.Zero;
			if (initialFaceRight)
			{
				offset.Y = pos.Y + 1;
				offset.X = pos.X;
			}
			else
			{
				offset.Y = pos.Y - 2;
				offset.X = pos.X - 7;
			}
			
			Vector2 posInWorld = Vector2.Zero;
			posInWorld.X = pos.X;
			posInWorld.Y = pos.Y;
			
			posInWorld = MathFunctions.RotateFromOrigin(
				offset, posInWorld, (float)this.currentSteeringAngle);
			
			Vector3 rotateSmokePos = Vector3.Zero;
			rotateSmokePos.X = posInWorld.X;
			rotateSmokePos.Y = posInWorld.Y;

			return rotateSmokePos;
		}
		#endregion
	}
}
