/*
 * Drives a boss character as a state machine: Update runs one handler per frame for the current
 * state. The fight starts with a hidden Entry sequence, then cycles through Wait and one of three
 * attacks: Move, Jump or ShootBeam. Each Set method switches state, zeroes the shared counter and
 * usually starts an animation; the attack handlers call SetWait when they are done, and HandleWait
 * calls ChooseNextAttack, which uses lastMove to weigh against repeating an attack. The
 * constructor builds the beam particle layer and a flame sound that is afterwards only paused and
 * resumed, and SetVariables loads the timing values from the variables file.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Rennovia;
using System.Xml.Linq;
using System.Globalization;
using Microsoft.Xna.Framework.GamerServices;


namespace Parasitus
{
    public class BehemothAI1 : EnemyAI
    {

        /// <summary>
        /// State ids stored in the inherited state field and in lastMove; Wait is 0, so a fresh
        /// lastMove counts as Wait.
        /// </summary>
        public class A1States : IAIStates
        {
            public const int Wait = 0;
            public const int Move = 1;
            public const int ShootBeam = 2;
            public const int Jump = 3;
            public const int Entry = 4;
        }


        /// <summary>
        /// The cast holds because the constructor only accepts a Behemoth.
        /// </summary>
        protected Behemoth behemoth { get { return (Behemoth)character; } }
        

        protected int lastMove = 0;

        /// <summary>
        /// Shared timer whose meaning depends on the state: elapsed wait time, the pause before
        /// walking, the number of edge turns while walking, or how long the beam has fired; every
        /// Set method zeroes it.
        /// </summary>
        protected float counter;

        protected int waitLimit;
        protected float walkLimit;
        /// <summary>
        /// How long, in timeDelta units, the mouth stays open and the beam emits.
        /// </summary>
        protected float beachChargeLimit = 200;

        /// <summary>
        /// Time since beamMask was last sent back to the beam origin; it wraps every 10 units.
        /// </summary>
        protected float beamCounter = 0;
        protected bool preWalked;
        /// <summary>
        /// Limits the screen shake and thud to one per step; cleared while Walk holds the body
        /// still.
        /// </summary>
        protected bool shookFrame;
        protected CustomParticleSystem beam;
        protected Cue flameCue;
        /// <summary>
        /// Small 8 by 8 hit box that slides along the beam to test for heroes.
        /// </summary>
        protected RectangleF beamMask;

        protected float baseWalkSpeed;
        protected bool hasShot = false;
        protected bool movingHeadUp = false;
        protected bool pastHorz = false;
        


        public BehemothAI1(Behemoth ownerCharacter)
            : base(ownerCharacter, StringHelper.Home + "Variables\\Behemoth\\BehemothAI1.txt")
        {
            movingHeadUp = false;
            shookFrame = false;
            beachChargeLimit = 200; beamCounter = 0;


            string path = StringHelper.Home + "Effects\\\\Behemothbreath.xml";
            XElement node = RennoviaGlobal.GetRootNode(path);
            // Emission stays off until EnableBeam turns it on.
            beam = new CustomParticleSystem(ownerCharacter.ObjectLayer.SceneManager, Vector3.Zero, camera, 2, name + "_Beam");
            beam.Import(node);
            beam.AutoAdding = false;

            sceneManager.AddLayer(beam);

            beamMask = new RectangleF(0, 0, 8, 8);
            // Playing and pausing the cue at once lets the beam code just call Resume and Pause on
            // the same cue.
            flameCue = SoundEngine.GetCue("flameblast");
            flameCue.Play();
            flameCue.Pause();

            SetEntry();
        }

        public override void ResetAI()
        {
        }

        /// <summary>
        /// Stops beam emission and the flame sound without changing the AI state.
        /// </summary>
        public void DisableParticles()
        {
            beam.AutoAdding = false;
            flameCue.Pause();
        }

        public override void Dispose()
        {
            flameCue.Dispose();
            beam.Dispose();
            base.Dispose();
        }

        public override void SetVariables()
        {
            // The entries are, in order, the wait limit, the walk limit (read as an integer) and
            // the base walk speed; the speed uses the invariant culture so a '.' decimal point
            // parses on any locale, and fewer than three entries throws.
            List<string> ruleBook = StringHelper.GetVariables(varPath);
            waitLimit = Convert.ToInt32(ruleBook[0]);
            walkLimit = Convert.ToInt32(ruleBook[1]);
            baseWalkSpeed = float.Parse(ruleBook[2], CultureInfo.InvariantCulture.NumberFormat);
        }


        public override void Update()
        {
            switch (state)
            {
                case A1States.Wait:
                    HandleWait();
                    break;
                case A1States.Move:
                    HandleMove();
                    break;
                case A1States.ShootBeam:
                    HandleShootBeam();
                    break;
                case A1States.Jump:
                    HandleJumpAttack();
                    break;
                case A1States.Entry:
                    HandleEntry();
                    break;
            }
        }


        protected void ChooseNextAttack()
        {
            // When not facing the hero, Move is forced unless the last move was already Move.
            if (!character.isFacingHero && lastMove != A1States.Move)
            {
                SetMove();
                return;
            }

            // A roll below 10, 20 or 30 picks Move, Jump or ShootBeam; if the pick equals
            // lastMove, a second roll swaps it (Move for Jump, Jump or ShootBeam for Move) unless
            // it is 0, so a first roll of 15 after a jump with a second roll of 2 gives Move.
            int result = Gus.NextInt(0, 30);
            if (result < 10)
            {
                if (lastMove == A1States.Move)
                {
                    result = Gus.NextInt(0, 4);
                    if (result > 0)
                    {
                        SetJumpAttack();
                        return;
                    }
                }
                SetMove();
            }
            else if (result < 20)
            {
                if (lastMove == A1States.Jump)
                {
                    result = Gus.NextInt(0, 4);
                    if (result > 0)
                    {
                        SetMove();
                        return;
                    }
                }
                SetJumpAttack();
            }
            else if (result < 30)
            {
                if (lastMove == A1States.ShootBeam)
                {
                    result = Gus.NextInt(0, 4);
                    if (result > 0)
                    {
                        SetMove();
                        return;
                    }
                }
                SetShootBeam();
            }
        }


        protected void HandleJumpAttack()
        {
            if (state != A1States.Jump)
                return;

            if (!behemoth.isAirborne)
            {
                // Take-off happens on the frame whose FrameTime is 320, with a leap speed of 4 in
                // the facing direction.
                if (behemoth.Actor.CurrentAnim.CurrentFrame.FrameTime == 320)
                {
                    behemoth.LeapSpeed = behemoth.FaceRight ? 4 : -4;
                    behemoth.StartJump();
                }
            }
            else
            {
                behemoth.CheckCollision(behemoth.collStrength);
            }

            // Returns to Wait only after the animation has ended and the boss has landed.
            if (behemoth.Actor.CurrentAnim.Finished && !behemoth.isAirborne)
                SetWait();
        }

        protected void HandleShootBeam()
        {
            if (state != A1States.ShootBeam)
                return;

            // On the frame with FrameTime 160 the head opens, the beam starts and the body
            // animation freezes; hasShot keeps this from repeating after the beam closes.
            if (!behemoth.mouthOpen && behemoth.Actor.CurrentAnim.CurrentFrame.FrameTime == 160 && !hasShot)
            {
                behemoth.Head.SetAnimation(1);
                EnableBeam();
                behemoth.Actor.CurrentAnim.Animate = false;
            }
            if (behemoth.mouthOpen)
            {
                counter += timeDelta;
                // After beachChargeLimit (200) the head closes, the body animation resumes and
                // emission and sound stop.
                if (counter > beachChargeLimit)
                {
                    behemoth.Head.SetAnimation(0);
                    behemoth.Actor.CurrentAnim.Animate = true;
                    beam.AutoAdding = false;
                    flameCue.Pause();
                    hasShot = true;
                }
                else
                {
                    HandleBeamCollision();


                }
            }

            // The body animation is frozen while the beam fires, so it can only finish, and return
            // to Wait, after the beam ends.
            if (behemoth.Actor.CurrentAnim.Finished)
            {
               SetWait();
            }

        }

        

        protected void HandleBeamCollision()
        {
            beamCounter += timeDelta;
            // The mask moves against the beam's gravity scaled by 0.01; EnableBeam gives gravity
            // an X sign opposite to the facing, so the mask travels out in front of the boss.
            beamMask.Pos += new Vector2(beam.Settings.Gravity.X, beam.Settings.Gravity.Y) * -0.01f;

            // Every 10 time units the mask jumps back to the beam origin and FinishAttack is
            // called, so the sweep repeats along the beam.
            if (beamCounter > 10)
            {
                beamCounter = 0;
                beamMask.Pos = beam.Pos;

                behemoth.FinishAttack();
            }

            Character target = terrain.IsCollidingWithHero(beamMask);
            if (target != null)
            {
                character.CheckAttack(target.Rect, 4);
            }


        }

        protected void SetEntry()
        {
            // The boss starts hidden, facing right, in walk animation 4, until HandleEntry reveals
            // it.
            state = A1States.Entry;
            behemoth.Actor.Visible = false;
            behemoth.Actor.FaceRight = true;
            character.SetAnimation(4);
            counter = 0;
        }

        protected void HandleEntry()
        {
            BipedalCharacter hero = character.ClosestHero();
            // Entry takes two steps: the closest hero must first pass x 450 and then come back
            // below 400 before the boss appears, the music pauses and every hero's controls are
            // disabled.
            if (hero.PosX > 450 && !pastHorz)
                pastHorz = true;

            if (hero.PosX < 400 && !behemoth.Actor.Visible && pastHorz)
            {
                behemoth.Actor.Visible = true;
                SoundEngine.PauseBGM();

                foreach (Hero h in objectLayer.Heroes)
                {
                    h.Controls.Enable = false;
                }
            }

            if (!behemoth.Actor.Visible)
                return;

            if (behemoth.Actor.CurrentAnimIndex == 4)
                Walk(baseWalkSpeed * timeDelta);

            if (behemoth.Actor.CurrentAnim.Finished)
            {
                // Walk cycles repeat until the boss is past x 240; then controls come back,
                // animation 1 plays with a sound and an open head, and when it ends the head
                // closes, boss music starts and the fight begins in Wait.
                if (PosX > 240)
                {
                    foreach (Hero h in objectLayer.Heroes)
                    {
                        h.Controls.Enable = true;
                    }
                    if (behemoth.Actor.CurrentAnimIndex != 1)
                    {
                        behemoth.SetAnimation(1);
                        SoundEngine.PlaySound("CyborgGladiator");
                        behemoth.Head.SetAnimation(1);
                    }
                    else
                    {
                        

                        behemoth.Head.SetAnimation(0);
                        character.SetBossBattleBGM();
                        SetWait();


                        // In trial mode the game switches to the buy screen at this point.
                        if (Guide.IsTrialMode)
                            GameScreen.ChangeStage("gotobuygamescreen");


                    }
                }
                else
                    character.SetAnimation(4);
            }
        }

        protected void EnableBeam()
        {
            beam.AutoAdding = true;
            SoundEngine.PlaySound("CyborgGladiator");
            flameCue.Resume();
            Vector2 pos = behemoth.CentrePos;
            float gy = beam.Settings.Gravity.X;
            if (behemoth.FaceRight)
            {
                // The emission origin sits 68 right or 72 left of the centre, and 38 up.
                pos.X += 68;
                // Gravity.X still holds the previous beam's value, so only its magnitude is kept
                // and the sign is set against the facing; with both facing flags true a stored X
                // of 3 gives gravity (-3, -3, 0).
                gy = -System.Math.Abs(gy);
            }
            else
            {
                pos.X -= 72;
                gy = System.Math.Abs(gy);
            }
            pos.Y -= 38;
            beam.Settings.Gravity = new Vector3(gy, FaceRight ? gy : -gy, 0);
           
            beam.Pos = pos;
        }
        

        protected void HandleWait()
        {
            counter += timeDelta;
            // After waitLimit the idle animation stops looping, so Wait lasts at least waitLimit
            // plus the rest of the current cycle, and the next attack is chosen when it ends.
            if (counter >= waitLimit)
                behemoth.Actor.Anims[0].Loop = false;

            if (behemoth.Actor.CurrentAnim.Finished)
                ChooseNextAttack();
        }


        protected void HandleMove()
        {
            // Pauses 100 time units before walking under SetMove's TimeMultiplier of 4; walking
            // then runs at multiplier 2.
            if (!preWalked)
            {
                counter += timeDelta;
                if (counter > 100)
                {
                    preWalked = true;
                    counter = 0;
                    behemoth.Actor.TimeMultiplier = 2;
                    character.SetAnimation(4);
                }
                else
                    return;
            }
            behemoth.CheckCollision(behemoth.collStrength);

            float result = baseWalkSpeed * timeDelta;
            Walk(result);


            if (behemoth.Actor.CurrentAnim.Finished)
            {
                float testPos = System.Math.Abs(character.CentrePos.X - 392f);
                // Checked only at the end of each walk cycle, with counter now counting edge
                // turns: with a walkLimit of 2 the boss turns twice, then stops at the first cycle
                // end with its centre between 264 and 520.
                if (counter >= walkLimit && testPos < 128)
                {
                    SetWait();
                    return;
                }
                // Past x 672 facing right, or below -160 facing left, the boss turns, counts the
                // turn and calls FinishAttack.
                if (FaceRight && PosX > 672)
                {
                    counter += 1f;
                    behemoth.SetFaceRight(false);
                    character.FinishAttack();
                }
                if (!FaceRight && PosX < -160)
                {
                    counter += 1f;
                    behemoth.SetFaceRight(true);
                    character.FinishAttack();
                }
                character.SetAnimation(4);
            }

        }


        protected void Walk(float speed)
        {
            // Adds a bonus of baseWalkSpeed times the missing share of health times 0.05, which is
            // zero at full health; the total is negated when facing left.
            speed = speed + (baseWalkSpeed * (1 - character.Health / character.MaxHealth) * 0.05f);
            if (!behemoth.FaceRight)
                speed *= -1;

            TweenAnimation ta = behemoth.Actor.CurrentAnim;
            // The body holds still while AnimTime is between 320 and 480 or between 800 and 960;
            // the first moving frame after each hold shakes the screen and plays the thud once.
            if(!((ta.AnimTime > 320 && ta.AnimTime < 480) || (ta.AnimTime > 800 && ta.AnimTime < 960)))
            {
                PosX += speed;
                if (!shookFrame)
                {
                    objectLayer.ShakeScreen(true);
                    shookFrame = true;
                    SoundEngine.PlaySound("thud");
                }
            }
            else
            {
                shookFrame = false;
            }
        }


        protected void SetJumpAttack()
        {
            character.SetAnimation(3);
            state = A1States.Jump;
            lastMove = A1States.Jump;
            counter = 0;
        }

        protected void SetShootBeam()
        {
            character.SetAnimation(2);
            state = A1States.ShootBeam;
            counter = 0;
            beamCounter = 0;
            movingHeadUp = true;
            // Cleared so the mouth can open once in this attack.
            hasShot = false;
            lastMove = A1States.ShootBeam;

        }

        protected void SetWait()
        {
            state = A1States.Wait;
            counter = 0;
            // Restores the looping that HandleWait turns off.
            behemoth.Actor.Anims[0].Loop = true;
            character.SetAnimation(0);
        }

        protected void SetMove()
        {
            // Starts no animation, so the current one keeps playing through HandleMove's pause;
            // idle animation 0 is set to loop again for that.
            state = A1States.Move;
            counter = 0;
            preWalked = false;
            behemoth.Actor.TimeMultiplier = 4;
            behemoth.Actor.Anims[0].Loop = true;
            lastMove = A1States.Move;
        }


    }


}
