/*
 * A flamethrower-armed hero built on BasicHero, driven by a player or by AI. The constructor loads
 * the tile from coat.xml, adjusts its frames and masks, and reads jump and run values. It then
 * adds blocking, a HUD for non-AI heroes, and the Flamethrower. Public flame moves start a flip,
 * charge, uppercut or drop, and the charge keeps a decaying speed that Update spends each frame.
 * While the weapon attacks or the Charge state is set, running and jump input are refused, so
 * these moves are not cut short by normal movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Rennovia;
using System.Xml.Linq;

namespace Parasitus
{
    /************************************************************************************/
    // Coat Flameworth
    /************************************************************************************/
    public class Coat : BasicHero
    {
        #region Animation

        // key anims
        public const int anim_Stand = 0;
        public const int anim_StandShootUp = 22;
        public const int anim_Run = 2;
        public const int anim_Duck = 4;
        public const int anim_Jump = 8;
        public const int anim_Fall = 10;
        public const int anim_LongFall = 12;
        public const int anim_WallJump = 14;
        public const int anim_TakeDamage = 16;
        public const int anim_Flip = 18;
        public const int anim_Die = 20;
        public const int anim_Charge = 22;
        public const int anim_Uppercut = 24;
        public const int anim_Drop = 26;
        public const int anim_Shoot = 0;

        #endregion

        protected bool aimUp;
        /// <summary>
        /// maxCharge is the speed a charge starts at, chargeAccel is how much it loses per unit of
        /// timeDelta, and chargeSpeed is the speed that remains.
        /// </summary>
        protected float maxCharge, chargeAccel, chargeSpeed;

        protected override float iceResistance
        {
            get { return 10.0f; }
        }

        public Coat(ObjectLayer objectLayer, int maximumHealth, PlayerDevice playerDevice, bool isArtificialIntelligence)
            : base(objectLayer, maximumHealth, playerDevice, isArtificialIntelligence)
        {
            maxCharge = 3.0f;
            chargeAccel = 0.15f;

            // LoadTile must run first because it creates tile, which the origin setting below
            // uses.
            LoadTile();
            SetVariables();

            // set origin
            tile.Origin = new Vector3(42.0f, 62.0f, 0.0f);

            // set mask dims
            SetMaskCat();

            // set inner anim vars
            SetInnerAnims(anim_Stand, anim_Run, anim_Jump, anim_Fall, anim_Duck, anim_WallJump, anim_Flip, anim_TakeDamage);

            blocking = new Block(this, 0);
            if (!isAI)
                hud = new HeroHud(this);
            weapon = new Flamethrower(this);
        }

        public override void KillSounds()
        {
            weapon.NewSceneCleanup();
        }

        public override void NewSceneCleanup()
        {
            if (weapon != null)
                weapon.NewSceneCleanup();
        }

        /// <summary>
        /// Inverse is set on the jump counter before its file loads. The run file is read into a
        /// throwaway CounterVariable only to copy its TargetSpeed into runningSpeed.
        /// </summary>
        public override void SetVariables()
        {
            jumping.Inverse = true;
            string path = StringHelper.Home + "Variables\\Trooper\\";
            jumping.SetVariablesFromFile(path + "jumping.txt");
            CounterVariable var = new CounterVariable();
            var.SetVariablesFromFile(path + "running.txt");
            runningSpeed = var.TargetSpeed;
            base.SetVariables();
        }

        /// <summary>
        /// Order matters here. FixFrames edits imported animations by index, so it must follow
        /// Import, and the tile joins the layer only once masks and frames are ready.
        /// </summary>
        protected virtual void LoadTile()
        {
            string path = StringHelper.Home + "Characters\\Hero\\";
            path += "coat.xml";

            // get root node
            XElement nodeCoat = RennoviaGlobal.GetRootNode(path);

            // set tile variables
            tile = new Tile(charLayer);
            tile.Import(nodeCoat);

            // create masks
            CreateMasks();

            // fix frames if need be
            FixFrames();

            // add tile to layer
            charLayer.AddTile(tile);

            // add effects
            AddEffects();
        }

        /// <summary>
        /// Tunes imported animations by fixed index: one last-frame length, frame-length
        /// multipliers on two animations, vertical deviations on four, and mirror offsets taken
        /// from the stand animation. The indices rely on the animation order in coat.xml.
        /// </summary>
        protected void FixFrames()
        {
            tile.Animations[21].LastFrame.AnimLength = 1000;

            float shootSpeed = 0.75f;
            tile.Animations[anim_Shoot+3].FrameLengthMultiplier(shootSpeed);
            tile.Animations[19].FrameLengthMultiplier(1000);
            tile.Animations[19].AddDeviation(new Vector2(0, 0.0f));
            tile.Animations[9].AddDeviation(new Vector2(0, 4.0f));
            tile.Animations[11].AddDeviation(new Vector2(0, 4.0f));
            tile.Animations[15].AddDeviation(new Vector2(0, -32.0f));

            SetMirrorFrames(new Vector2(-6, 0), anim_Stand);
        }

        protected void CreateMasks()
        {
            standardMaskInfo = new RectMaskInfo(new Vector2(34, 46), new Vector2(12, 42));
            crawlMaskInfo = new RectMaskInfo(new Vector2(32, 64), new Vector2(12, 24));
            wallSlideMaskInfo = new RectMaskInfo(new Vector2(34, 0), new Vector2(12, 36));

            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);
        }

        /// <summary>
        /// With relativeShoulderButtons, aim-up is the shoulder on the facing side (right when
        /// facing right, left when facing left); otherwise it is always the right shoulder.
        /// </summary>
        protected bool AimUpPressed()
        {
            if (relativeShoulderButtons)
                return (FaceRight && controls["RightShoulder", true] || !FaceRight && controls["LeftShoulder", true]);
            return controls["RightShoulder", true];
        }

        public override void AttachToVehicle(Vehicle vehicle)
        {
            base.AttachVehicle(vehicle, new Vector2(4, -36));
        }

        public override void Update()
        {
            // the flame charge will have to run regardless of if the player is in control
            FlameCharge();
            base.Update();
            
            // Roll built up by HandleFlip is cleared once the flip animation is no longer playing,
            // so the hero stands upright again.
            if (tile.Roll != 0 && !IsAnim(flipAnim))
                tile.Roll = 0;
        }

        public override void HandleControls()
        {
            if (AttachedToVehicle)
                return;

            base.HandleControls();
        }

        /********************************************/
        // check stand
        /********************************************/
        public override void CheckStand()
        {
            // Only acts when no frame state is set, the hero is neither hurt nor dead, and the
            // weapon is not in its final attack state. Without aimUp the stand animation is
            // reapplied, except while it already plays during an attack or is still in its first
            // two frames. With aimUp the shoot-up stand is used instead.
            if (states.Count == 0 && !takingDamage && !isDead &&
                weapon.AttackState != weapon.FinalAttackState)
            {
                // remove duck state from states
                states.Remove((int)FrameStates.Ducking);

                // if we're not in a stand anim..
                if ((!IsAnim(anim_Stand) && !aimUp) || ((IsAnim(anim_StandShootUp)) && !aimUp))
                {
                    // and we're not shooting, set stand anim
                    if (!IsAnim(anim_Stand) || !weapon.IsAttacking)
                    {
                        // but if we're still in the first stand frames.. keep it that way
                        if (IsAnim(anim_Stand) && tile.CurrentAnimation.CurFrame < 2)
                            return;
                        SetAnimation(anim_Stand);
                    }
                }

                // if we're aiming up
                if (!IsAnim(anim_StandShootUp) && aimUp)
                    SetAnimation(anim_StandShootUp);
            }
        }

        protected override void CheckRun()
        {
            // if we're shooting and we want to move, break
            if (weapon.IsAttacking || states.Contains((int)FrameStates.Charge))
                return;

            base.CheckRun();
        }

        protected override void HandleFlip()
        {
            base.HandleFlip();

            // Adds 30 × timeDelta of roll per update, positive when facing right and negative when
            // facing left.
            float rotAmount = 30.0f * timeDelta;

            tile.Roll += (FaceRight ? rotAmount : -rotAmount);
        }

        protected override void SetFall()
        {
            if (weapon.AttackState == 4)
                return;

            base.SetFall();
        }

        protected override bool CheckJumpInput()
        {
            if (weapon.IsAttacking || states.Contains((int)FrameStates.Charge))
                return false;
            bool jump = base.CheckJumpInput();
            if (jump)
                jump = true;
            return jump;
        }

        public void FlameFlip()
        {
            // Uses flipAnim + 1 when facing right and flipAnim otherwise, with flipSpeed as the
            // sideways leap. jumpSpeed is set after StartJump, so half the jump target speed
            // replaces any value set there.
            tile.SetAnimation(FaceRight ? flipAnim + 1 : flipAnim);
            float leap = flipSpeed;
            leapSpeed = FaceRight ? leap : -leap;
            StartJump();
            jumpSpeed = jumping.TargetSpeed * 0.5f;
        }

        public void FlameCharge()
        {
            if (!states.Contains((int)FrameStates.Charge))
                return;
            // Position moves before the speed decays. With timeDelta 1, speeds 3.0, 2.85 … 0 are
            // applied over 21 updates, about 31.5 units in the facing direction. The speed then
            // reaches -0.15 and the Charge state is removed.
            PosX += (FaceRight ? chargeSpeed : -chargeSpeed) * timeDelta;
            chargeSpeed -= timeDelta * chargeAccel;

            if (chargeSpeed < 0)
                states.Remove((int)FrameStates.Charge);
        }

        public void SetFlameCharge()
        {
            chargeSpeed = maxCharge;
            states.Add((int)FrameStates.Charge);
            SetAnimation(anim_StandShootUp);
        }

        public void FlameUppercut()
        {
            SetAnimation(anim_Uppercut);
            // leapSpeed is cleared before StartJump, so the jump goes straight up.
            leapSpeed = 0.0f;
            StartJump();
        }

        public void FlameDrop()
        {
            SetAnimation(anim_Drop);
        }

        /********************************************/
        // destroy
        /********************************************/
        public override void Destroy()
        {
            // After the base destroy, roll is reset, the death animation starts and deadTime
            // records the tick count. Underwater and grabbing states are dropped, controls are
            // disabled and gravity applies again.
            base.Destroy();
            tile.Roll = 0;
            SetAnimation(anim_Die);
            deadTime = TimeHelper.GetTotalTicks;
            states.Remove((int)Coat.FrameStates.Underwater);
            states.Remove((int)Coat.FrameStates.Grabbing);
            controls.Enable = false;
            MaskIgnoreGravity = false;
        }

        /********************************************/
        // complete destroy
        /********************************************/
        public override void CompletelyKill()
        {
            // Skips the base call and the death animation. It clears the same states as Destroy,
            // removes the tile from its layer and marks the hero inactive.
            states.Remove((int)Coat.FrameStates.Underwater);
            states.Remove((int)Coat.FrameStates.Grabbing);
            controls.Enable = false;
            MaskIgnoreGravity = false;
            ObjectLayer.TileLayer.RemoveTile(tile);
            isActive = false;
        }
    }
}
