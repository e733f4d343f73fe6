using Rennovia;
using Microsoft.Xna.Framework;
using System;

namespace Parasitus
{
    /// <summary>
    /// The evil one-eyed Cyclops.
    /// </summary>
    public class Cyclops : BipedalEnemy
    {
        //animation constants
        protected const int anim_Stand = 0;
        /// <summary>
        /// Animations come in pairs: an even index plus the odd index after it. SetSlam and
        /// SetAttack pick index + 1 when the hero is to the right.
        /// </summary>
        protected const int anim_Walk = 2;
        protected const int anim_Attack = 4;

        /// <summary>
        /// This is also used as a frame length. FindTerrainDir and HandleSlam spot the pause frame
        /// by AnimLength == walkWaitLimit, so no other frame may have this exact length.
        /// </summary>
        protected const int walkWaitLimit = 1200;

        /// <summary>
        /// Shared by every Cyclops. It is loaded once and cloned per instance; FreeStatics nulls it
        /// so the next constructor reloads it.
        /// </summary>
        protected static Tile baseTile;
        protected Tile head;

        /// <summary>
        /// Chance of escaping out-of-control shifts like Burning or Frozen - for Immobile it's
        /// calced in when that case is triggered
        /// </summary>
        protected override float iceResistance
        {
            get { return 0f; }
        }

        protected bool hasShotFlame;

        /// <summary>
        /// how long the Cyclops has been dying
        /// </summary>
        private float deathCounter;

        /// <summary>
        /// -1 means no walk frame has shaken the screen yet.
        /// </summary>
        protected int shookFrame = -1;

        /// <summary>
        /// Basic Constructor
        /// </summary>
        /// <param name="objectLayer">objectLayer to which this player should be added</param>
        /// <param name="maximumHealth">how much health the player can have when at full strength
        /// </param>
        /// <param name="enemyLevel">enemy level of this character</param>
        public Cyclops(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            //pump up his health according to difficutly
            float healthMod = 20f;
            // Health comes only from difficulty: Easy 12, Hard 30, anything else 20. Both health
            // and maxHealth are overwritten, so maximumHealth has no effect on them.
            if (Parasitus.GameDifficulty == Difficulty.Easy)
                healthMod = 12f;
            else if (Parasitus.GameDifficulty == Difficulty.Hard)
                healthMod = 30f;

            this.health = this.maxHealth = healthMod;

            LoadTile();

            ai = new CyclopsAI(this);
            isUnflinching = true;
            hasShotFlame = false;
            deathCounter = 0;
            SetVariables();

            useFire = true;

            SetDifficultyParams();
        }

        /// <summary>
        /// Frees up statics
        /// </summary>
        public static void FreeStatics()
        {
            baseTile = null;
        }

        /// <summary>
        /// Loads the Cyclops graphics and collision masks
        /// </summary>
        protected void LoadTile()
        {
            //if it doesn't exist - make it
            if (baseTile == null)
            {
                String filePath = StringHelper.Home +
                                        "Characters\\\\Enemies\\\\cyclops.xml";
                node = RennoviaGlobal.GetRootNode(filePath);
                baseTile = new Tile(charLayer);
                baseTile.Import(node);

                //Setup writhe animations
                baseTile.Animations[3].FrameLengthMultiplier(2f);
                int frameLength = walkWaitLimit;
                baseTile.Animations[3].Frames[2].AnimLength = frameLength;
                baseTile.Animations[3].LastFrame.AnimLength = frameLength;

                // Steps by 2 and reads i + 1, so Animations.Count must be even or the last pair
                // goes out of range.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                {
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i],
                                                baseTile.Animations[i + 1]);

                }

                //add deviations
                for (int i = 0; i < baseTile.Animations.Count; i++)
                {
                    // Only the even animations of each pair get the -8 x deviation.
                    if (i % 2 == 0)
                    {//right hand
                        baseTile.Animations[i].AddDeviation(new Vector2(-8, 0f));
                    }

                }
            }
            // Each instance gets its own tile cloned from the shared base, so per-instance
            // animation state doesn't leak between Cyclopes.
            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);
            standardMaskInfo = new RectMaskInfo(new Vector2(22f, 48f), new Vector2(12f, 48f));
            crawlMaskInfo = new RectMaskInfo(new Vector2(40f, 64f), new Vector2(12f, 24f));
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions,
                                            100);
            SetMaskCat();

            //HEAD
            head = new Tile(charLayer);
            // The head is cut from the body texture: a 22x25 region at (288, 96). Its origin at x
            // = 11 is half the width, so Roll spins it about that point.
            head.CurrentFrame.Texture = tile.Texture;
            head.CurrentFrame.TextureCoordinate = new Vector2(288, 96);
            head.Origin = new Vector3(11f, 18f, 0f);
            head.CurrentFrame.Dimensions = new Vector2(22f, 25f);
            // Hidden until the attack's last frame or the death animation shows it.
            head.Visible = false;

            // The head is added to charLayer separately, so Dispose has to remove it separately
            // too.
            charLayer.AddTile(tile);
            charLayer.AddTile(head);
        }

        /// <summary>
        /// Specific to Cyclops. Decorated to haul ass if he's just starting to slam his chest.
        /// </summary>
        protected override void FindTerrainDir()
        {
            base.FindTerrainDir();
            if (IsAnim(anim_Walk))
            {
                //if he's doing his special weight-up-before-attacking anim
                //force him to halt all movement
                if (tile.CurrentFrame.AnimLength == walkWaitLimit)
                {
                    leftDir = rightDir = Vector2.Zero;

                    //if this is the first time he's hit this frame - time to WOBBLE THE SCREEN
                    if (shookFrame != tile.CurrentAnimation.CurFrame)
                    {
                        shookFrame = tile.CurrentAnimation.CurFrame;
                        float distFromCamera = (float)Math.Abs(camera.TargetX - this.PosX);
                        // Only shakes when he is within 512 horizontally of the camera target.
                        if (distFromCamera < 512)
                        {
                            ObjectLayer.ShakeScreen(true);
                        }
                    }
                }
            }
            else
            {
                shookFrame = -1;
            }
        }

        /// <summary>
        /// Updates the Cyclops's severed head
        /// </summary>
        protected void HandleHead()
        {
            // Once dead, Die moves and rolls the head itself, so following the body here would
            // overwrite that.
            if (head.Visible && !isDead)
                SetHeadPos();
        }

        /// <summary>
        /// Changes the position of his head to match his body
        /// </summary>
        protected void SetHeadPos()
        {
            head.Pos = this.Pos;
            // The head sits 22 above the body, shifted 12 right when facing right or 22 left
            // otherwise.
            head.PosY -= 22;
            if (FaceRight)
            {
                head.PosX += 12;
            }
            else
            {
                head.PosX -= 22;
            }
            head.MirrorHorizontal = !FaceRight;
        }

        /// <summary>
        /// On death, adds a health pickup with some chance
        /// </summary>
        protected override void HandleDeath()
        {
            // Runs its work only once isDead is set, and the pickup is added before the base
            // handling.
            if (!isDead)
                return;
            AddPickup();
            base.HandleDeath();
        }

        /// <summary>
        /// Updates invulnerability effect by tinting the head as well as the legs
        /// </summary>
        protected override void HandleInvulnerability()
        {
            base.HandleInvulnerability();
            // g starts from the body's alpha. While taking damage it takes the body's green
            // instead and keeps full alpha. Otherwise g also becomes the head's alpha, so the head
            // fades with the body.
            byte g = tile.VertColors[0].A;
            if (takingDamage)
            {
                g = tile.VertColors[0].G;
                head.SetVertColour(-1, new Color(255, (int)g, (int)g, 255));
            }
            else
            {
                head.SetVertColour(-1, new Color(255, (int)g, (int)g, (int)g));
            }
            head.ComputeVertices();
        }

        /// <summary>
        /// Updates the Cyclops
        /// </summary>
        public override void Update()
        {
            // The head is placed before the base update runs.
            HandleHead();
            base.Update();
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.charLayer.RemoveTile(head);
        }

        /// <summary>
        /// Ignore being thrown back
        /// </summary>
        public override void ThrowBack()
        {
        }

        /// <summary>
        /// Set up the taking damage anim - ignore it for Cyclops
        /// </summary>
        protected override void SetTakeDamageAnim()
        {
        }

        /// <summary>
        /// Setup death animation
        /// </summary>
        protected override void SetDeathAnimation()
        {
            // Death reuses the last frame of the attack animation with the head shown beside the
            // body.
            SetAnimation(anim_Attack);
            head.Visible = true;
            SetHeadPos();
            tile.CurrentAnimation.CurFrame = tile.CurrentAnimation.NumFrames - 1;
        }


        /// <summary>
        /// Decorated to play a particular destruction sound
        /// </summary>
        public override void Destroy()
        {
            // The AI is disposed first, which removes the drop flame layer and disposes the
            // projectile.
            ai.Dispose();
            base.Destroy();
            SoundEngine.PlaySound("zombiesplatter");
            // Resets the counter so that Die sheds blood for a fresh 50 time units.
            deathCounter = 0;
        }


        /// <summary>
        /// Modified to fade the head as well, and to shed blood continuously
        /// </summary>
        /// <param name="dev">Maximum offset in x and y of the dying entity's position at any given point in
        /// time.</param>
        /// <param name="rand">Random parameters for negative/positive displacement</param>
        public override void Die(Vector2 dev, Vector2 rand)
        {
            //perform first destruction routine
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);

                fade = 255;
                hasFaded = false;
            }

            // Fade drops 2.5 per time unit and is clamped at 0, so from 255 it reaches 0 after 102
            // time units.
            float fadeDelta = 2.5f * timeDelta;
            fade -= fadeDelta;

            if (fade < 0)
                fade = 0;

            //fade the head out first, and then do the rest of the stuff
            if (head.Visible)
            {
                //increase roll
                float rollDelta = timeDelta * 1.8f;
                if (!FaceRight)
                    rollDelta *= -1f;

                head.Roll += rollDelta * 2.5f;
                //head velocity
                head.PosX += rollDelta * 0.7f;
                //fall down a little first
                float fallCounter = hasFaded ? 375f - fade : 125f - fade;
                head.PosY += fallCounter * 0.012f * timeDelta;

                // Hiding the head here is what lets CompletelyFaded go on to the base handling.
                if (fade <= 0)
                {
                    head.Visible = false;
                    hasShotFlame = true;
                }
            }

            deathCounter += timeDelta;
            // Blood is launched every update for the first 50 time units of dying.
            if (deathCounter < 50)
            {
                LaunchBlood(1, new Vector2(CentrePos.X - 8, CentrePos.Y - 24));
            }

            DeathFadeNoFire(tile, rand);
            DeathFadeNoFire(head, rand);
        }

        /// <summary>
        /// Sets fire
        /// </summary>
        protected void SetFire()
        {
            Vector3 pos = new Vector3(Pos, 0f);
            if (!FaceRight)
            {
                pos.X -= 12;
            }
            else
            {
                pos.X += 16;
            }

            //add some random
            int rand = 12;
            pos += new Vector3(Rennovia.Gus.NextInt(-rand, rand + 1),
                                Rennovia.Gus.NextInt(-rand, rand + 1), 0);
            int dirX;
            if (!FaceRight)
                dirX = Rennovia.Gus.NextInt(-7, 3);
            else
                dirX = Rennovia.Gus.NextInt(-2, 8);
        }

        /// <summary>
        /// Is fired once the Cyclops's fading is over
        /// </summary>
        protected override void CompletelyFaded()
        {
            //if the head is still visible, don't do anything
            if (head.Visible == true)
            {
                // The base fade completion waits until Die has hidden the head.
                return;
            }
            base.CompletelyFaded();
        }

        #region Cyclops AI

        /// <summary>
        /// Describes the unique behaviours of the Cyclops.
        /// </summary>
        public class CyclopsAI : PatrolAndAttackAI
        {
            /// <summary>
            /// Quick shortcut to the Cyclops instance
            /// </summary>
            protected Cyclops cyclops
            {
                // The cast holds because the constructor only accepts a Cyclops.
                get { return ((Cyclops)character); }
            }

            /// <summary>
            /// Describing Cyclops states.
            /// </summary>
            public class CyclopsStates
            {
                /// <summary>
                /// Attack by slamming the floor and creating lightning, causing an earthquake
                /// </summary>
                public const int Slam = 5;
            }

            /// <summary>
            /// Amount of time to spend weight-training in attack mode before attacking
            /// </summary>
            protected float attackLimit = 100f;

            /// <summary>
            /// how long we have been in attack mode
            /// </summary>
            protected float attackCounter;

            /// <summary>
            /// Particle system for dropping inert fire on the ground
            /// </summary>
            protected CustomParticleSystem dropFlame;

            /// <summary>
            /// Collision mask for fire on the ground
            /// </summary>
            protected RectangleF dropMask;

            /// <summary>
            /// Fireshooty ball
            /// </summary>
            protected RodanProjectile projectile;

            /// <summary>
            /// True if a flame is actually on fire. Don't like it.
            /// </summary>
            protected bool dropFireLit;  //har har look at the pun

            /// <summary>
            /// Set up the Cyclops AI
            /// </summary>
            /// <param name="ownerCharacter">Attached character</param>
            public CyclopsAI(Cyclops ownerCharacter)
                    : base(ownerCharacter, 2, 4, 0, 0, 2, StringHelper.Home +
                                                                "Variables\\Cyclops\\" +
                                                                "PatrolAndAttackAI.txt")
            {
                //set up collision entities
                dropFlame = new CustomParticleSystem(sceneManager, Vector3.Zero,
                                                    camera, 2, name + "_DropFlame");
                // The flame system is imported, then reinitialised with AutoAdding off, so it
                // emits nothing until HandleAttack turns it on.
                dropFlame.Import(RennoviaGlobal.GetRootNode(StringHelper.Home +
                                             "Effects\\\\doppelgangerlitflame.xml"));
                projectile = new RodanProjectile(character);

                //turn off psystem, hide fade layer
                dropFlame.Reinitialize();
                dropFlame.Depth = 2;
                dropFlame.AutoAdding = false;
                sceneManager.AddLayer(dropFlame);

                // A 4x4 mask. HandleAttack offsets it by -2 so that it is centred on the flame
                // position.
                dropMask = new RectangleF(0, 0, 4, 4);
                
            }

            /// <summary>
            /// Resets the AI
            /// </summary>
            public override void ResetAI()
            {
                // While the Cyclops is taking damage or invulnerable the AI keeps its current
                // state instead of resetting.
                if (character.IsTakingDamage || character.Invulnerable)
                {
                    return;
                }

                base.ResetAI();
            }

            /// <summary>
            /// Called before starting the step back, called when prepared to launch into
            /// a weapon slam animation back up to target
            /// </summary>
            protected override void SetStepBack()
            {
                SetCharge();
            }

            /// <summary>
            /// Smash the ground after attacking
            /// </summary>
            protected override void HandleAttack()
            {
                // On the attack's last frame the head is shown tilted 45 toward the facing side
                // and the flame starts dropping. head.Visible keeps this from repeating.
                if (!cyclops.head.Visible &&
                    tile.CurrentAnimation.CurFrame ==
                    tile.CurrentAnimation.NumFrames - 1)
                {
                    cyclops.head.Visible = true;
                    cyclops.head.Roll = FaceRight ? 45 : -45;
                    dropFlame.AutoAdding = true;
                    dropFireLit = true;
                    dropFlame.Pos = cyclops.Pos;
                    dropFlame.PosX += (FaceRight ? 12 : -8);
                    dropFlame.PosY -= 16;
                }

                if (dropFlame.AutoAdding)
                {
                    //figure out y velocity
                    Vector2 flameVelocity = new Vector2(FaceRight ? 3 : -3, 3) * timeDelta;
                    dropFlame.Pos += flameVelocity;
                    dropMask.X = dropFlame.PosX - 2;
                    dropMask.Y = dropFlame.PosY - 2;

                    TerrainObject coll = terrain.IsCollidingWithRest(dropMask);
                    // When it hits terrain, emission stops and a fire projectile launches with a
                    // 32 offset in the facing direction.
                    if (coll != null)
                    {
                        dropFlame.AutoAdding = false;
                        Vector2 earthShake = new Vector2(FaceRight ? 32 : -32, 0);
                        projectile.Launch(RodanProjectile.ProjType.Fire, earthShake);
                    }
                }

                // After attackLimit (100), the head rolls back by timeDelta per update. Then 50
                // more time units pass before charging.
                if (attackCounter > attackLimit)
                {
                    //first rotate the cyclops's head to defo line
                    if (cyclops.head.Roll != 0)
                    {
                        if (FaceRight)
                            cyclops.head.Roll -= timeDelta;
                        else
                            cyclops.head.Roll += timeDelta;
                    }
                    else
                    {
                        attackCounter += timeDelta;
                        if (attackCounter > attackLimit + 50)
                        {
                            SetCharge();
                            cyclops.head.Visible = false;
                        }
                    }

                    //onverrotate the head
                    if (FaceRight && cyclops.head.Roll < 0 ||
                        !FaceRight && cyclops.head.Roll > 0)
                    {
                        // Roll is compared with exactly 0 above, so overshoot is snapped to 0 or
                        // the head would never count as level.
                        cyclops.head.Roll = 0;
                    }
                }
                else
                {
                    attackCounter += timeDelta;
                }
            }

            /// <summary>
            /// Setup main charge in leap
            /// </summary>
            protected override void SetAttack()
            {
                cyclops.FinishAttack();
                attackCounter = 0;

                //stop if still attacking
                if (dropFireLit)
                {
                    SetSlam();
                    return;
                }

                //otherwise
                if (state != CyclopsStates.Slam)
                {
                    //50/50 whether to slam or throw some fire
                    int choice = Rennovia.Gus.NextInt(0, 2);

                    //if slam, do that
                    if (choice == 0)
                    {
                        SetSlam();
                        return;
                    }
                }

                dropFireLit = false;
                state = PatrolStates.Attack;
                // A positive dirFromHero.X picks the odd, paired animation.
                tile.SetAnimation(dirFromHero.X > 0 ? attackAnim + 1 : attackAnim);
                attackCounter = 0;
            }

            /// <summary>
            /// Charge!
            /// </summary>
            protected void SetSlam()
            {
                state = CyclopsStates.Slam;
                tile.SetAnimation(dirFromHero.X > 0 ? anim_Walk + 1 : anim_Walk);
                // A slam starts on the walk animation's last frame, which is a pause frame, so
                // HandleSlam first speeds up the animation without moving.
                tile.CurrentAnimation.CurFrame =
                    tile.CurrentAnimation.NumFrames - 1;
                dropFireLit = false;
                SoundEngine.PlaySound("stomp");
            }

            /// <summary>
            /// Slams the ground, causes earthquake
            /// </summary>
            protected void HandleSlam()
            {
                // dev is 2.5 times the patrol distance for this update.
                float dev = patrolSpeed * timeDelta;
                dev *= 2.5f;

                float chargeCounterDelta = timeDelta * 25;

                tile.CurrentAnimation.AnimCounter += chargeCounterDelta;

                //terminate attack when we hit an edge
                if (!walkCheck && !character.isAirborne)
                {
                    SetAttack();
                    return;
                }
                //if we have not started letting forth lightning
                if (tile.CurrentFrame.AnimLength != walkWaitLimit)
                {
                    // The counter grows by the distance per update. Movement only starts once it
                    // passes 100.
                    attackCounter += dev;
                    if (attackCounter > 100)
                    {
                        Pos = Pos + WalkDir * (faceRight ? dev : -dev);
                    }
                }
                //increase the charge up speed
                else
                {
                    // On a pause frame the animation advances 6 times faster in total: 25 plus 125
                    // per time unit.
                    tile.CurrentAnimation.AnimCounter += chargeCounterDelta * 5;
                }

                //check attack and die
                if (attackCounter > 100)
                {
                    Character body = terrain.IsCollidingWithHero(character.Rect.MainRect);
                    if (body != null)
                    {
                        cyclops.CheckAttack(body.BodyMask.TerrainObject, 4f);
                    }
                }

                // Past 350 the slam ends and a new attack is chosen.
                if (attackCounter > 350)
                {
                    SetAttack();
                }
            }

            /// <summary>
            /// Calls either attack or charge based on distance
            /// </summary>
            protected void SetPostSlam()
            {
                if (character.HorizontalDistanceFromHero < attackDistance &&
                    character.isFacingHero)
                {
                    SetAttack();
                }
                else
                {
                    SetCharge();
                }
            }

            /// <summary>
            /// Removes the event from the scene manager
            /// </summary>
            public override void Dispose()
            {
                // The layer is removed from the scene manager before the particle system is
                // disposed.
                sceneManager.RemoveLayer(dropFlame);
                projectile.Dispose();

                dropFlame.Dispose();
                base.Dispose();
            }

            /// <summary>
            /// Perform appropriate behaviours based on the current state
            /// </summary>
            public override void Update()
            {
                // The projectile updates every frame whatever the state, so a launched fire keeps
                // moving.
                projectile.Update();

                base.Update();

                // Slam is a Cyclops-only state, so it is handled here after the base update.
                if (state == CyclopsStates.Slam)
                {
                    HandleSlam();
                }
            }
        }
        #endregion
    }
}
