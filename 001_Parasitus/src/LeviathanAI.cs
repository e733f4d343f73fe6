/*
 * Drives the Leviathan boss as a state machine kept in state. Update applies hover movement, then
 * calls the handler for the current state. The boss starts as a frozen grey statue. A hit calls
 * Awake, colour returns over 300 units of time, and then the cycle runs Wait and PatrolStrike.
 * Once health is 60 or lower and no minion is active, it summons minions, which leads back into
 * PatrolStrike. The counter field is reset by every Set method and reused as each state's timer,
 * and four sound cues are resumed and paused as states change.
 */
using System;
using System.Collections.Generic;
using Rennovia;
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Audio;

namespace Parasitus
{
    public class LeviathanAI : EnemyAI
    {
        #region members

        protected Vector2 direction;
        protected float counter;

        /// <summary>
        /// waitLimit and horizontalReach are read from LeviathanAI.txt in that order.
        /// </summary>
        protected int waitLimit;
        protected float beachChargeLimit;

        protected float beamCounter;

        protected float horizontalReach;
        protected int numStrikes, strikes;

        protected CustomParticleSystem leviathanDust;

        protected bool movingLeft;
        protected bool striking;
        protected bool finishSwing;
        protected bool awake;

        // sounds
        protected Cue wingsFlap, wingsFlapFast, ballSummon, depretifying;

        protected float collStrength = 5;

        #endregion

        #region properties

        /// <summary>
        /// Thunder and Charge have no case in Update, so in those states only Fly runs.
        /// </summary>
        public class LeviathanAIStates : IAIStates
        {
            public const int Wait = 0;
            public const int PatrolStrike = 1;
            public const int Thunder = 2;
            public const int GhostMinions = 3;
            public const int Charge = 4;
            public const int Statue = 5;
        }


        protected Leviathan leviathan { get { return (Leviathan)character; } }
       
        #endregion

        #region constructor

        public LeviathanAI(Leviathan ownerCharacter)
            : base(ownerCharacter, StringHelper.Home + "Variables\\Leviathan\\LeviathanAI.txt")
        {
            // SetStatue needs the boss's actor and wings, which Leviathan.LoadActor builds before
            // creating this AI.
            SetStatue();

            XElement node = RennoviaGlobal.GetRootNode(StringHelper.Home + "Effects\\\\leviathandust.xml");
            leviathanDust = new CustomParticleSystem(leviathan.SceneManager, Vector3.Zero, leviathan.ObjectLayer.LayerCamera, 1, leviathan.Name + "dust");
            leviathanDust.Import(node);
            leviathan.SceneManager.AddLayer(leviathanDust);
            leviathanDust.AutoAdding = false;

            // sounds
            wingsFlap = SoundEngine.GetCue("wingsflap");
            wingsFlapFast = SoundEngine.GetCue("wingsflapfast");
            depretifying = SoundEngine.GetCue("leviathanawake");
            ballSummon = SoundEngine.GetCue("leviathanballs");
            // Each cue is started and then paused at once, so later code can bring it in with
            // Resume and test IsPaused.
            wingsFlap.Play();
            wingsFlapFast.Play();
            depretifying.Play();
            ballSummon.Play();
            wingsFlap.Pause();
            wingsFlapFast.Pause();
            depretifying.Pause();
            ballSummon.Pause();
        }
        #endregion

        #region methods

        public override void ResetAI() { return; }

        public override void Dispose()
        {
            base.Dispose();
            depretifying.Dispose();
            ballSummon.Dispose();
            wingsFlap.Dispose();
            wingsFlapFast.Dispose();
        }

        public override void SetVariables()
        {
            List<string> variables = StringHelper.GetVariables(varPath);
            int i = 0;

            waitLimit = Convert.ToInt32(variables[i++]);
            // The value goes through ToInt32, so the file has to hold a whole number even though
            // the field is a float.
            horizontalReach = Convert.ToInt32(variables[i++]);
        }

        /// <summary>
        /// Runs both actors at 4 and swaps the slow flap sound for the fast one; SetStandardAnim
        /// reverses this at 3.
        /// </summary>
        protected void SetFastAnim()
        {
            leviathan.Actor.TimeMultiplier = 4;
            leviathan.Wings.TimeMultiplier = 4;

            wingsFlap.Pause();
            if (wingsFlapFast.IsPaused)
                wingsFlapFast.Resume();
        }

        protected void SetStandardAnim()
        {
            leviathan.Actor.TimeMultiplier = 3;
            leviathan.Wings.TimeMultiplier = 3;

            wingsFlapFast.Pause();
            if (wingsFlap.IsPaused)
                wingsFlap.Resume();
        }

        public override void Update()
        {
            // A statue does not hover or get clamped.
            if (state != LeviathanAIStates.Statue)
                Fly();

            // run the current state
            switch (state)
            {
                case LeviathanAIStates.Wait:
                    Wait();
                    break;
                case LeviathanAIStates.PatrolStrike:
                    PatrolStrike();
                    break;
                case LeviathanAIStates.GhostMinions:
                    SummonMinions();
                    break;
                case LeviathanAIStates.Statue:
                    HandleStatue();
                    break;
            }
        }

        protected void Fly()
        {
            #region boundaries
            // Keeps the position inside x 0..760 and y 0..160.
            if (PosX < 0)
                PosX = 0;
            if (PosY < 0)
                PosY = 0;
            if (PosX > 768 - 8)
                PosX = 768 - 8;
            if (PosY > 240 - 80)
                PosY = 240 - 80;
            #endregion

            // Flapping gives lift: on wing frames with FrameTime 0 the boss rises by 2·timeDelta
            // while it is more than 32 below the camera top. On other frames it sinks at half that
            // unless something is below it. For example, timeDelta 1 gives 2 up and 1 down.
            float speed = timeDelta * 2;
            if (leviathan.Wings.CurrentAnim.CurrentFrame.FrameTime == 0)
            {
                if (PosY > character.ObjectLayer.LayerCamera.TopLeftPos.Y + 32)
                    PosY -= speed;
            }
            else
            {
                if (!character.BodyMask.TerrainObject.Collisions.Bottom)
                    PosY += speed * 0.5f;
            }
        }

        protected void SetWait()
        {
            state = LeviathanAIStates.Wait;
            character.SetAnimation(Leviathan.anim_Wait);
            counter = 0;

            SetStandardAnim();
        }

        protected void Wait()
        {
            counter += timeDelta;

            // Once the wait runs past waitLimit, SetMinions decides between summoning and a
            // patrol.
            if (counter > waitLimit)
            {
                SetMinions();
            }

            if (!character.isFacingHero)
            {
                leviathan.SetFaceRight(character.DirFromHero.X > 0);
            }
        }

        protected void SetPatrolStrike()
        {
            state = LeviathanAIStates.PatrolStrike;
            // Five strikes per patrol; FindStrikeDirection resets counter, so the opening pause
            // counts from 0.
            numStrikes = 5;
            FindStrikeDirection();
            finishSwing = false;
            striking = false;
            strikes = 0;

            SetFastAnim();
        }

        protected void PatrolStrike()
        {
            // striking stays false only for the first 100 units after SetPatrolStrike, so this
            // pause happens once per patrol, not before each strike.
            if (!striking)
            {
                counter += timeDelta;
                if (counter < 100)
                    return;
                else
                    striking = true;
            }

            if (strikes >= numStrikes)
            {
                SetMinions();
                return;
            }

            float speed = timeDelta * 3;

            // dash quickly, move more slowly for getting in position
            if (finishSwing)
                speed *= 1.5f;
            else
                counter += timeDelta;

            Pos += direction * speed;

            // A swing starts when the approach passes 100 units, or when the boss is within 32
            // vertically and 64 horizontally of the hero. counter then times the swing.
            if (counter > 100 ||
                (character.VerticalDistanceFromHero < 32 && character.HorizontalDistanceFromHero < 64 && !finishSwing))
            {
                finishSwing = true;
                counter = 0;
                character.SetAnimation(Leviathan.anim_Strike);
            }

            // For the 50-unit swing, collisions are checked with collStrength every frame.
            // Afterwards the boss re-aims, which also resets counter and the wait animation, and
            // counts the strike.
            if (finishSwing)
            {
                counter += timeDelta;
                leviathan.CheckCollision(collStrength);

                if (counter > 50)
                {
                    FindStrikeDirection();
                    finishSwing = false;
                    strikes++;

                    // update attacks struck
                    leviathan.FinishAttack();
                }
            }
        }

        protected void FindStrikeDirection()
        {
            // Aims straight at the hero's direction as a unit vector and faces that way.
            direction = character.DirFromHero;
            direction.Normalize();
            if (leviathan.Actor.CurrentAnimIndex != Leviathan.anim_Wait)
                character.SetAnimation(Leviathan.anim_Wait);

            leviathan.Actor.FaceRight = direction.X > 0;

            counter = 0;
        }

        protected void SetMinions()
        {
            // While a minion is active or health is above 60, summoning is skipped and the boss
            // alternates: from Wait it patrols, otherwise it waits. With 80 health on normal
            // difficulty this loop repeats until health reaches 60; on Easy, 50 health allows a
            // summon at once.
            if (leviathan.ActiveMinions || leviathan.Health > 60)
            {
                if (state == LeviathanAIStates.Wait)
                    SetPatrolStrike();
                else
                    SetWait();
                return;
            }
            
            state = LeviathanAIStates.GhostMinions;
            leviathan.SetAnimation(Leviathan.anim_SummonMinions);
            counter = 0;
            finishSwing = false;

            ballSummon.Resume();
        }

        protected void SummonMinions()
        {
           // The summon animation is held on its frame with FrameTime 160. On the first frame
           // there, counter is still exactly 0 as SetMinions left it, so the animation freezes and
           // the minions appear. The summon sound stops after 200 and the animation resumes after
           // 500; finishSwing marks the hold as done so it isn't repeated.
           if (leviathan.Actor.CurrentAnim.CurrentFrame.FrameTime == 160 && !finishSwing)
           {
               if (counter > 500)
               {
                   leviathan.Actor.CurrentAnim.Animate = true;
                   finishSwing = true;
               }
               else
               {
                   if (counter > 200 && !ballSummon.IsPaused)
                        ballSummon.Pause();

                   if (counter == 0)
                   {
                       leviathan.Actor.CurrentAnim.Animate = false;
                       SetFastAnim();
                       leviathan.ActivateMinions();
                   }
                   counter += timeDelta;
               }
           }

            // When the summon animation finishes, the boss goes straight into a patrol, not back
            // to Wait.
            if (leviathan.Actor.CurrentAnim.Finished)
            {
                SetPatrolStrike();
            }
        }

        protected void SetStatue()
        {
            state = LeviathanAIStates.Statue;
            awake = false;
            counter = 0;

            // Saturation 0 shows both actors in greyscale; HandleStatue raises it on waking.
            leviathan.Actor.Shader.SetCurrentTechnique("Saturate");
            leviathan.Actor.Shader.Parameters["saturation"].SetValue(0);
            leviathan.Wings.Shader.SetCurrentTechnique("Saturate");
            leviathan.Wings.Shader.Parameters["saturation"].SetValue(0);
            leviathan.Actor.SetAnimation(Leviathan.anim_Wait);
            // Wings show animation 1 and both actors are frozen until the statue wakes.
            leviathan.Wings.SetAnimation(1);
            leviathan.Actor.CurrentAnim.Animate = false;
            leviathan.Wings.CurrentAnim.Animate = false;
        }

        public void Awake()
        {
            // Repeated hits while waking do nothing more.
            if (awake)
                return;

            awake = true;
            // Dust starts at the boss centre and the awakening sound replaces the background
            // music.
            leviathanDust.AutoAdding = true;
            leviathanDust.Pos = this.leviathan.CentrePos;

            depretifying.Resume();
            SoundEngine.PauseBGM();
        }

        protected void HandleStatue()
        {
            // The wings are marked changed on every frame, including before waking.
            leviathan.Wings.IsChanged = true;

            if (!awake)
                return;

            counter += timeDelta;
            // Shakes sideways by up to 0.5 while coming to life.
            leviathan.PosX += (float)Math.Sin(TimeHelper.GetRandTicks * 0.1f) * 0.5f;
            // Saturation rises linearly with counter, e.g. 150 gives 0.5 and 300 gives 1.
            float value = counter / 300;
            leviathan.Actor.Shader.Parameters["saturation"].SetValue(value);
            leviathan.Wings.Shader.Parameters["saturation"].SetValue(value);

            // From 300 on, the wings play their animation. When it finishes, the wings switch to
            // the wait animation, the body animates, dust stops, battle music starts and SetWait
            // begins the fight. The awakening cue is stopped on every frame from 300 on.
            if (counter >= 300)
            {
                leviathan.Wings.CurrentAnim.Animate = true;
                if(leviathan.Wings.CurrentAnim.Finished)
                {
                    leviathan.Wings.SetAnimation(Leviathan.anim_Wait);
                    leviathan.Actor.CurrentAnim.Animate = true;
                    leviathanDust.AutoAdding = false;
                    character.SetBossBattleBGM();
                    SetWait();
                }
                depretifying.Stop(AudioStopOptions.Immediate);
            }
        }
        #endregion
    }
}
