/*
 * Runs a large jointed enemy and its AI. Frank builds a tween actor from XML, sets its health by
 * difficulty and, on death, flings its main limbs apart under a simple gravity, sprays blood and
 * fades every limb out in two phases. The nested FrankAI is a per-frame state machine over Wait,
 * Move, ShootBeam, Jump and Swipe. Its Set methods pick the animation, reset the shared counter
 * and record lastMove, and its Handle methods advance timers and hit boxes, then call
 * ChooseNextAttack or SetWait when an animation finishes. Frank's facing is stored inverted on the
 * actor, and both the FaceRight getter and SetFaceRight flip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Rennovia;

namespace Parasitus
{
    public class Frank : SegmentedEnemy
    {
        /// <summary>
        /// Indices into actor.Anims, used with SetAnimation and with the per-animation speed
        /// settings in LoadActor.
        /// </summary>
        public const int anim_Wait = 0;
        public const int anim_Walk = 1;
        public const int anim_Jump = 2;
        public const int anim_Shoot = 3;
        public const int anim_Swipe = 4;


        protected override float iceResistance { get { return 0.0f; } }


        /// <summary>
        /// Strength passed to CheckCollision while walking and while airborne during a jump attack.
        /// </summary>
        protected float collStrength = 3.0f;

        protected Limb lShoulder;
        protected Limb rShoulder;
        protected Limb lThigh;
        protected Limb rThigh;
        protected Limb torso;
        protected Limb head;

        /// <summary>
        /// Limbs that spray blood on death: every direct child of the Torso limb plus the torso
        /// itself, with the head placed last.
        /// </summary>
        protected List<Limb> removableLimbs;

        /// <summary>
        /// Fling velocity per limb for HandleDeath: index 0 is the left shoulder, 1 the right
        /// shoulder, 2 the left thigh, 3 the right thigh, 4 the torso and 5 the head.
        /// </summary>
        protected Vector2[] limbSpeeds;

        public Frank(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // LoadActor must run first because it creates the actor and caches torso and head, and
            // the limb list below uses both.
            LoadActor();
            limbSpeeds = new Vector2[6];

            int w = 7;
            int h = 8;
            // Every Y comes from Gus.NextInt(-8, -4), so each piece starts with a negative
            // (upward) speed that HandleDeath then pulls down. X comes from NextInt(-7, 8), except
            // for the left shoulder at index 0, which gets the narrower NextInt(-2, 3).
            limbSpeeds[4] = new Vector2(Gus.NextInt(-w, w + 1), Gus.NextInt(-h, -h / 2));
            limbSpeeds[1] = new Vector2(Gus.NextInt(-w, w + 1), Gus.NextInt(-h, -h / 2));
            limbSpeeds[2] = new Vector2(Gus.NextInt(-w, w + 1), Gus.NextInt(-h, -h / 2));
            limbSpeeds[3] = new Vector2(Gus.NextInt(-w, w + 1), Gus.NextInt(-h, -h / 2));
            limbSpeeds[0] = new Vector2(Gus.NextInt(-2, 3), Gus.NextInt(-h, -h / 2));
            limbSpeeds[5] = new Vector2(Gus.NextInt(-w, w + 1), Gus.NextInt(-h, -h / 2));


            removableLimbs = new List<Limb>();
            for (int i = 0; i < actor.Limbs.Count; i++)
            {
                // The name match ignores case, and limbs with no parent are skipped.
                if (actor.Limbs[i].ParentLimb != null && actor.Limbs[i].ParentLimb.Name.Equals("Torso", System.StringComparison.OrdinalIgnoreCase))
                {
                    removableLimbs.Add(actor.Limbs[i]);
                }
            }
            // Removing and then re-adding the head leaves a single copy at the end, whether or not
            // it was already a child of Torso.
            removableLimbs.Add(torso);
            removableLimbs.Remove(head);
            removableLimbs.Add(head);           

            // Health ignores the maximumHealth argument: it is 12 on Easy, 25 on Hard and 20
            // otherwise.
            float hp = 20.0f;
            if (Parasitus.GameDifficulty == Difficulty.Easy)
                hp = 12.0f;
            else if (Parasitus.GameDifficulty == Difficulty.Hard)
                hp = 25.0f;
            this.health = this.maxHealth = hp;
            SetVariables();

            this.isUnflinching = true;

            useFire = true;
        }

        /// <summary>
        /// Extends the base tuning with jump parameters read from a text file under the game's home
        /// folder.
        /// </summary>
        public override void SetVariables()
        {
            base.SetVariables();
            jumping.SetVariablesFromFile(StringHelper.Home + "Variables\\Frank\\jumping.txt");
        }

        /// <summary>
        /// Returns at once if isDead is already set. After the base teardown it stops the AI's beam
        /// and sound and detaches the head, shifting it by (-24, 52) for either facing. It then
        /// freezes the current animation, so the pose holds while HandleDeath moves the pieces.
        /// </summary>
        public override void Destroy()
        {
            if (isDead) return;
            base.Destroy();

            ai.DisableEffects();

            float offset = 24.0f;
            Limb head = actor.FindLimb("Head");
            actor.UnattachLimb(head);
            head.Pos += new Vector2(FaceRight ? -offset : -offset, 52.0f);

            actor.CurrentAnim.Animate = false;

            SoundEngine.PlaySound("frankdie");
        }

        public override void Dispose()
        {
            base.Dispose();
            ai.Dispose();
        }

        /// <summary>
        /// Per-frame death update that acts only once isDead is set. Each Y speed gains timeDelta *
        /// 0.5 while below 12, which works as gravity with a soft cap: with timeDelta 1, a piece
        /// starting at Y -8 stops accelerating after 40 frames. Positions then move by speed *
        /// timeDelta * 0.2. Rolls change by the X speed, so faster sideways pieces spin faster; the
        /// torso moves but never rolls.
        /// </summary>
        protected override void HandleDeath()
        {
            if (!isDead) return;

            AddPickup();

            float dev = timeDelta * 0.5f;

            for (int i = 0; i < 6; i++)
            {
                if (limbSpeeds[i].Y < 12.0f)
                    limbSpeeds[i].Y += dev;
            }

            dev = timeDelta * 0.2f;

            lShoulder.Pos += limbSpeeds[0] * dev;
            rShoulder.Pos += limbSpeeds[1] * dev;
            lThigh.Pos += limbSpeeds[2] * dev;
            rThigh.Pos += limbSpeeds[3] * dev;
            torso.Pos += limbSpeeds[4] * dev;
            head.Pos += limbSpeeds[5] * dev;

            lShoulder.Roll += limbSpeeds[0].X * dev;
            rShoulder.Roll += limbSpeeds[1].X * dev;
            lThigh.Roll += limbSpeeds[2].X * dev;
            rThigh.Roll += limbSpeeds[3].X * dev;
            head.Roll += limbSpeeds[5].X * dev;

            // Blood is launched at every removable limb on every frame, so the spray follows the
            // flying pieces.
            for (int i = 0; i < removableLimbs.Count; i++)
            {
                LaunchBlood(0.25f, removableLimbs[i].TransformedPos);
            }
            
            Die(this.CentrePos, new Vector2(24, 36));
        }

        /// <summary>
        /// The first call, made while states is still non-empty, clears the states, removes the
        /// body from terrain collision and restarts the fade at its first phase; later calls skip
        /// that block. Each call lowers fade by 3 * timeDelta, clamped at 0, then passes every limb
        /// of the actor to DeathFade.
        /// </summary>
        public override void Die(Vector2 dev, Vector2 rand)
        {
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
                hasFaded = false;
            }

            float range = 3.0f;
            float dTime = range * timeDelta;
            fade -= dTime;
            if (fade < 0.0f) fade = 0.0f;

            foreach (Limb limb in actor.Limbs)
            {
                this.DeathFade(limb, rand);
            }
        }

        /// <summary>
        /// Two-phase fade driven by the shared fade value truncated to a byte. First the limb is
        /// tinted grey (b, b, b), darkening as fade drops. Once fade is within 2.5 of zero the limb
        /// is set to black, fade jumps back to 255 and hasFaded flips. After that the colour stays
        /// black while its alpha follows fade, and CompletelyFaded runs when b reaches 0, that is,
        /// when fade is below 1. Because hasFaded is shared, the limbs after the one that flips it
        /// get phase-two colours in the same frame.
        /// </summary>
        protected override void DeathFade(Tile tile, Vector2 rand)
        {
            Vector2 randomness = new Vector2(Gus.NextInt((int)-rand.X, (int)rand.X), Gus.NextInt((int)-rand.Y, (int)rand.Y));

            byte b = (byte)fade;

            if (hasFaded)
            {
                tile.SetVertColour(-1, new Microsoft.Xna.Framework.Color(0, 0, 0, (int)b));
                if (b == 0) CompletelyFaded();
            }
            else
            {
                tile.SetVertColour(-1, new Microsoft.Xna.Framework.Color(b, b, b));
                if (fade - 2.5f <= 0.0f)
                {
                    tile.SetVertColour(-1, Microsoft.Xna.Framework.Color.Black);
                    this.fade = 255.0f;
                    hasFaded = true;
                }
            }
        }

        /// <summary>
        /// Frank does nothing when thrown back.
        /// </summary>
        public override void ThrowBack()
        {

        }

        /// <summary>
        /// LoadActor sets actor.FaceRight to false, so Frank starts out reporting FaceRight as
        /// true. SetFaceRight applies the same inversion, so reads and writes agree.
        /// </summary>
        public override bool FaceRight
        {
            get
            {
                return !actor.FaceRight;
            }
        }

        public override void SetFaceRight(bool value)
        {
            base.SetFaceRight(!value);
        }

        /// <summary>
        /// Builds the actor from Frank.xml and scales its playback: a global multiplier of 3, with
        /// wait, swipe and jump at half their own speed. It then sets up the body mask and the AI
        /// and caches the six limbs that HandleDeath moves. The limb lookups must come after
        /// Import.
        /// </summary>
        protected void LoadActor()
        {
            string text = StringHelper.Home + "Characters\\\\Enemies\\\\Frank.xml";

            node = RennoviaGlobal.GetRootNode(text);

            actor = new TweenActor(SceneManager, Vector3.Zero, camera, 1, "Frank");
            actor.Import(node);
            actor.TimeMultiplier = 3.0f;
            // Only the wait animation loops; HandleWait turns its looping off to end the current
            // cycle, and SetWait and SetMove turn it back on.
            actor.Anims[0].Loop = true;
            actor.Anims[0].TimeMultiplier = 0.5f;
            actor.Anims[anim_Walk].TimeMultiplier = 1.0f;
            actor.Anims[anim_Swipe].TimeMultiplier = 0.5f;
            actor.Anims[anim_Jump].TimeMultiplier = 0.5f;
            actor.FaceLeftDev = new Vector3(32.0f, 0.0f, 0.0f);
            actor.FaceRight = false;

            bodyMask = new RectangularMask(this, new Vector2(-8.0f, 92.0f), new Vector2(40.0f, 68.0f), 100);
            BodyMask.TerrainObject.IgnoreGravity = false;
            BodyMask.TerrainObject.Mass = 10000.0f;

            // Passing this selects the FrankAI(Frank) overload, which loads FrankAI1.txt and
            // builds the beam.
            ai = new FrankAI(this);

            head = actor.FindLimb("Head");
            lShoulder = actor.FindLimb("LeftShoulder");
            rShoulder = actor.FindLimb("RightShoulder");
            lThigh = actor.FindLimb("LeftThigh");
            rThigh = actor.FindLimb("RightThigh");
            torso = actor.FindLimb("Torso");
            
            SceneManager.AddLayer(actor);
        }

        /// <summary>
        /// Ends the damage state and sets the mask to ignore gravity again.
        /// </summary>
        protected override void RecoverFromDamage()
        {
            takingDamage = false;
            MaskIgnoreGravity = true;
        }
        
        /// <summary>
        /// Shakes the screen when Frank lands from a jump attack, meaning the jump state with the
        /// jump animation playing, then returns the base result unchanged.
        /// </summary>
        protected override bool EndFall()
        {
            if (states.Contains(State.jump) && actor.CurrentAnimIndex == anim_Jump)
            {
                ObjectLayer.ShakeScreen(false);
            }
            
            bool ret = base.EndFall();
            if (!ret)
                return false;
            
            return true;
        }
                
        // Inner Classes	============

        public class FrankAI : EnemyAI
        {

            public FrankAI(BipedalEnemy ownerCharacter)
                : base(ownerCharacter, StringHelper.Home + "")
            {
            }

            protected Frank frank { get { return (Frank)character; } }
            
            /// <summary>
            /// Loads AI tuning from FrankAI1.txt through the base constructor and builds the beam
            /// particle group with emission off. The beam cue is played and then paused at once, so
            /// EnableBeam and DisableEffects only need to resume and pause it. The AI starts in
            /// Wait, asleep until the hero comes near.
            /// </summary>
            public FrankAI(Frank ownerCharacter)
                : base(ownerCharacter, StringHelper.Home + "Variables\\Frank\\" + "FrankAI1.txt")
            {
                this.movingHeadUp = false;
                this.shookFrame = false;
                this.awake = false;
                this.beachChargeLimit = 200.0f;
                beamCounter = 0.0f;

                string text = StringHelper.Home + "Effects\\\\FrankBeam.xml";
                XElement node = RennoviaGlobal.GetRootNode(text);
                beam = new ParticleGroup(ownerCharacter.ObjectLayer);
                beam.Import(node);
                beam.LowestDepth = 2;
                beam.AllAutoAdding = false;

                playedSwipe = false;

                this.beamMask = new RectangleF(0.0f, 0.0f, 8, 8);
                this.swipeMask = new RectangleF(0.0f, 0.0f, 64, 48);

                beamCue = SoundEngine.GetCue("frankbeam");
                beamCue.Play();
                beamCue.Pause();

                SetWait();
            }

            public override void ResetAI()
            {
                
            }

            /// <summary>
            /// Stops beam emission and the beam sound; Frank.Destroy calls this.
            /// </summary>
            public override void DisableEffects()
            {
                this.beam.AllAutoAdding = false;
                beamCue.Pause();
                base.DisableEffects();
            }

            /// <summary>
            /// Frees the beam particles and the cue before the base cleanup; Frank.Dispose calls
            /// this.
            /// </summary>
            public override void Dispose()
            {
                this.beam.Dispose();
                beamCue.Dispose();
                base.Dispose();
            }

            /// <summary>
            /// Reads three values in order: the wait duration, the number of walk cycles and the
            /// base walk speed. The speed is parsed with the invariant culture, so the decimal
            /// separator is a dot. Fewer than three entries throws ArgumentOutOfRangeException, and
            /// a non-integer first or second entry throws FormatException.
            /// </summary>
            public override void SetVariables()
            {
                List<string> variables = StringHelper.GetVariables(varPath);
                waitLimit = Convert.ToInt32(variables[0]);
                walkLimit = Convert.ToInt32(variables[1]);
                baseWalkSpeed = float.Parse(variables[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }

            // Handling	================
            public override void Update()
            {
                // Sends one frame to the handler of the current state; a state value outside the
                // five ids does nothing.
                switch (state)
                {
                    case FrankAIStates.Wait:
                        HandleWait();
                        break;
                    case FrankAIStates.Move:
                        HandleMove();
                        break;
                    case FrankAIStates.ShootBeam:
                        HandleShootBeam();
                        break;
                    case FrankAIStates.Jump:
                        HandleJumpAttack();
                        break;
                    case FrankAIStates.Swipe:
                        HandleSwipe();
                        break;
                }
            }

            /// <summary>
            /// Checks in priority order. A swipe comes first when the hero is within 40 and the
            /// last move was not a swipe, then a beam when the horizontal gap exceeds 140 and the
            /// last move was not a beam. Otherwise Gus.NextInt(0, 30) decides. Rolls below 10 walk,
            /// but after a walk they jump unless a second NextInt(0, 4) roll is 0. Rolls from 10 to
            /// 19 jump, but after a jump they walk unless that second roll is 0. Rolls from 20 to
            /// 29 walk. Example: last move Move, roll 5, second roll 2 gives SetJumpAttack.
            /// </summary>
            protected void ChooseNextAttack()
            {
                if (lastMove != FrankAIStates.Swipe && distFromHero < 40.0f)
                {
                    SetSwipe();
                    return;
                }

                if (lastMove != FrankAIStates.ShootBeam && frank.HorizontalDistanceFromHero > 140.0f)
                {
                    SetShootBeam();
                    return;
                }
                
                int choice = Gus.NextInt(0, 30);
                if (choice < 10)
                {
                    if (lastMove == FrankAIStates.Move)
                    {
                        choice = Gus.NextInt(0, 4);
                        if (choice > 0)
                        {
                            SetJumpAttack();
                            return;
                        }
                    }
                    SetMove();
                }
                else if (choice < 20)
                {
                    if (lastMove == FrankAIStates.Jump)
                    {
                        choice = Gus.NextInt(0, 4);
                        if (choice > 0)
                        {
                            SetMove();
                            return;
                        }
                    }
                    SetJumpAttack();
                }
                else if (choice < 30)
                {
                    SetMove();
                }
            }

            /// <summary>
            /// Resets playedSwipe so the swipe sound plays once per swipe.
            /// </summary>
            protected void SetSwipe()
            {
                state = FrankAIStates.Swipe;
                lastMove = FrankAIStates.Swipe;
                frank.SetAnimation(anim_Swipe);
                playedSwipe = false;
            }

            /// <summary>
            /// Places the 64x48 hit box at the AI position, pushes it forward by the body mask
            /// width when facing right, then centres it on that x. Damage is checked only while
            /// AnimTime is strictly between 110 and 160, at strength 6 on every frame the hero
            /// overlaps. When the animation finishes, the next attack is chosen directly, with no
            /// Wait in between.
            /// </summary>
            protected void HandleSwipe()
            {
                swipeMask.Pos = this.Pos;
                if (FaceRight)
                    swipeMask.X += rectMask.Dimensions.X;
                
                swipeMask.X -= swipeMask.Width / 2.0f;


                if (frank.actor.CurrentAnim.AnimTime > 110.0f && frank.actor.CurrentAnim.AnimTime < 160.0f)
                {
                    if (!playedSwipe)
                    {
                        SoundEngine.PlaySound("swipe");
                        playedSwipe = true;
                    }
                    Character target = terrain.IsCollidingWithHero(swipeMask);
                    if (target != null)
                    {
                        frank.CheckAttack(target.Rect, 6.0f);
                    }
                }

     
                if (frank.actor.CurrentAnim.Finished)
                {
                    frank.FinishAttack();
                    ChooseNextAttack();
                }
            }

            /// <summary>
            /// While grounded, the leap starts on the frame whose FrameTime is exactly 160, with a
            /// horizontal speed of 4 toward the facing side. While airborne, Frank checks body
            /// collision at collStrength. The state ends only when the animation has finished and
            /// Frank has landed.
            /// </summary>
            protected void HandleJumpAttack()
            {
                if (state != FrankAIStates.Jump)
                    return;

                if (!frank.isAirborne)
                {
                    if (frank.Actor.CurrentAnim.CurrentFrame.FrameTime == 160)
                    {
                        frank.LeapSpeed = frank.FaceRight ? 4 : -4;
                        frank.StartJump();
                        SoundEngine.PlaySound("frankjump");
                    }
                }
                else
                {
                    frank.CheckCollision(frank.collStrength);
                }
                
                if (frank.Actor.CurrentAnim.Finished && !frank.isAirborne)
                {
                    SetWait();
                }
            }

            /// <summary>
            /// Runs in three timed steps. When AnimTime reaches 80, the animation freezes and
            /// hasShot is set. While it stays frozen, counter grows by timeDelta: past 50 the beam
            /// starts, and past 200 emission stops, the cue pauses and the animation resumes. With
            /// timeDelta 1 the beam lasts about 150 frames. Wait follows once the animation
            /// finishes.
            /// </summary>
            protected void HandleShootBeam()
            {
                if (state != FrankAIStates.ShootBeam)
                    return;

                if (frank.actor.CurrentAnim.AnimTime >= 80.0f && !hasShot)
                {
                    frank.actor.CurrentAnim.Animate = false;
                    hasShot = true;
                }
                else
                {
                    counter += timeDelta;
                    if (!frank.actor.CurrentAnim.Animate)
                    {
                        if (counter > 50.0f && !beam.AllAutoAdding)
                        {
                            EnableBeam();
                        }
                        if (counter > 200.0f)
                        {
                            beam.AllAutoAdding = false;
                            frank.actor.CurrentAnim.Animate = true;
                            beamCue.Pause();
                        }
                    }
                }
                
                if (beam.AllAutoAdding)
                {
                    HandleBeamCollision();
                }

                if (frank.Actor.CurrentAnim.Finished)
                {
                    SetWait();
                }
            }

            /// <summary>
            /// Moves the 8x8 hit box along the beam by 20 * timeDelta per frame in the facing
            /// direction. Once beamCounter passes 10, the box snaps back to the emitter, vertically
            /// centred, and FinishAttack is called. With timeDelta 1 the box reaches 200 units
            /// ahead over ten frames and is reset on the eleventh. Hits use strength 4.
            /// </summary>
            protected void HandleBeamCollision()
            {
                beamCounter += timeDelta;
                float dist = timeDelta * 20.0f;
                beamMask.X += FaceRight ? dist : -dist;

                if (beamCounter > 10.0f)
                {
                    beamCounter = 0.0f;
                    beamMask.Pos = beam.AllPos;
                    beamMask.Y -= beamMask.Height / 2.0f;
                    frank.FinishAttack();
                }

                Character target = terrain.IsCollidingWithHero(beamMask);
                if (target != null)
                {
                    character.CheckAttack(target.Rect, 4.0f);
                }

            }

            /// <summary>
            /// Turns emission on and sets the sign of the beam's X gravity from facing (negative
            /// when facing right). The emitter and hit box are placed 92 units ahead of Frank's
            /// centre and 8 up before the cue resumes.
            /// </summary>
            protected void EnableBeam()
            {
                beam.AllAutoAdding = true;
                beam.GravityXMultiplyAbsolute(FaceRight ? -1.0f : 1.0f);

                Vector2 pos = frank.CentrePos;
                pos.Y -= 8.0f;
                pos.X += FaceRight ? 92 : -92;
                beam.AllPos = pos;
                beamMask.Pos = pos;
                
                beamCue.Resume();
            }
            
            /// <summary>
            /// counter grows even while Frank is asleep, so on waking it may already exceed
            /// waitLimit. Frank wakes once the hero is within 224 and then stays awake. Past
            /// waitLimit the wait animation stops looping, so the current cycle plays out and its
            /// end triggers ChooseNextAttack.
            /// </summary>
            protected void HandleWait()
            {
                counter += timeDelta;

                if (!awake)
                {
                    if (distFromHero < 224.0f)
                    {
                        awake = true;
                    }
                    else
                    {
                        return;
                    }
                }

                if (counter >= waitLimit)
                {
                    frank.Actor.Anims[anim_Wait].Loop = false;
                }

                if (frank.Actor.CurrentAnim.Finished)
                {
                    ChooseNextAttack();
                }
            }

            /// <summary>
            /// SetMove leaves the previous animation running, so for the first 100 time units Frank
            /// stands still. Then the walk animation starts and counter is reset to count completed
            /// walk cycles. At each cycle end the landing sound plays. Frank then returns to Wait
            /// if walkLimit cycles are done or the heroes are dead; otherwise he turns to face the
            /// hero and restarts the walk.
            /// </summary>
            protected void HandleMove()
            {
                if (!preWalked)
                {
                    counter += timeDelta;
                    if (counter > 100.0f)
                    {
                        preWalked = true;
                        counter = 0.0f;
                        character.SetAnimation(anim_Walk);
                    }
                    else { return; }
                }

                frank.CheckCollision(frank.collStrength);
                float speed = baseWalkSpeed * timeDelta;
                Walk(speed);

                if (frank.Actor.CurrentAnim.Finished)
                {
                    SoundEngine.PlaySound("land");

                    if (counter >= walkLimit || objectLayer.HerosDead)
                    {
                        SetWait();
                        return;
                    }

                    counter += 1;
                    frank.SetFaceRight(dirFromHero.X > 0.0f);
                    character.FinishAttack();
                    character.SetAnimation(anim_Walk);
                }
            }

            /// <summary>
            /// Adds a bonus that grows as health falls: with baseWalkSpeed 2, timeDelta 1 and 10 of
            /// 20 health, speed is 2 + 2 * 0.5 * 0.05 = 2.05. Frank moves only while AnimTime is
            /// between 40 and 200. The screen shakes once in each such window, and shookFrame
            /// clears outside the window for the next step.
            /// </summary>
            protected void Walk(float speed)
            {
                speed += baseWalkSpeed * (1.0f - character.Health / character.MaxHealth) * 0.05f;
                if (!frank.FaceRight)
                {
                    speed *= -1.0f;
                }
                
                TweenAnimation anim = frank.Actor.CurrentAnim;
                if (anim.AnimTime > 40.0f && anim.AnimTime < 200.0f)
                {
                    PosX += speed;
                    if (!shookFrame)
                    {
                        objectLayer.ShakeScreen(true);
                        this.shookFrame = true;
                    }
                }
                else
                {
                    shookFrame = false;
                }
            }

            protected void SetJumpAttack()
            {
                character.SetAnimation(anim_Jump);
                state = FrankAIStates.Jump;
                lastMove = FrankAIStates.Jump;
                counter = 0.0f;
            }

            protected void SetShootBeam()
            {
                character.SetAnimation(anim_Shoot);
                state = FrankAIStates.ShootBeam;
                counter = 0.0f;
                beamCounter = 0.0f;
                movingHeadUp = true;
                hasShot = false;
                lastMove = FrankAIStates.ShootBeam;
            }

            /// <summary>
            /// Re-enables wait looping, which HandleWait may have turned off, restarts the wait
            /// animation and turns Frank toward the hero.
            /// </summary>
            protected void SetWait()
            {
                state = FrankAIStates.Wait;
                counter = 0.0f;
                frank.Actor.Anims[anim_Wait].Loop = true;
                character.SetAnimation(anim_Wait);
                frank.SetFaceRight(dirFromHero.X > 0.0f);
            }

            protected void SetMove()
            {
                state = FrankAIStates.Move;
                counter = 0.0f;
                preWalked = false;
                frank.Actor.Anims[anim_Wait].Loop = true;
                this.lastMove = FrankAIStates.Move;
                frank.SetFaceRight(dirFromHero.X > 0.0f);
            }
            
            /// <summary>
            /// The last chosen action; ChooseNextAttack uses it to avoid a repeated swipe or beam
            /// and to bias how walks and jumps alternate.
            /// </summary>
            protected int lastMove;
            /// <summary>
            /// Shared timer that each Set method resets. Wait and ShootBeam add time to it, while
            /// Move reuses it as a count of walk cycles.
            /// </summary>
            protected float counter;
            protected int waitLimit;
            protected float walkLimit;
            protected float beachChargeLimit;
            protected Cue beamCue;
            protected float beamCounter;
            protected bool preWalked;

            protected bool shookFrame;

            protected RectangleF swipeMask;
            protected ParticleGroup beam;
            protected RectangleF beamMask;

            protected float baseWalkSpeed;
            protected bool hasShot;
            protected bool movingHeadUp;

            protected bool awake;
            protected bool playedSwipe;
            
            /// <summary>
            /// Ids for state and lastMove; they do not match the anim_ numbering (Jump is 3 here,
            /// but anim_Jump is 2).
            /// </summary>
            public class FrankAIStates : IAIStates
            {
                public const int Wait = 0;
                public const int Move = 1;
                public const int ShootBeam = 2;
                public const int Jump = 3;
                public const int Swipe = 4;
            }
        }
    }
}
