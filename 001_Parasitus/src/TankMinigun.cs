/*
 * Drives a tank-mounted minigun turret: each Update pins its tile to the owning tank, runs the
 * Idle or Active behaviour, advances the barrel-spin state machine and updates the bullet pool.
 * Two state machines cooperate. MinigunState decides whether the gun hunts and fires, and each
 * change of it starts a spin-up or spin-down. Firing needs the spin state to have reached
 * Spinning, so a gun that has just woken cannot fire until its spin-up sound has finished. Heat
 * built up while firing trips an overheat that forces Idle until the counter drains back below
 * zero.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using Rennovia;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Parasitus
{
    public class TankMinigun
    {
        #region Enums
        /// <summary>
        /// The gun's behaviour mode; Update dispatches on Idle and Active only.
        /// </summary>
        protected enum MinigunState
        {
            Idle,
            Active,
            Broken
        }
        /// <summary>
        /// Barrel-spin phase; Idle is also cast to an animation index in SetSpinIdle.
        /// </summary>
        protected enum MinigunSpinState
        {
            Idle,
            SpinUp,
            Spinning,
            SpinDown
        }
        #endregion

        #region Consts
        const float fRotationSpeed = 3.0f;
        protected const float overHeatLimit = 300.0f;
        protected const float overtHeatWaitLimit = 200.0f;
        protected const int magazineSize = 4;
        protected const int coldFireDelay = 25; //firing delay beginning with cool/cold barrel
        protected const int hotFireDelay = 15; // fireing delay when the barrel is hot(ter)
        protected const float bulletSpeed = 2.5f; //projectile speed
        protected const float firingArc = 0.3488f; // .3488 rads = 20 deg
        protected const float barrelLength = 32f; //barrel length for pivoting about
        protected const float minimumFireDistance = 42f; //tank must stop firing if a target is too close
        protected const float maximumFireDistance = 192.0f; //tank will not fire beyond this distance to a target
        protected const int maxSpinAnimFrameSpeed = 100;
        protected const int minSpinAnimFrameSpeed = 500;
        #endregion

        #region Sounds
        /// <summary>
        /// Each cue is replaced by a fresh one from SoundEngine once it has stopped, because an XNA
        /// Cue cannot be played again after stopping.
        /// </summary>
        protected Cue hmgSound = SoundEngine.GetCue("HeavyMachineGun");
        protected Cue spinUpSound = SoundEngine.GetCue("minigunspinup");
        protected Cue spinSound = SoundEngine.GetCue("minigunspinloop");
        protected Cue spinDownSound = SoundEngine.GetCue("minigunspindown");
        #endregion

        private Tank owner;
        protected Tile tile;
        #region Accessors
        public Tile Tile
        {
            get 
            {
                return tile;
            }
        }
        #endregion
        /// <summary>
        /// Heat accumulator: grows by owner.timeDelta on every frame the gun may fire, and shrinks
        /// only while overheated is set, so heat carries over between bursts until the limit trips.
        /// </summary>
        protected double fCurrentRot;
        protected MinigunState state;
        protected MinigunSpinState spinState;
        private Hero target;
        /// <summary>
        /// Angle in radians between the barrel and the target, written by RotateTurretToFacing and
        /// read by CanFire against firingArc.
        /// </summary>
        private float fAngleToTarget;
        private Vector2 vTurretFacing;
        private Vector2 vPivotPoint2D;
        private Vector3 vPivotPoint3D;
        private Random rnd;
        protected Bullets bullets;
        /// <summary>
        /// Animation frame seen on the previous FireBullets call, so at most one shot is attempted
        /// per spin-animation frame.
        /// </summary>
        protected int lastFrameFired;
        protected bool overheated;
        protected float overheatedCounter;
        protected int currentBullet;
        /// <summary>
        /// Vertical offsets of the barrel mouths, cycled by currentBullet so successive shots leave
        /// from different barrels.
        /// </summary>
        protected int[] chambers;
        /// <summary>
        /// Frame changes left to wait after a magazine is emptied before firing resumes.
        /// </summary>
        protected int delayFrames;
        /// <summary>
        /// Current per-frame length of the spin animation, eased between 100 and 500 during spin-up
        /// and spin-down.
        /// </summary>
        protected float curSpenAnimFrameSpeed;
        /// <summary>
        /// Shared timer: reset on every mode change and used by ResetTurret to space out its
        /// rotation steps.
        /// </summary>
        private float Counter;
        #region Constructors

        /// <summary>
        /// The initial facing of -X matches the unrotated barrel, which RotateTurretToFacing
        /// derives from -UnitX. SetIdle runs last with spinState already Idle, so SetSpinDown does
        /// nothing and no sound plays at construction.
        /// </summary>
        public TankMinigun(Tank owningTank)
        {
            owner = owningTank;
            target = null;
            rnd = new Random();
            LoadTile();
            vTurretFacing.X = -1;
            vTurretFacing.Y = 0;
            
            bullets = new Bullets(owner, magazineSize, "Effects\\EnemyBulletsmall.xml", bulletSpeed);
            chambers = new int[] { -4, -2, 2, 4 };
            spinState = MinigunSpinState.Idle;
            SetIdle();
        }
        #endregion
        #region Disposers
        /// <summary>
        /// Removes the tile from the owner's tile layer before dropping the reference, then
        /// releases the bullet pool.
        /// </summary>
        public virtual void Dispose()
        {
            rnd = null;
            owner.ObjectLayer.TileLayer.RemoveTile(tile);
            tile = null;
            bullets.Dispose();
        }
        #endregion
        /// <summary>
        /// Builds the turret tile only once. The animation list is expected in pairs (a, a+1), each
        /// pair linked through SetMirrorAnimation. The pivot (33, 7) becomes the tile origin and is
        /// also added to tile.Pos elsewhere to find the turret centre for range checks and muzzle
        /// positions.
        /// </summary>
        protected void LoadTile()
        {
            if (tile == null)
            {
                string fName = StringHelper.Home + "Characters\\\\Enemies\\\\tank_minigun.xml";
                XElement root = RennoviaGlobal.GetRootNode(fName);
                tile = new Tile(owner.ObjectLayer);
                tile.Import(root);
                for (int a = 0; a < tile.Animations.Count; a += 2)
                {
                    FrameAnimation.SetMirrorAnimation(tile.Animations[a + 1], tile.Animations[a]);
                }
                vPivotPoint2D = Vector2.Zero;
                vPivotPoint3D = Vector3.Zero;
                vPivotPoint3D.X = vPivotPoint2D.X = 33f;
                vPivotPoint3D.Y = vPivotPoint2D.Y = 7f;
                vPivotPoint3D.Z = 0f;
                tile.Origin = vPivotPoint3D;
                owner.ObjectLayer.TileLayer.AddTile(tile);
            }
        }


        #region Update
        /// <summary>
        /// The mount point is recomputed every frame from the tank position, so the turret follows
        /// the hull. The X offset depends on which way the tank faces: 157 when facing right, 120
        /// otherwise. Spin handling and bullets update whatever the mode, so spin-down sounds and
        /// bullets in flight keep advancing while idle.
        /// </summary>
        public void Update(float timeDelta)
        {
            Vector2 pos = Vector2.Zero;
            pos = owner.Pos - owner.BodyMask.Deviation;
            pos.X += (owner.FaceRight) ? 157 : 120;
            pos.Y += 8f;
            tile.Pos = pos;
            switch(state)
            {
                case(MinigunState.Idle):
                {
                    Idle();
                    break;
                }
                case(MinigunState.Active):
                {
                    Active();
                    break;
                }
            }
            HandleSpin();
            bullets.Update();
        }
        public void SetIdle()
        {
            state = MinigunState.Idle;
            Counter = 0f;
            SetSpinDown();
        }
        /// <summary>
        /// Cools down only while overheated. Once the counter drops below zero the flag clears and
        /// the target is forgotten, so ChooseTarget must pick a new one before the gun can wake.
        /// </summary>
        protected void Idle()
        {
            if (overheated)
            {
                overheatedCounter -= owner.timeDelta;
                if (overheatedCounter < 0.0f)
                {
                    overheatedCounter = 0.0f;
                    overheated = false;
                    target = null;
                }
            }
            ChooseTarget();
            ResetTurret();
        }
        /// <summary>
        /// Resetting Counter here also restarts ResetTurret's spacing.
        /// </summary>
        public void SetActive()
        {
            state = MinigunState.Active;
            Counter = 0f;
            SetSpinUp();
        }
        /// <summary>
        /// Trips the overheat past overHeatLimit. Example: with owner.timeDelta 1 per frame, about
        /// 300 firing frames push the counter past 300. SetIdle then starts spin-down, and the
        /// overheated branch below begins draining it on the same call. CanFire then fails because
        /// the spin state is no longer Spinning.
        /// </summary>
        protected void Active()
        {
            if (overheatedCounter > overHeatLimit)
            {
                overheated = true;
                SetIdle();
            }
            if (!overheated)
            {
                ChooseTarget();
                TrackTarget();
            }
            else
            {
                overheatedCounter -= owner.timeDelta;
                if (overheatedCounter < 0.0f)
                {
                    overheated = false;
                    overheatedCounter = 0.0f;
                }
            }
            // Heat grows on every frame the gun is allowed to fire, even when FireBullets skips
            // the shot for the frame or reload delay.
            if (CanFire())
            {
                overheatedCounter += owner.timeDelta;
                FireBullets();
            }
        }
        public void SetBroken()
        {
            state = MinigunState.Broken;
            Counter = 0f;
            SetSpinDown();
        }
        protected void Broken()
        {
            ResetTurret();
        }

        /// <summary>
        /// Keeps the current target while it stays valid. Otherwise it tries one random hero and
        /// falls back to a scan from index 0, taking the first valid one. Finding a target wakes
        /// the gun only when it is not overheated. Finding none clears the target and drops to
        /// Idle.
        /// </summary>
        protected void ChooseTarget()
        {
            bool selectTarget = false;
            if (target == null)
            {
                selectTarget = true;
            }
            else
            {
                if (!IsValidTarget(target))
                {
                    selectTarget = true;
                }
            }
            if (selectTarget)
            {
                bool foundTarget = false;
                int cnt = owner.ObjectLayer.Heroes.Count;
                target = owner.ObjectLayer.Heroes[rnd.Next(cnt)];
                if (!IsValidTarget(target))
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        target = owner.ObjectLayer.Heroes[i];
                        if (IsValidTarget(target))
                        {
                            foundTarget = true;
                            break;
                        }
                    }
                }
                else
                {
                    foundTarget = true;
                }
                if (foundTarget)
                {
                    if (state != MinigunState.Active && !overheated)
                    {
                        SetActive();
                    }
                }
                else
                {
                    target = null;
                    if (state != MinigunState.Idle)
                    {
                        SetIdle();
                    }
                }
            }
        }
        /// <summary>
        /// Valid means alive and within maximumFireDistance of the turret centre, measured to the
        /// hero's Pos. There is no minimum distance here, so a hero too close to shoot stays
        /// selected.
        /// </summary>
        protected bool IsValidTarget(Hero target)
        {
            Vector2 tileCenter = tile.Pos + vPivotPoint2D;
            Vector2 dToTarget = tileCenter - target.Character.Pos;
            float distToTarget = dToTarget.Length();
            return (!target.IsDead && distToTarget <= maximumFireDistance);
        }
        /// <summary>
        /// Stricter than IsValidTarget: it measures to CentrePos, requires at least
        /// minimumFireDistance, requires the barrel to be within firingArc of the target, and
        /// requires the barrels to be fully spinning.
        /// </summary>
        protected bool CanFire()
        {
            if (target == null)
            {
                return false;
            }
            Vector2 tileCenter = tile.Pos + vPivotPoint2D;
            Vector2 dToTarget = tileCenter - target.Character.CentrePos;
            float distToTarget = dToTarget.Length();
            bool retval = (!target.IsDead 
                && minimumFireDistance <= distToTarget 
                && distToTarget <= maximumFireDistance 
                && fAngleToTarget < firingArc 
                && spinState == MinigunSpinState.Spinning);

            return retval;
        }
        /// <summary>
        /// Makes one rotation step only each time Counter passes 2.0, so an idle turret drifts back
        /// slowly. The vector's sign follows the current facing's X and uses the same
        /// target-to-turret convention as TrackTarget.
        /// </summary>
        protected void ResetTurret()
        {
            Counter += owner.ObjectLayer.TimeDelta;
            if (Counter > 2.0f)
            {
                RotateTurretToFacing((vTurretFacing.X >= 0) ? Vector2.UnitX : -Vector2.UnitX);
                Counter = 0f;
            }
        }
        /// <summary>
        /// The vector points from the target to the turret, which is why RotateTurretToFacing
        /// negates it.
        /// </summary>
        protected void TrackTarget()
        {
            if (target != null)
            {
                Vector2 targetPos = target.Character.Pos;
                Vector2 vToTarget = tile.Pos - targetPos;
                vToTarget.Normalize();
                RotateTurretToFacing(vToTarget);
            }
        }
        /// <summary>
        /// The facing comes from -UnitX rotated by the tile's Roll. The angle to the target comes
        /// from the dot product with the negated vector. faceLine is the facing turned a quarter
        /// turn, so the sign of its dot product tells which side the target is on and therefore the
        /// turn direction.
        /// </summary>
        private void RotateTurretToFacing(Vector2 vToTarget)
        {
            vTurretFacing = MathFunctions.RotateFromOrigin(-Vector2.UnitX, Vector2.Zero, tile.Roll);
            vTurretFacing.Normalize();
            float rot = tile.Roll;

            double dot = Vector2.Dot(vTurretFacing, -vToTarget);
            double angle = Math.Acos(dot);
            fAngleToTarget = (float)angle;
            Vector2 faceLine = Vector2.Zero;
            faceLine.X = vTurretFacing.Y;
            faceLine.Y = -vTurretFacing.X;
            Vector2 toTarget = vToTarget;
            dot = Vector2.Dot(toTarget, faceLine);
            float oldSide = (dot == 0) ? 0f : (dot > 0) ? 1f : -1f;
            // Below this threshold the turret holds still, which stops it jittering around the
            // exact heading.
            if (angle > 0.0697)//turn threshold
            {
                rot += oldSide * fRotationSpeed * owner.ObjectLayer.TimeDelta;
                // Keeps rot in the range 0 to 360 after a step in either direction.
                if (rot > 360f)
                {
                    rot -= 360f;
                }
                else if (rot < 0f)
                {
                    rot += 360f;
                }
                Vector2 newFacing = MathFunctions.RotateFromOrigin(-Vector2.UnitX, Vector2.Zero, rot);
                faceLine.X = newFacing.Y;
                faceLine.Y = -newFacing.X;
                dot = Vector2.Dot(toTarget, faceLine);
                float newSide = (dot == 0) ? 0f : (dot > 0) ? 1f : -1f;
                // A changed side means this step would swing past the target. The step is dropped
                // and Roll stays put, leaving the remaining gap to the turn threshold on later
                // frames.
                if (newSide != oldSide)
                {
                    return;
                }
                tile.Roll = rot;
                vTurretFacing = newFacing;

            }
        }

        /// <summary>
        /// The spin-up and spin-down phases last as long as their sounds, with the animation frame
        /// length easing by TimeDelta*5 each frame. Example: spin-up starts at 500, and with
        /// TimeDelta 1 it goes 495, 490 and so on, snapping to 100 when the sound ends. While
        /// Spinning, the loop cue is kept playing and is replaced once it has stopped.
        /// </summary>
        protected void HandleSpin()
        {
            switch (spinState)
            {
                case(MinigunSpinState.SpinUp):
                {
                    if (spinUpSound.IsStopped)
                    {
                        spinState = MinigunSpinState.Spinning;
                        SetAnimLength(100f);
                    }
                    else
                    {
                        curSpenAnimFrameSpeed -= owner.ObjectLayer.TimeDelta * 5.0f;
                        curSpenAnimFrameSpeed = MathHelper.Clamp(curSpenAnimFrameSpeed, 100f, 500f);
                        SetAnimLength(curSpenAnimFrameSpeed);
                    }
                    break;
                }
                case(MinigunSpinState.Spinning):
                {
                    if (spinSound.IsPrepared && !spinSound.IsPlaying)
                    {
                        spinSound.Play();
                    }
                    else if (spinSound.IsPaused)
                    {
                        spinSound.Resume();
                    }
                    else if (spinSound.IsStopped)
                    {
                        spinSound = SoundEngine.GetCue("minigunspinloop");
                        if (spinSound.IsPrepared)
                        {
                            spinSound.Play();
                        }
                    }
                    break;
                }
                case(MinigunSpinState.SpinDown):
                {
                    if (spinDownSound.IsStopped)
                    {
                        SetSpinIdle();
                    }
                    else
                    {
                        curSpenAnimFrameSpeed += owner.ObjectLayer.TimeDelta * 5.0f;
                        curSpenAnimFrameSpeed = MathHelper.Clamp(curSpenAnimFrameSpeed, 100f, 500f);
                        SetAnimLength(curSpenAnimFrameSpeed);
                    }
                    break;
                }
            }
        }
        protected void SetSpinIdle()
        {
            // Uses the Idle enum value (0) as the animation index.
            tile.SetAnimation((int)TankMinigun.MinigunSpinState.Idle);
            spinState = TankMinigun.MinigunSpinState.Idle;
        }
        /// <summary>
        /// Only acts from Idle or SpinDown, so repeated calls while already spinning up or spinning
        /// do not restart the sound. A spin-down in progress is cut off at once. Spin-up starts the
        /// animation at index 2 with the slowest frame length, 500.
        /// </summary>
        protected void SetSpinUp()
        {
            if (spinState == TankMinigun.MinigunSpinState.Idle || spinState == TankMinigun.MinigunSpinState.SpinDown)
            {
                if (spinDownSound.IsPlaying)
                {
                    spinDownSound.Stop(AudioStopOptions.Immediate);
                }
                if (spinUpSound.IsPrepared && !spinUpSound.IsPlaying)
                {
                    spinUpSound.Play();
                }
                else if (spinUpSound.IsStopped)
                {
                    spinUpSound = SoundEngine.GetCue("minigunspinup");
                    if (spinUpSound.IsPrepared)
                    {
                        spinUpSound.Play();
                    }
                }
                spinState = TankMinigun.MinigunSpinState.SpinUp;
                tile.SetAnimation(2);
                curSpenAnimFrameSpeed = maxSpinAnimFrameSpeed * 5.0f;
                SetAnimLength(curSpenAnimFrameSpeed);
            }
        }
        /// <summary>
        /// Only acts from Spinning or SpinUp, and cuts both of their sounds at once. The frame
        /// length restarts at the fast end, 100, and HandleSpin then slows it until the spin-down
        /// sound finishes.
        /// </summary>
        protected void SetSpinDown()
        {
            if (spinState == TankMinigun.MinigunSpinState.Spinning || spinState == TankMinigun.MinigunSpinState.SpinUp)
            {
                if (spinUpSound.IsPlaying)
                {
                    spinUpSound.Stop(AudioStopOptions.Immediate);
                }
                if (spinSound.IsPlaying)
                {
                    spinSound.Stop(AudioStopOptions.Immediate);
                }
                if (spinDownSound.IsPrepared && !spinDownSound.IsPlaying)
                {
                    spinDownSound.Play();
                }
                else if (spinDownSound.IsStopped)
                {
                    spinDownSound = SoundEngine.GetCue("minigunspindown");
                    if (spinDownSound.IsPrepared)
                    {
                        spinDownSound.Play();
                    }
                }
                spinState = TankMinigun.MinigunSpinState.SpinDown;
                curSpenAnimFrameSpeed = maxSpinAnimFrameSpeed;
                SetAnimLength(curSpenAnimFrameSpeed);
            }
        }
        /// <summary>
        /// Applies one length to every frame of the current animation; the float is truncated to
        /// int.
        /// </summary>
        protected void SetAnimLength(float length)
        {
            int cnt = tile.CurrentAnimation.Frames.Count;
            for (int f = 0; f < cnt; f++)
            {
                tile.CurrentAnimation.Frames[f].AnimLength = (int)length;
            }
        }            

        /// <summary>
        /// The fire rate is tied to the spin animation, because a shot is attempted only when the
        /// current frame has changed since the last call. Each launched bullet comes from the
        /// chamber chosen by currentBullet % 4. Example: currentBullet 5 gives index 1 and offset
        /// -2, so the muzzle is at pivot + (-32, -2) rotated by Roll about the pivot. Bullet
        /// velocity is the barrel direction scaled by the tank's absolute AI speed, floored at 1.
        /// </summary>
        protected bool FireBullets()
        {
            bool retval = false;
            if (lastFrameFired != tile.CurrentAnimation.CurFrame)
            {
                if (delayFrames <= 0)
                {
                    delayFrames = 0;

                    if (hmgSound.IsPrepared && !hmgSound.IsPlaying)
                    {
                        hmgSound.Play();
                    }
                    else if (hmgSound.IsPaused)
                    {
                        hmgSound.Resume();
                    }
                    else if (hmgSound.IsStopped)
                    {
                        hmgSound = SoundEngine.GetCue("HeavyMachineGun");
                        if (hmgSound.IsPrepared)
                        {
                            hmgSound.Play();
                        }
                    }

                    if (bullets.AnyFree)
                    {
                        retval = true;
                        float xOffset = -barrelLength;
                        int chamberIndex = currentBullet % (chambers.Length);
                        float yOffset = chambers[chamberIndex];
                        Vector2 chamberPositionOffset = new Vector2(xOffset, yOffset);
                        Vector2 positionAtLaunch = tile.Pos + vPivotPoint2D;
                        Vector2 firingChamber = MathFunctions.RotateFromOrigin(positionAtLaunch + chamberPositionOffset, positionAtLaunch, tile.Roll);
                        Vector2 vToTarget = MathFunctions.RotateFromOrigin(-Vector2.UnitX, Vector2.Zero, tile.Roll);
                        vToTarget.Normalize();
                        TankAI tai = (TankAI)owner.AI;
                        float tankSpeed = Math.Abs(tai.Speed);
                        if (tankSpeed < 1.0f)
                        {
                            tankSpeed = 1.0f;
                        }
                        bullets.Launch(firingChamber, vToTarget * tankSpeed);
                        currentBullet++;
                        retval = true;
                    }
                    // Once the pool has no free bullets and some are still flying, the chamber
                    // cycle restarts and firing waits hotFireDelay frame changes. The gun sound is
                    // paused so the branch above can resume it on the next shot.
                    if ((!bullets.AnyFree) && bullets.AnyActive)
                    {
                        currentBullet = 0;
                        delayFrames = hotFireDelay;
                        if (hmgSound.IsPlaying)
                        {
                            hmgSound.Pause();
                        }
                    }
                }
                else if (delayFrames > 0)
                {
                    delayFrames--;
                }
            }


            // Updated on every call, including delayed ones, so the reload delay counts frame
            // changes rather than calls.
            lastFrameFired = tile.CurrentAnimation.CurFrame;
            return retval;
        }
        #endregion
    }
}
