/*
 * Defines a hero built on BasicHero that fights with a Sword. The constructor loads one sprite
 * sheet into a fixed sequence of animation slots, sets collision masks and movement values read
 * from text files, and attaches the sword. Each Update first advances two self-driven moves before
 * deferring to the base update. One is a timed slide, held in state 9 and counted down by
 * slideCounter. The other is the two-phase shoryuken, tracked by the shoryuken and airShoryuken
 * flags. Overrides of the fall, stand, wall-slide and damage handling check the sword's attack
 * state, so attacks, slides and dive jumps can suspend the usual movement rules or grant brief
 * immunity.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class Ninja : BasicHero
    {
        /// <summary>
        /// Indices into tile.Animations. They stay valid only while LoadAnimations adds animations
        /// in its current order, because each AddAnimation call takes the next slot; inserting or
        /// removing one animation shifts every later slot.
        /// </summary>
        public const int anim_Stand = 0, anim_Run = 2, anim_Jump = 4, anim_Fall = 6, anim_WallJump = 8;
        public const int anim_Crawl = 10, anim_Flip = 12, anim_TakeDamage = 14, anim_Die = 16, anim_StrikeOne = 18;
        public const int anim_Block = 26, anim_FallDown = 28, anim_StandUp = 30, anim_Shoryuken = 32;
        public const int anim_ShoulderBarge = 34, anim_GrenadeLauncher = 36, anim_FinalCombo = 38;
        //anim shoryuken = 32, anim_shoulder_bardge = 34, gl = 36, final = 38
        protected float slideCounter;

        /// <summary>
        /// shoryuken marks the move as running and airShoryuken marks that its jump has started.
        /// SetShoryuken sets the first and clears the second, and HandleShoryuken moves from one
        /// phase to the other and clears both at the end.
        /// </summary>
        protected bool shoryuken, airShoryuken;

        protected override float iceResistance
        {
            get {
                return 10;
            }
        }
        /// <summary>
        /// Typed view of weapon. The cast holds because the constructor assigns a Sword, and it
        /// would throw if weapon were replaced by another type.
        /// </summary>
        protected Sword sword
        {
            get {
                return (Sword)weapon;
            }
        }
        /// <summary>
        /// True while the current slot lies between anim_StrikeOne and anim_Block inclusive, which
        /// is slots 18 to 26.
        /// </summary>
        protected bool isAttackAnim
        {
            get {
                return tile.CurAnim >= anim_StrikeOne && tile.CurAnim <= anim_Block;
            }
        }
        public Ninja(ObjectLayer objectLayer, int maximumHealth, PlayerDevice playerDevice,
            bool isArtificialIntelligence)
            : base ( objectLayer, maximumHealth, playerDevice, isArtificialIntelligence)
        {
            // Creates tile and fills its animation slots; every later line that touches tile
            // depends on this running first.
            LoadTile();

            fallDownAnim = anim_FallDown;
            standUpAnim = anim_StandUp;
            deathAnim = anim_Die;
            blocking = new Block(this, anim_Block);
            useFire = true;

            SetVariables();

            tile.Origin = new Vector3(44, 52, 0);
            SetMaskCat();

            SetInnerAnims(anim_Stand, anim_Run, anim_Jump, anim_Fall, anim_Crawl, anim_WallJump, anim_Flip, anim_TakeDamage);

            weapon = new Sword(this);
            // Only characters not run by AI get a HUD; AI-controlled ones leave hud unset.
            if (!isAI) hud = new HeroHud(this);

            thrownBackAccel = 0.2f;
            thrownBackStart = 2;
            // Slot 1 is the empty placeholder added after the stand animation.
            tile.CurAnim = 1; //because fall = 0 otherwise
        }
        /// <summary>
        /// Every added combo charge also triggers a 0.25 rumble before the base class stores the
        /// charge.
        /// </summary>
        public override void AddComboCharge(float value)
        {
            SetRumble(0.25f);
            base.AddComboCharge(value);
        }
        /// <summary>
        /// Ends ongoing sounds through the weapon's scene cleanup, the same call that
        /// NewSceneCleanup makes.
        /// </summary>
        public override void KillSounds()
        {
            weapon.NewSceneCleanup();
        }
        public override void Dispose()
        {
            base.Dispose();
            // The sword's tile is removed separately from the body's tile, after the base
            // disposal.
            ObjectLayer.TileLayer.RemoveTile(sword.Tile);
        }
        public override void NewSceneCleanup()
        {
            weapon.NewSceneCleanup();
        }
        /// <summary>
        /// Each call lowers fade by 2.5 per unit of timeDelta and clamps it at 0, so at timeDelta 1
        /// it reaches 0 after 102 calls (255 / 2.5). While states still holds entries, the call
        /// first clears them, takes the body mask out of terrain collision and resets fade to 255.
        /// The body and the sword tile fade with the same rand value.
        /// </summary>
        public override void Die(Vector2 dev, Vector2 rand)
        {
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
                fade = 255;
                hasFaded = false;
            }

            Single x = 2.5f * timeDelta;
            fade -= x;
            if(fade <0)
            {
                fade = 0;
            }

            DeathFade(tile, rand);
            DeathFade(sword.Tile, rand);
        }
        /// <summary>
        /// Loads jump and run tuning from the CoatNinja folder under StringHelper.Home. The
        /// CounterVariable is read only for its TargetSpeed, which becomes runningSpeed.
        /// base.SetVariables runs last, so anything it assigns to the same fields wins.
        /// </summary>
        public override void SetVariables()
        {
            jumping.Inverse = true;
            string variablesPath = StringHelper.Home + "Variables\\CoatNinja\\";
            jumping.SetVariablesFromFile(variablesPath+"jumping.txt");
            CounterVariable tempVariable = new CounterVariable();
            tempVariable.SetVariablesFromFile(variablesPath + "running.txt");
            runningSpeed = tempVariable.TargetSpeed;

            base.SetVariables();
        }

        /// <summary>
        /// FixFrames must follow LoadAnimations because it edits slots 7 and 27 by index. The tile
        /// is added to charLayer only after its masks, frames and trails are set up.
        /// </summary>
        protected virtual void LoadTile()
        {
            tile = new Tile(charLayer);
            LoadAnimations();
            CreateMasks();
            FixFrames();
            LoadTrails(5, 4);
            charLayer.AddTile(tile);
            AddEffects();
            
        }

        /// <summary>
        /// Cuts 64x64 frames out of one sprite sheet. Each AppendFramesToAnim call takes a start
        /// pixel, a frame size and a frame count. Every real animation is followed by an empty
        /// FrameAnimation, so the real ones land on even slots like the even anim_ constants.
        /// </summary>
        public void LoadAnimations()
        {
            
            string texturePath = "coatninja.png";
            // The GamePad2 player gets the coatninjablue.png sheet; every other device uses
            // coatninja.png.
            if (playerDevice == PlayerDevice.GamePad2) texturePath = "coatninjablue.png";

            Texture2D texture = SceneManager.Media.CreateTexture2DFromFile(texturePath);
            Vector2 frameSize = new Vector2(64.0f);
            int frameLength = 80;

            //anim 0 stand
            FrameAnimation stand = new FrameAnimation(0, true);
            stand.Frames.Clear();

            stand.AppendFramesToAnim(texture, new Vector2(0, 0), frameSize, 4, frameLength, false, false);
            tile.AddAnimation(stand);
            tile.AddAnimation(new FrameAnimation(0, true));

            //anim 2, walk right
            FrameAnimation run = new FrameAnimation(0, true);
            run.Frames.Clear();
            run.AppendFramesToAnim(texture, new Vector2(0, 64), frameSize, 8, 60, false, false);
            tile.AddAnimation(run);
            tile.AddAnimation(new FrameAnimation(0, true));

            //anim 4, jump
            FrameAnimation jump = new FrameAnimation(0, false);
            jump.Frames.Clear();
            jump.AppendFramesToAnim(texture, new Vector2(0, 128), frameSize, 6, frameLength, false, false);
            tile.AddAnimation(jump);
            tile.AddAnimation(new FrameAnimation(0, true));

            //anim 6, fall
            FrameAnimation fall = new FrameAnimation(0, true);
            fall.Frames.Clear();
            fall.AppendFramesToAnim(texture, new Vector2(192, 704), frameSize, 3, frameLength, false, false);
            tile.AddAnimation(fall);
            tile.AddAnimation(new FrameAnimation(0, false));

            //anim 8, wall jump 
            FrameAnimation wallJump = new FrameAnimation(0, false);
            wallJump.Frames.Clear();
            // Half-length frames (40) make the wall jump play twice as fast as the stand
            // animation.
            wallJump.AppendFramesToAnim(texture, new Vector2(0, 640), frameSize, 4, frameLength / 2, false, false);
            wallJump.AddDeviation(new Vector2(-6, 8));

            tile.AddAnimation(wallJump);
            tile.AddAnimation(new FrameAnimation(0, false));

            //anim 10, crawl
            FrameAnimation crawl = new FrameAnimation(0, false);
            crawl.Frames.Clear();
            crawl.AppendFramesToAnim(texture, new Vector2(0, 192), frameSize, 2, frameLength, false, false);
            tile.AddAnimation(crawl);
            tile.AddAnimation(new FrameAnimation(0, false));

            //anim 12, flip, in the air, but over the air controller
            FrameAnimation flip = new FrameAnimation(2, true);
            flip.Frames.Clear();
            flip.AppendFramesToAnim(texture, new Vector2(64, 576), frameSize, 7, frameLength / 2, false, false);
            tile.AddAnimation(flip);
            tile.AddAnimation(new FrameAnimation(0, false));

            //anim 14, take damage
            FrameAnimation takeDamage = new FrameAnimation(0, true);
            takeDamage.Frames.Clear();
            takeDamage.AppendFramesToAnim(texture, new Vector2(128, 192), frameSize, 2, frameLength, false, false);
            tile.AddAnimation(takeDamage);
            tile.AddAnimation(new FrameAnimation(0, false));

            //anim 16, die
            FrameAnimation die = new FrameAnimation(0, false);
            die.Frames.Clear();
            die.AppendFramesToAnim(texture, new Vector2(128, 192), frameSize, 2, frameLength, false, false);
            tile.AddAnimation(die);

            //anim 18, strike 1
            int swingLength = frameLength / 2;
            int endLength = 200;
            int initialLength = 80;
            // Placeholder added after die, which puts strike1 on slot 18, anim_StrikeOne.
            tile.AddAnimation(new FrameAnimation(0, false));

            FrameAnimation strike1 = new FrameAnimation(0, false);
            strike1.Frames.Clear();
            strike1.AppendFramesToAnim(texture, new Vector2(384, 320), frameSize, 2, swingLength, false, false);
            strike1.AppendFramesToAnim(texture, new Vector2(0, 384), frameSize, 3, swingLength, false, false);
            strike1.Frames[0].AnimLength = initialLength;
            strike1.LastFrame.AnimLength = endLength;
            tile.AddAnimation(strike1);
            tile.AddAnimation(new FrameAnimation(0, false));

            FrameAnimation strike2 = new FrameAnimation(0, false);
            strike2.Frames.Clear();
            strike2.AppendFramesToAnim(texture, new Vector2(256, 384), frameSize, 4, swingLength, false, false);
            strike2.Frames[0].AnimLength = initialLength;
            strike2.LastFrame.AnimLength = endLength;
            tile.AddAnimation(strike2);
            tile.AddAnimation(new FrameAnimation(0, false));
            
            FrameAnimation strikeSpin1 = new FrameAnimation(0, false);
            strikeSpin1.Frames.Clear();
            strikeSpin1.AppendFramesToAnim(texture, new Vector2(0, 448), frameSize, 4, swingLength, false, false);
            strikeSpin1.Frames[0].AnimLength = initialLength;
            strikeSpin1.LastFrame.AnimLength = endLength;
            tile.AddAnimation(strikeSpin1);
            tile.AddAnimation(new FrameAnimation(0, false));

            FrameAnimation strikeSpin2 = new FrameAnimation(0, false);
            strikeSpin2.Frames.Clear();
            strikeSpin2.AppendFramesToAnim(texture, new Vector2(64, 512), frameSize, 7, swingLength, false, false);
            strikeSpin2.Frames[0].AnimLength = initialLength;
            strikeSpin2.LastFrame.AnimLength = endLength;
            tile.AddAnimation(strikeSpin2);
            tile.AddAnimation(new FrameAnimation(0, false));

            //air stab
            FrameAnimation airStab = new FrameAnimation(0, false);
            airStab.Frames.Clear();
            airStab.AppendFramesToAnim(texture, new Vector2(0, 896), frameSize, 6, swingLength, false, false);
            airStab.Frames[0].AnimLength = frameLength;
            airStab.LastFrame.AnimLength = frameLength;
            tile.AddAnimation(airStab);
            tile.AddAnimation(new FrameAnimation(0, false));

            //air horizontal
            FrameAnimation airHor = new FrameAnimation(0, false);
            airHor.Frames.Clear();
            airHor.AppendFramesToAnim(texture, new Vector2(0, 768), frameSize, 7, frameLength, false, false);
            airHor.Frames[0].AnimLength = frameLength;
            airHor.LastFrame.AnimLength = endLength;
            tile.AddAnimation(airHor);
            tile.AddAnimation(new FrameAnimation(0, false));

            //air verticle
            FrameAnimation airVer = new FrameAnimation(0, false);
            airVer.Frames.Clear();
            airVer.AppendFramesToAnim(texture, new Vector2(0, 832), frameSize, 6, frameLength, false, false);
            airVer.Frames[0].AnimLength = frameLength;
            airVer.LastFrame.AnimLength = frameLength;
            tile.AddAnimation(airVer);
            tile.AddAnimation(new FrameAnimation(0, false));

            //air  stab diag
            FrameAnimation airStab2 = new FrameAnimation(0, false);
            airStab2.Frames.Clear();
            // Takes three frames from the air-stab row and one frame from row y = 448, the row
            // strikeSpin1 uses; the first frame is doubled to 160.
            airStab2.AppendFramesToAnim(texture, new Vector2(0, 896), frameSize, 3, frameLength, false, false);
            airStab2.AppendFramesToAnim(texture, new Vector2(0, 448), frameSize, 1, frameLength, false, false);
            airStab2.Frames[0].AnimLength = frameLength * 2;
            airStab2.LastFrame.AnimLength = frameLength;
            tile.AddAnimation(airStab2);
            tile.AddAnimation(new FrameAnimation(0, false));

            //dive jump
            FrameAnimation diveJump = new FrameAnimation(0, false);
            diveJump.Frames.Clear();
            diveJump.AppendFramesToAnim(texture, new Vector2(320, 640), frameSize, 1, frameLength, true, false);
            diveJump.AppendFramesToAnim(texture, new Vector2(256, 640), frameSize, 1, frameLength, true, false);
            diveJump.Frames[0].AnimLength = frameLength;
            // The second of the two single frames is held four times as long, 320.
            diveJump.LastFrame.AnimLength = frameLength * 4;
            diveJump.AddDeviation(new Vector2(0, 8));
            tile.AddAnimation(diveJump);
            tile.AddAnimation(new FrameAnimation(0, false));

            //fall down
            FrameAnimation fallDown = new FrameAnimation(0, false);
            fallDown.Frames.Clear();
            fallDown.AppendFramesToAnim(texture, new Vector2(0, 256), frameSize, 8, frameLength, false, false);
            fallDown.AppendFramesToAnim(texture, new Vector2(0, 320), frameSize, 3, frameLength, false, false);
            fallDown.Frames[0].AnimLength = frameLength * 2;
            fallDown.LastFrame.AnimLength = frameLength;
            tile.AddAnimation(fallDown);

            frameLength = 50;
            tile.AddAnimation(new FrameAnimation(0, false));

            //comboStrike
            FrameAnimation ult = new FrameAnimation(0, false);
            ult.Frames.Clear();
            for (Int32 i = 0; i < 8; i += 2)
            {
                for (Int32 j = 0; j < tile.Animations[anim_StrikeOne + i + 1].NumFrames; j++)
                {
                    ult.AddFrame(new Frame(tile.Animations[anim_StrikeOne + i + 1].Frames[j]));
                }
            }
            ult.Loop = true;
            ult.FrameLengthMultiplier(0.25f);
            tile.AddAnimation(ult);
        }
        /// <summary>
        /// Edits slots by raw index: 7 is the placeholder after fall and 27 the one after the air
        /// stab, so these numbers must change whenever the order in LoadAnimations changes.
        /// SetMirrorFrames runs last, after every slot exists.
        /// </summary>
        protected void FixFrames()
        {
            tile.Animations[7].AddDeviation(new Vector2(0, 16));
            tile.Animations[27].FrameLengthMultiplier(0.5f);
            SetMirrorFrames(new Vector2(0, 0), 0);
        }
        /// <summary>
        /// Each RectMaskInfo takes an offset and a size. The standard mask (y offset 22, height 42)
        /// and the crawl mask (y offset 44, height 20) both end at y 64, the bottom of the 64-pixel
        /// frame, so crawling lowers the top of the mask without moving its bottom. The wall-slide
        /// mask keeps the standard top but is only 20 tall, and the body mask starts with the
        /// standard shape.
        /// </summary>
        protected void CreateMasks()
        {
            standardMaskInfo = new RectMaskInfo(new Vector2(26, 22), new Vector2(12, 42));
            crawlMaskInfo = new RectMaskInfo(new Vector2(26, 44), new Vector2(12, 20));
            wallSlideMaskInfo = new RectMaskInfo(new Vector2(26, 22), new Vector2(12, 20));
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions,
                100);
        }
        public override void ResetToLayer()
        {
            // The sword tile is removed and then re-added after the base reset, so it is not added
            // to charLayer twice.
            base.ResetToLayer();
            charLayer.RemoveTile(sword.Tile);
            charLayer.AddTile(sword.Tile);

        }
        /// <summary>
        /// With relativeShoulderButtons, the shoulder on the side being faced counts: right when
        /// facing right, left when facing left. Otherwise only the right shoulder counts.
        /// </summary>
        protected Boolean AimUpPressed()
        {
            if (relativeShoulderButtons)
                return FaceRight && controls["RightShoulder", true] || !FaceRight && controls["LeftShoulder", true];
            else
                return controls["RightShoulder", true];
        }
        /// <summary>
        /// A flip that ends in a landing also ends the weapon's attack; nothing changes while the
        /// base reports the fall is still going on.
        /// </summary>
        protected override Boolean EndFall()
        {
            Boolean endFall = base.EndFall();
            if (!endFall) return false;

            if (IsAnim(anim_Flip))
            {
                weapon.Finish();
            }

            return true;
        }
        public override void SetBail()
        {
            base.SetBail();
            sword.EnableFlipAttacking();
        }
        public override void CheckStand()
        {
            // Standing is not checked at all while the weapon is attacking.
            if (weapon.IsAttacking)
                return;

            base.CheckStand();
        }
        public override void CheckWallSlide()
        {
            if (IsAnim(anim_Shoryuken))
                return;

            base.CheckWallSlide();
        }
        /// <summary>
        /// State 9 is the slide. A call made while already sliding returns early and leaves
        /// slideCounter alone, so it cannot refill a running slide.
        /// </summary>
        public void SetSlide()
        {
            if (states.Contains(9)) return;

            states.Add(9);
            slideCounter = 9;
        }
        /// <summary>
        /// Starts a slide at 7 (9 * 7 / 9) instead of 9. If a slide is already running, SetSlide
        /// returns early but the counter is still set to 7.
        /// </summary>
        public void SetShoulderBarge()
        {
            SetSlide();
            slideCounter = 9 * (7.0f / 9.0f);
        }
        /// <summary>
        /// Each update lowers slideCounter by 0.4 * timeDelta and moves by slideCounter * timeDelta
        /// along WalkDir, negated when facing left, so the push fades out. At timeDelta 1 a full
        /// slide steps 8.6, 8.2, ... 0.2, about 97 units over 22 updates. It ends on the 23rd
        /// update, when the counter drops below 0, by finishing the sword and removing state 9.
        /// </summary>
        public void HandleSlide()
        {
            // The shoulder barge holds on its first frame; the countdown begins once the animation
            // moves past that frame.
            if (IsAnim(anim_ShoulderBarge)&&tile.CurrentAnimation.CurFrame==0) return;

            Single decreaseAmount = timeDelta * 0.4f;
            slideCounter -= decreaseAmount;
            if (slideCounter < 0)
            {
                sword.Finish();
                states.Remove(9);
                return;
            }

            float x = timeDelta;
            if (!FaceRight) x *= -1;

            Pos += (slideCounter * x) * WalkDir;
        }
        /// <summary>
        /// Any running sword attack is finished before the crawl starts.
        /// </summary>
        protected override void SetCrawl()
        {
            if (sword.IsAttacking)
            {
                sword.Finish();
            }
            base.SetCrawl();
        }
        /// <summary>
        /// Slide and shoryuken movement run before base.Update, so the position and speed changes
        /// they make are in place when the base update runs.
        /// </summary>
        public override void Update()
        {
            if (states.Contains(9))
                HandleSlide();

            if (shoryuken)
                HandleShoryuken();

            base.Update();
        }
        /// <summary>
        /// The ground phase waits for the current animation to finish, then jumps at 1.1 times
        /// jumping.TargetSpeed with a leap of 3 toward the side being faced. In the air phase the
        /// leap shrinks by 0.2 * timeDelta each update, starting in that same update, and the move
        /// ends once the leap passes 0.5 the other way. Facing right at timeDelta 1 it runs 2.8,
        /// 2.6, ... and falls below -0.5 after 18 updates; then leapSpeed is zeroed and both flags
        /// clear.
        /// </summary>
        protected void HandleShoryuken()
        {
            
            if (tile.CurrentAnimation.Finished && !airShoryuken)
            {
                StartJump();
                jumpSpeed = jumping.TargetSpeed *1.1f ;

                Single tempLeap = 3;
                leapSpeed = FaceRight ? tempLeap : -tempLeap;
                airShoryuken = true;
                SoundEngine.PlaySound("shoryuken");
            }

            if (airShoryuken)
            {
                Single d = 0.2f;
                Single maxLeap = 0.5f;
                if (FaceRight)
                {
                    leapSpeed -= timeDelta * d;
                    if (leapSpeed < -maxLeap)
                    {
                        leapSpeed = 0;
                        airShoryuken = false;
                        shoryuken = false;
                    }
                }
                else
                {
                    leapSpeed += timeDelta * d;
                    if (leapSpeed > maxLeap)
                    {
                        leapSpeed = 0;
                        airShoryuken = false;
                        shoryuken = false;
                    }
                }
            }
        }
        /// <summary>
        /// Starts the ground phase and cancels any slide. airShoryuken is cleared because
        /// TakeDamage clears only shoryuken, and a leftover air phase would otherwise skip the
        /// wait.
        /// </summary>
        public void SetShoryuken()
        {
            shoryuken = true;
            airShoryuken = false;
            states.Remove(9);
        }
        

        protected override void SetRunAnim(Boolean runRight)
        {
            base.SetRunAnim(runRight);
        }
        /// <summary>
        /// Switches to the fall animation only when not flipping, not already falling, not
        /// attacking and not on a hill. A finishing sword attack turns animation back on here,
        /// which SetDiveJump turns off.
        /// </summary>
        protected override void SetFallAnim()
        {
            if (!IsAnim(flipAnim) && !IsAnim(fallAnim) && !weapon.IsAttacking
                && !Collision.Hill)
            {
                SetAnimation(fallAnim);
            }

            if (weapon.IsAttacking && sword.InFinishingAttack)
            {
                tile.Animate = true;
            }
        }
        /// <summary>
        /// Runs after the base fall handling and only while state 3 is present. During a finishing
        /// attack, gravity grows by an extra terrain.Gravity * timeDelta, with timeDelta capped at
        /// 1 so a long frame adds at most one step's worth. Once the sword reports it can finish,
        /// the attack ends and the fall animation is chosen again.
        /// </summary>
        protected override void HandleFall()
        {
            base.HandleFall();
            if (!states.Contains(3))
                return;

            if (sword.InFinishingAttack)
            {
                Single timeMax = timeDelta;
                if (timeMax > 1) timeMax = 1;
                Gravity += terrain.Gravity * timeMax;
            }

            if (sword.CanFinishAttack)
            {
                sword.Finish();
                SetFallAnim();
            }
        }
        public override void Destroy()
        {
            // The isDead guard keeps a second call from restarting the death animation or
            // deadTime.
            if (isDead) return;

            base.Destroy();
            tile.Roll = 0;
            SetAnimation(anim_Die);
            deadTime = TimeHelper.GetTotalTicks;


            states.Remove(3);
            states.Remove(1);
            states.Remove(9);
            controls.Enable = false;
            // Gravity applies to the mask again, so the dead body falls.
            MaskIgnoreGravity = false;
        }
        /// <summary>
        /// Jumps at 0.75 times jumping.TargetSpeed with no sideways leap and cancels any slide.
        /// Animation freezes on its current frame until TakeDamage or the finishing-attack branch
        /// of SetFallAnim turns it back on.
        /// </summary>
        public void SetDiveJump()
        {
            leapSpeed = 0;
            tile.Animate = false;
            states.Remove(9);
            StartJump();
            jumpSpeed = jumping.TargetSpeed * 0.75f;
        }
        /// <summary>
        /// Returns false without calling the base when a guard applies. The guards are: difficulty
        /// 0 during a finishing sword attack, unless on its last frame; the shoulder barge;
        /// flipping while the sword attacks; and the shoryuken ground phase. A hit during the final
        /// combo unfreezes enemies even when a later guard blocks the damage.
        /// </summary>
        public override Boolean TakeDamage(Character giver, Single damage, Boolean stun)
        {
            if (Parasitus.GameDifficulty == 0)
            {
                if (sword.InFinishingAttack)
                {
                    if (tile.CurrentAnimation.CurFrame != tile.CurrentAnimation.NumFrames - 1)
                    {
                        return false;
                    }
                }
            }

            if (IsAnim(anim_FinalCombo))
            {
                ObjectLayer.FreezeEnemy = false;
            }

            if (IsAnim(anim_ShoulderBarge))
                return false;

            if (IsFlipping && sword.IsAttacking)
                return false;

            if (shoryuken && !airShoryuken)
                return false;

            Boolean didDamage = base.TakeDamage(giver, damage, stun) ;

            // A landed hit cancels the slide and the shoryuken, resumes any frozen animation and
            // ends the sword attack.
            if (didDamage)
            {
                states.Remove(9);
                tile.Animate = true;
                shoryuken = false;
                if(sword.IsAttacking)
                {
                    sword.Finish();
                }
            }

            return didDamage;
        }
        /// <summary>
        /// Unlike Destroy, it removes the body tile from the tile layer and marks the object
        /// inactive, with no death animation.
        /// </summary>
        public override void CompletelyKill()
        {
            states.Remove(3);
            states.Remove(1);
            controls.Enable = false;
            MaskIgnoreGravity = false;
            ObjectLayer.TileLayer.RemoveTile(tile);
            isActive = false;
        }
    }
}
