/*
 * Runs a two-phase boss made of a body actor plus a separate head actor, whose limbs are grafted
 * onto the body's torso, and drives it with the nested BatemanAI state machine. The first Destroy
 * call refills health and sets SecondPhase, which moves the hit region from the head to the heart,
 * arms the spike and foot hit boxes, and makes the AI play a one-time transition. The second
 * Destroy call starts the death sequence, which HandleDeath advances each update until
 * CompletelyFaded switches the stage. BatemanAI begins each cycle in Wait, picks an attack in
 * ChooseNextAttack, and each Set method resets the shared counter, preWalked and lockedOn flags.
 * The matching Handle method then runs a prepare phase followed by an active phase, and ends by
 * returning to Wait or Move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennovia;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace Parasitus
{
    class Bateman : SegmentedEnemy
    {
        /// <summary>
        /// Animation indexes for the body actor, passed to SetAnimation; the walk cycle in
        /// HandleMove and HandleSweep is started with index 1 directly.
        /// </summary>
        public const int anim_Wait = 0;
        public const int anim_Walk = 3;
        public const int anim_Jump = 2;
        public const int anim_Die = 3;
        public const int anim_Swipe = 4;

        /// <summary>
        /// Animation indexes for the head actor; the AI states select neck attacks with these, and
        /// Destroy reuses NeckWhack for the death pose.
        /// </summary>
        public const int neckanim_Scan = 0;
        public const int neckanim_PrepareBite = 1;
        public const int neckanim_NeckWhack = 2;
        public const int neckanim_Sweep = 3;
        public const int neckanim_Spitfire = 4;
        public const int neckanim_Transition = 5;
        public const int neckanim_ShootGround = 6;

        protected float collStrength = 3;

        /// <summary>
        /// Neck and head actor, kept invisible after LoadActor; its limbs are also appended to the
        /// body actor's limb list, while its own animation and transform are still driven from
        /// here.
        /// </summary>
        public TweenActor head;
        /// <summary>
        /// Extra head offset, added in UpdateMaskPos after neckDev; it is not assigned in this
        /// class, so it keeps its default of zero unless set elsewhere.
        /// </summary>
        protected Vector2 headDeviation;
        /// <summary>
        /// Fixed offset of (-8, 64), set in LoadActor, that places the head relative to the body
        /// mask in UpdateMaskPos.
        /// </summary>
        protected Vector2 neckDev;
        /// <summary>
        /// Particle layer shared by every hexplosion; AutoAdding is turned off so it only emits
        /// what the hexplosions add.
        /// </summary>
        protected FireParticleSystem fire;
        /// <summary>
        /// Accumulates timeDelta while dead; each time it passes 20 an explosion sound plays and it
        /// restarts from zero.
        /// </summary>
        protected float deathCounter;

        /// <summary>
        /// Six death explosions built in the constructor; the last constructor argument grows by 40
        /// per index, giving 0, 40, 80, 120, 160 and 200.
        /// </summary>
        protected Hexplosion[] hexplosions;
        /// <summary>
        /// A 20 by 20 box that Update recentres on limb 6 each frame; it becomes the only hit
        /// region once SecondPhase is set.
        /// </summary>
        protected RectangleF heartMask;
        protected override float iceResistance
        {
            get
            {
                // Zero ice resistance for this boss.
                return 0;
            }
        }
        
        /// <summary>
        /// When true, the AI randomises its timing and directions, never chooses SpitFire, starts
        /// walking without a wind-up, and leaves the background music alone.
        /// </summary>
        public bool IsProp{get;set;}

        /// <summary>
        /// Gets whether the boss faces right
        /// </summary>
        /// <returns>Whether the boss faces right</returns>
        public override bool FaceRight
        {
            get
            {
                // Returns the opposite of actor.FaceRight because SetFaceRight stores the inverted
                // value on the actor.
                return !actor.FaceRight;
            }
        }

        /// <summary>
        /// Stores the inverse of value on both head and body, so SetFaceRight(true) leaves
        /// actor.FaceRight false and FaceRight reading true. The null check is needed because
        /// LoadActor calls this before the head exists.
        /// </summary>
        public override void SetFaceRight(bool value)
        {
            if (head != null)
            {
                head.FaceRight = !value;
            }
            base.SetFaceRight(!value);
        }

        /// <summary>
        /// Set to true by the first Destroy call and never cleared. It switches IsColliding to the
        /// heart, enables spike and foot damage, and triggers the transition state in the AI.
        /// </summary>
        public bool SecondPhase
        {
            get;
            private set;
        }

        public Bateman(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // Must run first: it creates the actor, the head, the masks and the AI, and the AI
            // constructor already reads body limbs 7 and 16 and the heart limb.
            LoadActor(); //character & head
            // Health depends on difficulty: 48 on normal, 38 on easy and 55 on hard. These values
            // overwrite the maximumHealth passed to the base constructor.
            float healthVal = 48;
            if (Parasitus.GameDifficulty == Difficulty.Easy)
            {
                healthVal = 38;
            }
            if (Parasitus.GameDifficulty == Difficulty.Hard)
            {
                healthVal = 55;
            }
            health = maxHealth = healthVal;



            // Loads the base variables and then the jumping settings. This runs after LoadActor so
            // the values apply to the objects it just built.
            SetVariables();
            isUnflinching = true;
            SecondPhase = false;
            useFire = false;
            IsProp = false;


            deathCounter = 0;
            fire = new FireParticleSystem(SceneManager, Vector3.Zero, camera, 3, "DeathFireBateman");
            // Halves the fire particle lifetime by dividing its ticks by two, so a two-second
            // duration becomes one second.
            fire.Settings.Duration = new TimeSpan(fire.Settings.Duration.Ticks / 2);
            fire.AutoAdding = false;
            SceneManager.AddLayer(fire);

            // Each hexplosion receives the shared fire layer, this boss and the same (64, 80)
            // vector; only the last argument differs.
            hexplosions = new Hexplosion[6];
            for (int i = 0; i < 6; i++)
            {
                hexplosions[i] = new Hexplosion(fire, this, new Vector2(64, 80), 40 * i);
            }


        }

        /// <summary>
        /// Left empty so the boss is never knocked back by this override.
        /// </summary>
        public override void ThrowBack()
        {
            
        }

        public override void SetVariables()
        {
            base.SetVariables();
        
            jumping.SetVariablesFromFile(StringHelper.Home + "Variables\\Frank\\jumping.txt");
        }

        /// <summary>
        /// Only a small box counts as a hit: the head mask during the first phase and the heart
        /// mask during the second. The rest of the body is ignored by this check.
        /// </summary>
        public override bool IsColliding(RectangleF check)
        {
            return RectangleF.IsCollision(check, SecondPhase ? heartMask : ((BatemanAI)ai).HeadMask);
        }

        /// <summary>
        /// The first call while alive does not kill the boss. It refills health to 48 (38 on easy,
        /// 50 on hard) and sets SecondPhase. The second call runs the death setup below, and any
        /// later call returns at the isDead check.
        /// </summary>
        public override void Destroy()
        {
            if (isDead)
            {
                return;
            }
            if (!SecondPhase)
            {
                float healthVal = 48;
                if (Parasitus.GameDifficulty == Difficulty.Easy)
                {
                    healthVal = 38;
                }
                if (Parasitus.GameDifficulty == Difficulty.Hard)
                {
                    healthVal = 50;
                }
                health = maxHealth = healthVal;
                SecondPhase = true;
            }
            else
            {
                //low health
                SetAnimation(anim_Die);
                // Forces the death pose by setting tile 1 in head frames 2 and 3 to a 90-degree
                // rotation. This overwrites the aim angle that HandleNeckWhack writes into the
                // same frames.
                head.SetAnimation(neckanim_NeckWhack);
                SoundEngine.PauseBGM();
                // Lets gravity act on the body during the death animation, undoing
                // RecoverFromDamage, which sets it to ignore gravity.
                MaskIgnoreGravity = false;
                // Clears the character states so no further movement or attacks run; HandleDeath
                // clears them again if any reappear.
                states.Clear();
                health = 0;
                isDead = true;
                SoundEngine.PlaySound("batemandie");
                head.CurrentAnim.FrameList[2].TweenTiles[1].Rot = new Vector3(0, 0, 90);
                head.CurrentAnim.FrameList[3].TweenTiles[1].Rot = new Vector3(0, 0, 90);
            }
        }

        /// <summary>
        /// Unlocks the trooper only when both other worm bosses are also marked as killed, then
        /// switches to the ending cutscene before the base fade handling runs.
        /// </summary>
        protected override void CompletelyFaded()
        {
            if (Parasitus.KilledTowerWorm && Parasitus.KilledMountainWorm)
            {
                Parasitus.UnlockedTrooper = true;
            }
            GameScreen.ChangeStage("CutsceneEnding");
            base.CompletelyFaded();
        }

        /// <summary>
        /// Does nothing until Destroy has marked the boss dead. From then on it advances the
        /// explosions, the head pose, the fade and the explosion sounds on every call.
        /// </summary>
        protected override void HandleDeath()
        {
            if (!isDead)
            {
                return;
            }

            for (int i = 0; i < hexplosions.Length; i++)
            {
                // The explosions run at eight times normal speed.
                hexplosions[i].Update(timeDelta * 8);
            }

            // Whenever states holds anything during death, it is cleared again, the body's terrain
            // collision object is removed, and hasFaded is reset to false.
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
                
                hasFaded = false;
            }

            // Once the head animation passes time 160, it stays frozen until the body's death
            // animation finishes. It then plays until time 320 and stops again, so the neck falls
            // only after the body has collapsed.
            if (head.CurrentAnim.AnimTime > 160)
            {
                if (actor.CurrentAnim.Finished && head.CurrentAnim.AnimTime < 320)
                {
                    head.CurrentAnim.Animate = true;
                }
                else
                {
                    head.CurrentAnim.Animate = false;
                }
            }
            // Fade drops by 1.5 per unit of timeDelta and is clamped at zero; with timeDelta 1
            // that is 1.5 per update.
            float change = 1.5f * timeDelta;
            fade -= change;
            if (fade < 0)
            {
                fade = 0;
            }

            deathCounter += timeDelta;

            // With timeDelta 1 the counter first exceeds 20 on the 21st update, so the explosion
            // sound repeats about every 21 updates.
            if (deathCounter > 20)
            {
                deathCounter = 0;
                SoundEngine.PlaySound("GrenadeLauncherExplosion");
            }

            // This covers the head limbs too, because LoadActor appended them to the body's limb
            // list.
            foreach (var limb in actor.Limbs)
            {
                DeathFade(limb, Vector2.Zero);
            }

        }

        public override void Dispose()
        {
            // The head and fire layers were added to the scene by this class, so they are removed
            // and disposed here before the base cleanup.
            SceneManager.RemoveAndDisposeLayer(head);
            SceneManager.RemoveAndDisposeLayer(fire);
            base.Dispose();
        }


        public override void Die(Vector2 dev, Vector2 rand)
        {
            base.Die(dev, rand);
        }

        protected void LoadActor()
        {
            // Loads the body actor from its XML definition. Walk animation 1 runs at four times
            // its speed, and wait animation 0 loops.
            string characterLocation = StringHelper.Home + "Characters\\\\Enemies\\\\Bateman.xml";
            node = RennoviaGlobal.GetRootNode(characterLocation);
            actor = new TweenActor(SceneManager, Vector3.Zero, camera, 1, "Bateman");
            actor.Import(node);
            actor.TimeMultiplier = 2;
            actor.Anims[0].Loop = true;
            actor.Anims[1].TimeMultiplier = 4f;
            actor.Depth = 2;
            // Both actors use the same 128-pixel offset when facing left, so the head stays
            // aligned with the body after a flip.
            actor.FaceLeftDev = new Vector3(128, 0, 0);
            // Called while head is still null; SetFaceRight skips the head in that case, and the
            // head's facing is set separately further down.
            SetFaceRight(true);
            

            head = new TweenActor(SceneManager, Vector3.Zero, camera, 1, "BatemanHead");
            characterLocation = StringHelper.Home + "Characters\\\\Enemies\\\\Batemanhead.xml";
            node = RennoviaGlobal.GetRootNode(characterLocation);
            head.Import(node);
            head.TimeMultiplier = 2;
            // The head's scan animation does not loop by default; SetWait and SetMove switch
            // looping on and the states switch it off again to end a cycle.
            head.Anims[0].Loop = false;
            head.Anims[2].TimeMultiplier = 1.5f;
            head.FaceLeftDev = new Vector3(128, 0, 0);
            head.FaceRight = false;
            // Only the size matters here; Update moves this box onto limb 6 every frame.
            heartMask = new RectangleF(0, 0, 20, 20);

            // Reparents the head's root neck limb to the body's torso with a zero offset, so the
            // whole head chain follows the torso.
            Limb neck = head.FindLimb("neck2");
            neck.Pos = Vector2.Zero;
            neck.ParentLimb = actor.FindLimb("torso");
            // Appends the head limbs to the body's list and re-sorts it. Fixed indexes used
            // elsewhere, such as 6, 7 and 16, refer to positions in this combined, sorted list.
            foreach(Limb limb in head.Limbs)
            {
                actor.Limbs.Add(limb);
            }
            actor.SortLimbs();
            bodyMask = new RectangularMask(this, new Vector2(96, 72), new Vector2(128, 152), 100);
            BodyMask.TerrainObject.IgnoreGravity = false;
            // Very large mass and normal gravity for the terrain body.
            BodyMask.TerrainObject.Mass = 10000;
            // The AI is created only after both actors and the limb graft exist, because its
            // constructor reads body limbs and the heart position.
            ai = new BatemanAI(this);
            SceneManager.AddLayer(actor);
            SceneManager.AddLayer(head);
            head.Visible = false;
            neckDev = new Vector2(-8, 64);
        }

        /// <summary>
        /// Only clears the damage flag and sets gravity to be ignored; nothing else is reset on
        /// recovery.
        /// </summary>
        protected override void RecoverFromDamage()
        {
            takingDamage = false;
            MaskIgnoreGravity = true;
        }

        /// <summary>
        /// Left empty so this boss produces no blood when damaged.
        /// </summary>
        protected override void DamageBlood()
        {

        }

        /// <summary>
        /// Shakes the screen when landing from the jump animation. The check runs before
        /// base.EndFall, which may clear the fall state, and the method returns the base result
        /// unchanged.
        /// </summary>
        protected override bool EndFall()
        {
            if (states.Contains(State.fall) && actor.CurrentAnimIndex == anim_Jump)
            {
                ObjectLayer.ShakeScreen(false);
            }
            bool ended = base.EndFall();

            if (!ended)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// After the base moves the body mask, the head is placed in the body's world transform at
        /// -Deviation + neckDev + headDeviation and given the body's parallax, so it moves with the
        /// body.
        /// </summary>
        protected override void UpdateMaskPos()
        {

            base.UpdateMaskPos();

            if (isActive)
            {
                head.Pos = -BodyMask.Deviation + neckDev + headDeviation;
                head.Transform = BodyMask.TerrainObject.World;
                head.Parallax = actor.Parallax;
            }
        }

        protected void HeadScroll()
        {

        }

        /// <summary>
        /// Centres the 20 by 20 heart mask on limb 6 by subtracting half its size (10) from the
        /// limb centre, before the base update runs.
        /// </summary>
        public override void Update()
        {
            heartMask.Pos = actor.Limbs[6].Centre;
            heartMask.X -= 10;
            heartMask.Y -= 10;
            HeadScroll();
            base.Update();
        }

        /// <summary>
        /// AI state machine for the boss. Each Set method sets state, animations and the shared
        /// counter and flags; each Handle method runs once per Update for the current state.
        /// counter measures elapsed time during prepare phases and counts finished walk cycles
        /// during walking phases.
        /// </summary>
        public class BatemanAI : EnemyAI
        {
            /// <summary>
            /// A 16 by 16 probe reused for each of the first five head limbs during a second-phase
            /// neck whack.
            /// </summary>
            protected RectangleF neckRects;
            /// <summary>
            /// A 40 by 160 strip that follows headMask during a sweep.
            /// </summary>
            protected RectangleF sweepMask;
            /// <summary>
            /// A 12 by 40 damage box placed 16 units below the mask position during the second
            /// phase.
            /// </summary>
            protected RectangleF spikes;
            /// <summary>
            /// Set by SetSweep, SetNeckWhack and SetSpitFire but not by SetMove. It prevents two
            /// spitfires in a row and prevents forcing a sweep right after one.
            /// </summary>
            protected int lastMove;
            protected float counter;
            protected int waitLimit;
            /// <summary>
            /// Drives the sine that pulses the heart limb's scale.
            /// </summary>
            private float hearbeatCounter;
            /// <summary>
            /// Time since the last heartbeat sound; the sound can play again once it passes 80.
            /// </summary>
            private float heartbeatSoundCounter;
            /// <summary>
            /// Number of finished walk cycles after which a move ends; a sweep ends four cycles
            /// earlier.
            /// </summary>
            protected float walkLimit;
            /// <summary>
            /// Set in SetMove; when true, HandleMove walks with the animation reversed whatever the
            /// hero's position.
            /// </summary>
            protected bool forceSweep;

            protected float beachChargeLimit;
            protected float beamCounter;
            /// <summary>
            /// Marks that the prepare phase of the current state is over and the active phase has
            /// begun.
            /// </summary>
            protected bool preWalked;
            /// <summary>
            /// Ensures the screen shake and step sound happen once per stride window.
            /// </summary>
            protected bool shookFrame;
            /// <summary>
            /// Set by SetTransition so the phase transition plays only once.
            /// </summary>
            protected bool adaptedToPhase;
            protected RectangleF swipeMask;
            
            protected bool heartBeated;
            /// <summary>
            /// Launch origin for the mines fired at the end of a spitfire.
            /// </summary>
            protected Vector3 minePos;
            /// <summary>
            /// Rest position of the heart limb; HeartBeat offsets from it to keep the limb centred
            /// while it scales.
            /// </summary>
            protected Vector2 heartOrig;

            /// <summary>
            /// Full-screen fade used during the phase transition.
            /// </summary>
            protected WhiteFade whiteFade;
            /// <summary>
            /// Breath particles, shown during spitfire and the transition; they emit only while
            /// AutoAdding is on.
            /// </summary>
            protected CustomParticleSystem beam;
            /// <summary>
            /// Charge particles that follow the mouth while AutoAdding is on during a spitfire.
            /// </summary>
            protected CustomParticleSystem charge;
            /// <summary>
            /// A 40 by 40 box that Update centres on head limb 7 every frame. It is the first-phase
            /// hit region and the damage box for spitfire and neck whack.
            /// </summary>
            protected RectangleF headMask;
            public RectangleF HeadMask
            {
                get
                {
                    return headMask;
                }
            }

            protected Bateman frank
            {
                get
                {
                    // The owner character cast to Bateman, which gives access to head, actor and
                    // the phase flags.
                    return (Bateman)character;
                }
            }

            /// <summary>
            /// Fires mines at the end of a spitfire; it is set to use all mines and to drop them
            /// straight down.
            /// </summary>
            protected MineLauncher mineLauncher;

            /// <summary>
            /// State values compared against state in the Update switch.
            /// </summary>
            public class BatemanAIAIStates : IAIStates
            {
                public const int Wait = 0;
                public const int Move = 1;
                public const int NeckWhack = 2;
                public const int SpitFire = 3;
                public const int Sweep = 4;
                public const int Transition = 5;
            }

            /// <summary>
            /// Foot damage boxes, 64 wide and half the height of body limbs 7 and 16, used only
            /// during the second phase.
            /// </summary>
            protected RectangleF leftFoot;
            protected RectangleF rightFoot;
            /// <summary>
            /// Walk speed per unit of timeDelta, read from the variables file.
            /// </summary>
            protected float baseWalkSpeed;
            protected bool hasShot;
            protected bool movingHeadUp;
            /// <summary>
            /// Stays false until the hero comes within 224 units horizontally. Until then the wait
            /// state only counts time.
            /// </summary>
            protected bool awake;
            /// <summary>
            /// Ensures a neck whack aims only once per attack.
            /// </summary>
            protected bool lockedOn;
            /// <summary>
            /// Ensures the boss music is started only once, after the first wait.
            /// </summary>
            protected bool playingSong;
            /// <summary>
            /// Both particle systems are added to the scene with AutoAdding off, so they emit only
            /// when an attack turns them on.
            /// </summary>
            public BatemanAI(BipedalEnemy ownerCharacter)
                : base(ownerCharacter, StringHelper.Home + "Variables\\Bateman\\BatemanAI.txt")
            {

                headMask = new RectangleF(0, 0, 40, 40);
                sweepMask = new RectangleF(0, 0, 40, 160);
                beam = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2, "BatemanBreath");
                string effectPath = StringHelper.Home + "Effects\\\\BatemanBreath.xml";
                XElement emitterNode = RennoviaGlobal.GetRootNode(effectPath);
                beam.Import(emitterNode);
                sceneManager.AddLayer(beam);
                beam.Depth = 3;
                beam.AutoAdding = false;

                charge = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2, "BatemanCharge");
                effectPath = StringHelper.Home + "Effects\\\\batemancharge.xml";
                emitterNode = RennoviaGlobal.GetRootNode(effectPath);
                charge.Import(emitterNode);
                sceneManager.AddLayer(charge);
                charge.AutoAdding = false;
                charge.Depth = 3;



                mineLauncher = new MineLauncher(ownerCharacter);
                minePos = new Vector3(640, -192, 0);
                mineLauncher.SwitchModes();
                mineLauncher.ForceUseAll = true;
                mineLauncher.StraightDown = true;
                adaptedToPhase = false;
                whiteFade = new WhiteFade(objectLayer, camera, 500);

                // Reads body limbs 7 and 16 and the heart limb, so the Bateman must already have
                // run LoadActor.
                leftFoot = new RectangleF(0, 0, 64, frank.actor.Limbs[7].Dimensions.Y / 2);
                rightFoot = new RectangleF(0, 0, 64, frank.actor.Limbs[16].Dimensions.Y / 2);
                neckRects = new RectangleF(0, 0, 16, 16);

                spikes = new RectangleF(0, 0, 12, 40);
                heartOrig = frank.actor.FindLimb("heart").Pos;
                hearbeatCounter = 0;
                heartbeatSoundCounter = 0;
                playingSong = false;
                heartBeated = false;
            }

            /// <summary>
            /// Props get fixed wait and walk limits before SetWait, because SetWait draws a random
            /// starting counter from waitLimit for props. Props also jump to a random point in the
            /// current animation so several props do not move in step.
            /// </summary>
            public override void ResetAI()
            {
                if (frank.IsProp)
                {
                    waitLimit = 10;
                    walkLimit = 16;
                }
                SetWait();
                if (frank.IsProp)
                {
                    frank.actor.CurrentAnim.SetTime(Gus.NextInt(0, frank.actor.CurrentAnim.FrameList[frank.actor.CurrentAnim.FrameList.Count - 1].FrameTime));
                }
            }

            /// <summary>
            /// The variables file must list waitLimit, walkLimit and baseWalkSpeed in that order.
            /// Fewer than three entries make the list index throw, and a non-integer limit makes
            /// Convert.ToInt32 throw.
            /// </summary>
            public override void SetVariables()
            {
                List<string> numberList = StringHelper.GetVariables(varPath);
                waitLimit = Convert.ToInt32(numberList[0]);
                walkLimit = Convert.ToInt32(numberList[1]);
                baseWalkSpeed = float.Parse(numberList[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }

            /// <summary>
            /// Only active in the second phase. Any hero touching the box 16 units below the mask
            /// position is checked for a hit of strength 5.
            /// </summary>
            protected void CheckSpikes()
            {
                if (!frank.SecondPhase)
                {
                    return;
                }
                spikes.Pos = rectMask.Pos;
                spikes.Y += 16;

                Character ownerChar = terrain.IsCollidingWithHero(spikes);
                if (ownerChar != null)
                {
                    frank.CheckAttack(ownerChar.Rect, 5f);
                }
            }

            /// <summary>
            /// The heart scale is 1 + sin(counter * 0.1) * 0.05, so it ranges from 0.95 to 1.05
            /// with a period of about 63 time units. Because the scale never strays more than 0.05
            /// from 1, the 0.1 check always passes, and the sound plays as soon as the sound
            /// counter passes 80.
            /// </summary>
            protected void HeartBeat()
            {
                hearbeatCounter += timeDelta;
                heartbeatSoundCounter += timeDelta;
                frank.actor.Limbs[6].Scale = new Vector2(1 + (float)Math.Sin(hearbeatCounter * 0.1f) * 0.05f);

                if (heartbeatSoundCounter > 80)
                {
                    float diff = (float)Math.Abs(1 - frank.actor.Limbs[6].Scale.X);
                    if (diff < 0.1f)
                    {
                        heartbeatSoundCounter = 0;
                        SoundEngine.PlaySound("heartbeat");
                    }
                }

                // Shifts the limb back by half its growth so it scales around its centre; for
                // example, a 40-wide limb at scale 1.05 grows by 2 and moves left by 1.
                Vector2 newScale = frank.actor.Limbs[6].Dimensions * (frank.actor.Limbs[6].Scale - Vector2.One);
                newScale /= 2;

                frank.actor.Limbs[6].Pos = heartOrig - newScale;
            }

            public override void Update()
            {

                // The mine launcher, the spikes and the heartbeat run on every update whatever the
                // state; only the state handler below depends on state.
                headMask.X = frank.head.Limbs[7].Centre.X - headMask.Width / 2;
                headMask.Y = frank.head.Limbs[7].Centre.Y - headMask.Height / 2;
                mineLauncher.Update();
                CheckSpikes();
                HeartBeat();

                switch (state)
                {
                    case BatemanAIAIStates.Wait:
                        HandleWait();
                        break;
                    case BatemanAIAIStates.Move:
                        HandleMove();
                        break;
                    case BatemanAIAIStates.NeckWhack:
                        HandleNeckWhack();
                        break;
                    case BatemanAIAIStates.Sweep:
                        HandleSweep();
                        break;
                    case BatemanAIAIStates.SpitFire:
                        HandleSpitFire();
                        break;
                    case BatemanAIAIStates.Transition:
                        HandleTransition();
                        break;
                    default: break;
                }

            }

            /// <summary>
            /// Entered once after the second phase begins. Setting adaptedToPhase prevents
            /// ChooseNextAttack from choosing this again, and mines still in flight are
            /// deactivated.
            /// </summary>
            protected void SetTransition()
            {
                state = Bateman.BatemanAI.BatemanAIAIStates.Transition;
                adaptedToPhase = true;
                preWalked = false;
                frank.head.SetAnimation(Bateman.neckanim_Transition);
                mineLauncher.DeactivateAll();
            }

            /// <summary>
            /// Checks in priority order. The one-time transition comes first. Next, a spitfire is
            /// chosen when Gus.NextInt(0, 2) returns 0, unless the last move was a spitfire or the
            /// boss is a prop. Otherwise the choice is a sweep near the left edge (PosX below 160),
            /// a neck whack when the hero is within 192 units, or a move. For example, at PosX 500
            /// with the hero 150 away, the result is a neck whack.
            /// </summary>
            protected void ChooseNextAttack()
            {
                if (frank.SecondPhase && !adaptedToPhase)
                {
                    SetTransition();
                    return;
                }

                if (lastMove != BatemanAIAIStates.SpitFire && !frank.IsProp)
                {
                    if (Gus.NextInt(0, 2) == 0)
                    {
                        SetSpitFire();
                        return;
                    }
                }
                if (frank.PosX < 160)
                {
                    SetSweep();
                }
                else if (frank.HorizontalDistanceFromHero < 192)
                {
                    SetNeckWhack();
                }
                else
                {
                    SetMove();
                }

            }

            /// <summary>
            /// The counter runs even before the boss is awake. Once it reaches waitLimit, head
            /// looping is switched off; when the head finishes, body looping is switched off. The
            /// next attack starts only after both animations finish, so a wait always lasts at
            /// least waitLimit plus the rest of both cycles.
            /// </summary>
            protected void HandleWait()
            {
                counter += timeDelta;

                if (!awake)
                {
                    if (frank.HorizontalDistanceFromHero < 224)
                    {
                        if (!frank.IsProp)
                        {
                            SoundEngine.PauseBGM();
                        }
                        awake = true;

                    }
                    else
                    {
                        return;
                    }
                }

                if (counter >= waitLimit)
                {
                    frank.head.CurrentAnim.Loop = false;
                }
                if (frank.head.CurrentAnim.Finished)
                {
                    frank.Actor.Anims[0].Loop = false;
                }
                if (frank.Actor.CurrentAnim.Finished && frank.head.CurrentAnim.Finished)
                {
                    if (!playingSong)
                    {
                        playingSong = true;
                        if (!frank.IsProp)
                        {
                            character.SetBossBattleBGM();
                        }
                    }
                    ChooseNextAttack();
                }

            }

            /// <summary>
            /// Before preWalked: at head time 500 the breath starts rising from the mouth, and at
            /// 560 the head freezes and the white fade begins. After that: once the fade alpha
            /// passes 180, the breath stops and its gravity flips downward. When the fade is no
            /// longer active, the map swaps its pillar layers for remnant layers, the head resumes
            /// with a tint, and pillar collision objects are removed. That block repeats on each
            /// update until the head animation finishes.
            /// </summary>
            protected void HandleTransition()
            {
                if (!preWalked)
                {
                    if (frank.head.CurrentAnim.AnimTime > 500 && !beam.AutoAdding)
                    {

                        beam.AutoAdding = true;
                        beam.Settings.Gravity = new Vector3(0, -500, 0);

                        beam.Pos = frank.head.Limbs[7].TransformedPos;
                        beam.PosX -= 64;
                        beam.PosY -= 0;
                        SoundEngine.PlaySound("batemandie");
                    }
                    if (frank.head.CurrentAnim.AnimTime > 560)
                    {
                        preWalked = true;
                        whiteFade.Activate();
                        frank.head.CurrentAnim.Animate = false;
                    }
                    else
                    {
                        return;
                    }
                }

                if (whiteFade.Alpha > 180 && beam.AutoAdding)
                {
                    beam.AutoAdding = false;
                    beam.Settings.Gravity = new Vector3(0, 380, 0);
                }

                whiteFade.FillScreen(timeDelta * 2);

                if (!whiteFade.IsActive && preWalked)
                {
                    for (int i = 0; i < objectLayer.CurrentMap.LayerList.Count; i++)
                    {
                        Layer layer = objectLayer.CurrentMap.LayerList[i];
                        if (layer.Name.Contains("Remnant"))
                        {
                            layer.Visible = true;
                        }
                        if (layer.Name.Contains("Pillar"))
                        {
                            layer.Visible = false;
                        }
                    }
                    frank.head.CurrentAnim.Animate = true;
                    frank.head.Limbs[6].SetVertColour(-1, new Color(180, 180, 200));
                    // Iterates backwards so RemoveAt does not skip the element that shifts into
                    // the removed slot.
                    for (int i = terrain.CollisionObjects.Count - 1; i > -1; i--)
                    {
                        if (terrain.CollisionObjects[i].Name.Contains("Pillar"))
                        {
                            terrain.CollisionObjects.RemoveAt(i);
                        }
                    }
                }

                // adaptedToPhase is already true here, so ChooseNextAttack moves on to a normal
                // attack.
                if (frank.head.CurrentAnim.Finished)
                {
                    ChooseNextAttack();
                }
            }

            /// <summary>
            /// Walking reverses the animation, and Walk then moves toward lower X. A real boss
            /// reverses when PosX is above 900, when forceSweep is set, or when dirFromHero.X is
            /// below 96. A prop picks a random direction and draws again if the first draw matches
            /// its current direction.
            /// </summary>
            protected void HandleMove()
            {
                bool isMoving = false;
                if (frank.PosX > 900 || forceSweep)
                {
                    isMoving = true;
                }
                bool reverse = frank.actor.CurrentAnim.Reverse;
                if (frank.IsProp)
                {
                    reverse = frank.actor.CurrentAnim.Reverse;

                     reverse = Gus.NextInt(0, 3) == 0;
                     if (reverse == 
                         frank.actor.CurrentAnim.Reverse)
                     {
                         reverse = Gus.NextInt(0, 2) == 0;
                     }
                }
                else
                {
                    reverse = dirFromHero.X < 96 || isMoving ? true : false;
                }

                // Wind-up: a real boss waits until the counter passes 100 before starting the walk
                // cycle. For a prop the limit is -1, so the counter of 0 set by SetMove passes
                // immediately. The counter then resets so it can count finished cycles.
                if (!preWalked)
                {
                    counter += timeDelta;
                    int limit = frank.IsProp ? -1 : 100;
                    if (counter > limit)
                    {
                        preWalked = true;
                        counter = 0;
                        character.SetAnimation(1);
                        if (!frank.IsProp)
                        {
                            frank.actor.CurrentAnim.Reverse = reverse; }
                    }
                    else
                    {
                        return;
                    }
                }

                if (InMotion())
                {
                    CheckFootCollision();

                }
                float speed = baseWalkSpeed * timeDelta;
                Walk(speed);

                // Each finished cycle increments the counter and restarts the walk. With walkLimit
                // 16 the move stops after the seventeenth cycle, or earlier if heroes are dead or
                // the mask is blocked on the left. The head loop is ended first, and SetWait runs
                // once the head finishes.
                if (frank.Actor.CurrentAnim.Finished)
                {
                    if (counter >= walkLimit || (!frank.IsProp && objectLayer.HerosDead) ||
                        rectMask.Collisions.Left)
                    {
                        if (!frank.head.CurrentAnim.Finished)
                        {
                            frank.head.CurrentAnim.Loop = false;
                        }
                        else
                        {
                            counter = 0;
                            SetWait();
                        }
                    }
                    else
                    {
                        counter += 1;
                        character.FinishAttack();
                        frank.actor.CurrentAnim.Reverse = reverse;
                        character.SetAnimation(1);
                    }
                }

            }

            /// <summary>
            /// Only active in the second phase. The left foot is tested first and the right only if
            /// the left misses, so at most one hero is checked per call.
            /// </summary>
            protected void CheckFootCollision()
            {
                if (!frank.SecondPhase)
                {
                    return;
                }
                leftFoot.Pos = frank.actor.Limbs[7].Centre;
                leftFoot.X -= leftFoot.Width / 2;

                rightFoot.Pos = frank.actor.Limbs[16].Centre;
                rightFoot.X -= leftFoot.Width / 2;

                Character ownerChar = terrain.IsCollidingWithHero(leftFoot);
                if (ownerChar == null)
                {
                    ownerChar = terrain.IsCollidingWithHero(rightFoot);
                }
                if (ownerChar != null)
                {
                    frank.CheckAttack(ownerChar.Rect, 5f);
                }
            }

            /// <summary>
            /// The body moves only in two stride windows of the current body animation, times 200
            /// to 440 and 840 to 1080. For example, at time 300 it moves by speed, and at time 600
            /// it stays still. The screen shakes and the step sound plays once at the start of each
            /// window.
            /// </summary>
            protected void Walk(float speed)
            {

                if (frank.actor.CurrentAnim.Reverse)
                {
                    speed *= -1;
                }

                TweenAnimation currentAnim = frank.Actor.CurrentAnim;

                bool inFrames = currentAnim.AnimTime > 200 && currentAnim.AnimTime < 440;
                if (!inFrames)
                {
                    inFrames = (currentAnim.AnimTime > 840 && currentAnim.AnimTime < 1080);
                }

                if (inFrames)
                {
                    PosX += speed;
                    if (!shookFrame)
                    {
                        objectLayer.ShakeScreen(true);
                        shookFrame = true;
                        SoundEngine.PlaySound("batemanstep");
                    }
                }
                else
                {
                    shookFrame = false;
                }

            }

            /// <summary>
            /// Uses the same stride windows as Walk, so foot damage applies only while a foot is
            /// moving.
            /// </summary>
            protected bool InMotion()
            {
                return (frank.actor.CurrentAnim.AnimTime > 200 &&
                          frank.actor.CurrentAnim.AnimTime < 440) ||
                          (frank.actor.CurrentAnim.AnimTime > 840 &&
                          frank.actor.CurrentAnim.AnimTime < 1080);
            }

            /// <summary>
            /// Falls back to a move when all heroes are dead. In the second phase the head uses its
            /// scan animation instead of the sweep animation, so only the hit box sweeps.
            /// </summary>
            protected void SetSweep()
            {
                if (objectLayer.HerosDead)
                {
                    SetMove();
                    return;
                }
                state = BatemanAIAIStates.Sweep;
                frank.SetAnimation(0);
                if (!frank.SecondPhase)
                {
                    frank.head.SetAnimation(Bateman.neckanim_Sweep);
                }
                else
                {
                    frank.head.SetAnimation(Bateman.neckanim_Scan);
                }
                lastMove = state;
                counter = 0;
                lockedOn = false;
                preWalked = false;
            }

            /// <summary>
            /// Prepare phase: the head freezes at time 320 and holds for 100 time units. Active
            /// phase: the sweep strip damages heroes while head time is at most 560, and the body
            /// walks forward unreversed. The sweep ends at walkLimit - 4 finished cycles, for
            /// example 12 when walkLimit is 16, after the head animation is resumed and finishes.
            /// </summary>
            protected void HandleSweep()
            {
                if (!preWalked)
                {
                    if (frank.head.CurrentAnim.AnimTime > 320 && frank.head.CurrentAnim.Animate)
                    {
                        frank.head.CurrentAnim.Animate = false;
                    }

                    if (!frank.head.CurrentAnim.Animate)
                    {
                        counter += timeDelta;
                        if (counter > 100)
                        {
                            preWalked = true;
                            counter = 0;
                        }
                    }
                    if (!preWalked)
                    {
                        return;
                    }
                }

                if (InMotion())
                {
                    CheckFootCollision();

                }
                sweepMask.Pos = headMask.Pos;
                if (frank.head.CurrentAnim.AnimTime <= 560)
                {
                    Character ownerChar = terrain.IsCollidingWithHero(sweepMask);
                    if (ownerChar != null)
                    {
                        frank.CheckAttack(ownerChar.Rect, 5f);
                    }
                }
                float speed = timeDelta * baseWalkSpeed;
                Walk(speed);


                if (frank.Actor.CurrentAnim.Finished)
                {
                    if (counter >= walkLimit - 4 || objectLayer.HerosDead)
                    {
                        if (!frank.head.CurrentAnim.Finished)
                        {
                            frank.head.CurrentAnim.Animate = true;
                        }
                        else
                        {
                            counter = 0;
                            SetWait();
                        }
                    }
                    else
                    {
                        counter += 1;
                        character.FinishAttack();
                        character.SetAnimation(1);
                        frank.actor.CurrentAnim.Reverse = false;
                    }
                }

            }

            /// <summary>
            /// Falls back to a move when all heroes are dead. The body holds its wait animation
            /// while the head performs the whack.
            /// </summary>
            protected void SetNeckWhack()
            {
                if (objectLayer.HerosDead)
                {
                    SetMove();
                    return;
                }
                state = BatemanAIAIStates.NeckWhack;
                frank.SetAnimation(Bateman.anim_Wait);
                frank.head.SetAnimation(Bateman.neckanim_NeckWhack);
                lastMove = state;
                counter = 0;
                lockedOn = false;
                preWalked = false;
            }

            /// <summary>
            /// Unlike sweep and neck whack, this has no check for dead heroes.
            /// </summary>
            protected void SetSpitFire()
            {
                state = BatemanAIAIStates.SpitFire;
                frank.SetAnimation(Bateman.anim_Wait);
                frank.head.SetAnimation(Bateman.neckanim_Spitfire);
                lastMove = state;
                counter = 0;
                lockedOn = false;
                preWalked = false;
            }

            /// <summary>
            /// The charge particles follow the mouth at an offset of (+68, -32) while they are
            /// emitting.
            /// </summary>
            protected void HandleSpitFire()
            {
                if (charge.AutoAdding)
                {
                    charge.Pos = frank.head.Limbs[7].TransformedPos;
                    charge.PosX += 68;
                    charge.PosY -= 32;
                }

                // Prepare phase: the head freezes at time 160 with the charge stopped, then
                // resumes after 100 time units.
                if (!preWalked)
                {


                    if (frank.head.CurrentAnim.AnimTime > 160 && frank.head.CurrentAnim.Animate)
                    {
                        frank.head.CurrentAnim.Animate = false;
                        charge.AutoAdding = false;
                    }

                    if (!frank.head.CurrentAnim.Animate)
                    {
                        counter += timeDelta;
                        if (counter > 100)
                        {
                            preWalked = true;
                            frank.head.CurrentAnim.Animate = true;
                        }
                    }
                }
                else
                {

                    // Breath and charge start once, between head times 300 and 400. They stop at
                    // 420, at which point every mine in use is launched from minePos, alternating
                    // the flag by index parity. The head mask damages heroes throughout this
                    // phase, and the attack ends in Wait.
                    if (frank.head.CurrentAnim.AnimTime > 300 && !beam.AutoAdding
                        && frank.head.CurrentAnim.AnimTime < 400)
                    {
                        charge.AutoAdding = true;
                        beam.AutoAdding = true;
                        SoundEngine.PlaySound("batemanscream");
                    }

                    beam.Pos = frank.head.Limbs[7].TransformedPos;
                    beam.PosX += 64;
                    beam.PosY -= 16;

                    if (frank.head.CurrentAnim.AnimTime >= 420 && beam.AutoAdding)
                    {
                        beam.AutoAdding = false;
                        charge.AutoAdding = false;
                        mineLauncher.PrepareLaunch();
                        for (int i = 0; i < mineLauncher.MinesInUse; i++)
                        {
                            mineLauncher.LaunchMine(minePos, i % 2 == 0);
                        }
                    }

                    Character ownerChar = terrain.IsCollidingWithHero(headMask);

                    if (ownerChar != null)
                    {
                        frank.CheckAttack(ownerChar.Rect, 5f);
                    }

                    if (frank.head.CurrentAnim.Finished)
                    {
                        SetWait();
                        frank.FinishAttack();
                    }

                }
            }

            /// <summary>
            /// Prepare phase: the head freezes at time 160. After 50 time units the neck aims once
            /// at the closest hero, and after 100 it resumes with a scream.
            /// </summary>
            protected void HandleNeckWhack()
            {
                if (!preWalked)
                {
                    if (frank.head.CurrentAnim.AnimTime > 160 && frank.head.CurrentAnim.Animate)
                    {
                        frank.head.CurrentAnim.Animate = false;
                    }

                    if (!frank.head.CurrentAnim.Animate)
                    {
                        counter += timeDelta;
                        if (counter > 50 && !lockedOn)
                        {
                            // Aims from head limb 1 to the hero's centre. The angle is converted
                            // to degrees and negated before it is written into tile 1 of frames 2
                            // and 3. For example, a direction of (1, 1) gives atan2 = 45 degrees,
                            // stored as -45.
                            Vector2 dir = ClosestHero().CentrePos - frank.head.Limbs[1].TransformedPos;
                            dir.Normalize();
                            float angle = MathHelper.ToDegrees((float)Math.Atan2(dir.Y, dir.X));
                            angle = -angle;
                            frank.head.CurrentAnim.FrameList[2].TweenTiles[1].Rot = new Vector3(0, 0, angle);
                            frank.head.CurrentAnim.FrameList[3].TweenTiles[1].Rot = new Vector3(0, 0, angle);
                            lockedOn = true;
                        }

                        if (counter > 100)
                        {
                            preWalked = true;
                            frank.head.CurrentAnim.Animate = true;
                            SoundEngine.PlaySound("batemanscream");
                        }

                    }
                }
                else
                {
                    // Hits apply until head time 480. In the second phase, if the head mask
                    // misses, the first five neck limbs are each probed with the 16 by 16 box
                    // centred on them. A finished whack leads into a move rather than a wait.
                    if (frank.head.CurrentAnim.AnimTime <= 480)
                    {
                        Character ownerChar = terrain.IsCollidingWithHero(headMask);
                        if (ownerChar != null)
                        {
                            frank.CheckAttack(ownerChar.Rect, 5f);
                        }
                        if (ownerChar == null)
                        {
                            if (frank.SecondPhase)
                            {
                                for (int i = 0; i < 5; i++)
                                {
                                    neckRects.Pos = frank.head.Limbs[i].Centre;
                                    neckRects.X -= 8;
                                    neckRects.Y -= 8;
                                    ownerChar = terrain.IsCollidingWithHero(neckRects);
                                    if (ownerChar != null)
                                    {
                                        frank.CheckAttack(ownerChar.Rect, 5f);
                                    }
                                }
                            }
                        }
                    }

                    if (frank.head.CurrentAnim.Finished)
                    {
                        SetMove();
                        frank.FinishAttack();
                    }
                }
            }

            /// <summary>
            /// Props start with a random counter from Gus.NextInt(0, waitLimit), so their waits
            /// vary; real bosses start at zero. Looping is switched back on because HandleWait and
            /// HandleMove turn it off. The scan animation is set only if it is not already playing,
            /// so it is not restarted.
            /// </summary>
            protected void SetWait()
            {
                state = BatemanAIAIStates.Wait;
                if (frank.IsProp)
                {
                    counter = Gus.NextInt(0, waitLimit);
                }
                else
                {
                    counter = 0;
                }
                frank.Actor.Anims[0].Loop = true;
                frank.SetAnimation(Bateman.anim_Wait);
                frank.head.Anims[0].Loop = true;
                if (frank.head.CurrentAnimIndex != Bateman.neckanim_Scan)
                {
                    frank.head.SetAnimation(Bateman.neckanim_Scan);
                }
            }

            /// <summary>
            /// forceSweep starts true when the last move was not a sweep and PosX is above 600. It
            /// then stays true unless Gus.NextInt(0, 3) returns 0. Otherwise it is true only when
            /// Gus.NextInt(0, 5) returns 0. It affects only the walking direction in HandleMove.
            /// </summary>
            protected void SetMove()
            {
                state = BatemanAIAIStates.Move;
                counter = 0;
                preWalked = false;
                frank.head.Anims[0].Loop = true;
                if (frank.head.CurrentAnimIndex != Bateman.neckanim_Scan)
                {
                    frank.head.SetAnimation(Bateman.neckanim_Scan);
                }
                forceSweep = lastMove != BatemanAIAIStates.Sweep && PosX > 600;
                if (forceSweep)
                {
                    bool other = Gus.NextInt(0, 3) == 0;
                    forceSweep = !other;
                    return;
                }
                forceSweep = Gus.NextInt(0, 5) == 0;
            }
        }
    }
}
