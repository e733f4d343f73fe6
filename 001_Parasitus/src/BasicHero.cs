/*
 * Runs a player character on top of BipedalCharacter. Each Update reads input through GameControls
 * and moves the hero between run, crawl, jump, wall-slide and flip states, all kept in the
 * inherited states set. It then advances the weapon, the optional barrier and trails, and the
 * turbo, rumble and respawn timers. A subclass must call SetInnerAnims and assign weapon, blocking
 * and wallSlideMaskInfo before the first Update, because these are used directly; barrier and
 * trails are null unless AddEffects or LoadTrails is called. Death ends in either a respawn that
 * spends one life or CompletelyKill, which takes the hero out of play.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// A player character: controls, running, jumping, wall sliding, crawling, flipping,
    /// blocking, weapon, score/charge, lives and respawning.
    /// </summary>
    public abstract class BasicHero : BipedalCharacter, Hero
    {
        public const int DefaultLives = 3;
        /// <summary>
        /// chargeLevel runs from 1 to MaxChargeLevel, and comboCharge runs from 0 to ChargeLimit
        /// within a level; see AddComboCharge.
        /// </summary>
        public const int MaxChargeLevel = 3;
        public const float ChargeLimit = 20f;

        /// <summary>
        /// This state id is stored in the same states set as State.run, State.crawl and State.fall,
        /// so its value has to differ from those ids.
        /// </summary>
        protected const int WallSliding = 6;
        /// <summary>
        /// The ceiling that CheckWallSlide puts on Gravity on every frame of a slide, which keeps
        /// the descent slow.
        /// </summary>
        protected const float WallSlideSpeed = 1f;
        /// <summary>
        /// The amount of horizontal flip speed lost per unit of timeDelta in HandleFlip.
        /// </summary>
        protected const float FlipDecay = 0.15f;
        /// <summary>
        /// HandleRespawn counts this down at 0.2 per unit of ObjectLayer.TimeDelta, so a full wait
        /// takes 750 units.
        /// </summary>
        protected const float ReviveTime = 150f;
        /// <summary>
        /// Counted down by ObjectLayer.TimeDelta in HandleTurbo; TurboSpeed is the animation speed
        /// multiplier used during turbo.
        /// </summary>
        protected const float TurboTime = 700f;
        protected const float TurboSpeed = 1.5f;
        /// <summary>
        /// Once rumbleCounter passes this value, HandleRumble sends a zero vibration.
        /// </summary>
        protected const float RumbleTime = 15f;

        protected Weapon weapon;
        protected Block blocking;
        protected HeroHud hud;
        protected GameControls controls;
        protected PlayerDevice playerDevice;
        protected BarrierShield barrier;
        protected Trails trails;

        protected bool isAI;
        protected bool relativeShoulderButtons;
        protected RectMaskInfo wallSlideMaskInfo;

        /// <summary>
        /// For run, wallJump and flip, the base id is the left-facing animation and id + 1 is the
        /// right-facing one; Face, SetRunAnim, CheckWallSlide, SetFlip and SetBail all rely on this
        /// pairing.
        /// </summary>
        protected int standAnim, runAnim, jumpAnim, fallAnim, duckAnim, wallJumpAnim, flipAnim;
        /// <summary>
        /// The starting horizontal leapSpeed of a ground flip or wall jump. HandleFlip then decays
        /// it toward zero.
        /// </summary>
        protected float flipSpeed;

        protected int lives;
        protected int score;
        protected int scoreMultiplier;
        protected int enemiesKilled;
        protected int fullCharges;
        protected int chargeLevel;
        /// <summary>
        /// The progress toward the next charge level. Taking damage resets it, and so does
        /// respawning.
        /// </summary>
        protected float comboCharge;

        protected bool waitingRespawn;
        protected float reviveCountdown;
        protected float turboCounter;
        /// <summary>
        /// rumble holds the current vibration strength, where zero means off; rumbleCounter holds
        /// the time elapsed since SetRumble.
        /// </summary>
        protected float rumble, rumbleCounter;

        #region Properties

        public int Lives { get { return lives; } set { lives = value; } }
        public int Score { get { return score; } }
        public int ScoreMultiplier { get { return scoreMultiplier; } set { scoreMultiplier = value; } }
        public int EnemiesKilled { get { return enemiesKilled; } }
        public int FullCharges { get { return fullCharges; } }
        public int ChargeLevel { get { return chargeLevel; } }
        public float ComboCharge { get { return comboCharge; } }
        public float ComboBar { get { return weapon.ComboBar; } }

        public bool IsAI { get { return isAI; } }
        public BipedalCharacter Character { get { return this; } }
        public PlayerDevice PlayerDevice { get { return playerDevice; } }
        public GameControls Controls { get { return controls; } }
        public IHud Hud { get { return hud; } }
        public Block Blocking { get { return blocking; } }

        public bool IsAttacking { get { return weapon.IsAttacking; } }
        public bool IsBlocking { get { return blocking.IsBlocking; } }
        public bool IsFlipping { get { return IsAnim(flipAnim); } }
        /// <summary>
        /// A wall slide counts as airborne, so Jump's ground branch and CheckCrawl refuse to act
        /// while sliding, and SetFall does nothing.
        /// </summary>
        public override bool isAirborne { get { return base.isAirborne || states.Contains(WallSliding); } }
        public bool IsWaitingRespawn { get { return waitingRespawn; } }
        public float ReviveCountdown { get { return reviveCountdown; } }

        /// <summary>
        /// The other player's hero (2 player games)
        /// </summary>
        public BasicHero OtherHero
        {
            get
            {
                // In a two-hero layer this returns the first hero that is not this one, or null
                // when no other hero exists.
                foreach (Hero hero in ObjectLayer.Heroes)
                {
                    if (hero != this)
                        return hero as BasicHero;
                }
                return null;
            }
        }

        #endregion

        public BasicHero(ObjectLayer objectLayer, int maximumHealth, PlayerDevice playerDevice, bool isArtificialIntelligence)
            : base(objectLayer, maximumHealth)
        {
            this.playerDevice = playerDevice;
            isAI = isArtificialIntelligence;
            isHero = true;
            // The name is built from the device value, so each hero in a two-player game gets a
            // different name.
            name = "Hero" + playerDevice;

            lives = DefaultLives;
            scoreMultiplier = 1;
            chargeLevel = 1;
            flipSpeed = 4f;

            // Controls are created last because CreateControls reads playerDevice and isAI, which
            // are set above.
            CreateControls();
        }

        /// <summary>
        /// Keyboard (player 1 only) and pad bindings. AI heroes only obey fed input.
        /// </summary>
        protected void CreateControls()
        {
            controls = new GameControls(playerDevice, ObjectLayer);
            // Only GamePad1 and Keyboard heroes that are not AI are left unrestricted; AI heroes
            // and every other device are limited to pad input.
            controls.RestrictToPad = isAI || (playerDevice != PlayerDevice.GamePad1 && playerDevice != PlayerDevice.Keyboard);

            controls.AddInput("Left", Keys.Left, GamePadKeys.BothLeft);
            controls.AddInput("Right", Keys.Right, GamePadKeys.BothRight);
            controls.AddInput("Up", Keys.Up, GamePadKeys.BothUp);
            controls.AddInput("crawl", Keys.Down, GamePadKeys.BothDown);
            controls.AddInput("jump", Keys.Space, GamePadKeys.A);
            controls.AddInput("Fire", Keys.X, GamePadKeys.X);
            controls.AddInput("SecondAlternateFire", Keys.C, GamePadKeys.Y);
            controls.AddInput("block", Keys.Z, GamePadKeys.RightShoulder);
            controls.AddInput("RightShoulder", Keys.Z, GamePadKeys.RightShoulder);
            controls.AddInput("LeftShoulder", Keys.A, GamePadKeys.LeftShoulder);
        }

        protected void SetInnerAnims(int stand, int run, int jump, int fall, int duck, int wallJump, int flip, int takeDamage)
        {
            standAnim = stand;
            runAnim = run;
            jumpAnim = jump;
            fallAnim = fall;
            duckAnim = duck;
            wallJumpAnim = wallJump;
            flipAnim = flip;
            takeDamageAnim = takeDamage;
        }

        protected void AddEffects()
        {
            barrier = new BarrierShield(this);
        }

        protected void LoadTrails(int count, int spacing)
        {
            trails = new Trails(ObjectLayer, tile, count, spacing);
        }

        #region Update

        public override void Update()
        {
            if (!isActive)
                return;

            // Input is handled before base.Update, so the inherited update sees the states and
            // position changed by this frame's input. A dead hero skips input but keeps updating.
            if (!isDead)
                HandleControls();

            base.Update();

            // HandleFlip decays flip speed only while a flip animation plays in the air.
            if (!isDead && isAirborne && IsFlipping)
                HandleFlip();

            weapon.Update();
            if (barrier != null)
                barrier.Update();
            if (trails != null)
                trails.Update();

            // These run even while the hero is dead, so timers keep counting and the respawn
            // countdown can finish.
            HandleTurbo();
            HandleRumble();
            HandleRespawn();
        }

        public virtual void HandleControls()
        {
            // Blocking is updated every frame, even while the hero is down or taking damage, so
            // the block state keeps advancing during those frames.
            blocking.Update();

            if (IsDown || takingDamage)
                return;

            CheckAttackInput();

            // Attack input is still read while blocking, but every movement check is skipped.
            if (blocking.IsBlocking)
                return;

            CheckCrawl();
            CheckRun();
            if (CheckJumpInput())
                Jump();
            CheckWallSlide();
            CheckStand();
        }

        protected void CheckAttackInput()
        {
            bool fire = controls["Fire", false];
            bool alternate = controls["SecondAlternateFire", false];

            // Pressing both buttons gives ButtonPress.Both. Fire while crawl is held gives Down,
            // fire alone gives Normal, and the second button alone gives Alternate.
            if (fire && alternate)
                weapon.Attack(ButtonPress.Both);
            else if (fire)
                weapon.Attack(controls["crawl", true] ? ButtonPress.Down : ButtonPress.Normal);
            else if (alternate)
                weapon.Attack(ButtonPress.Alternate);
        }

        protected virtual bool CheckJumpInput()
        {
            return controls["jump", false];
        }

        /// <summary>
        /// Jumps off the ground, or off the wall when wall sliding
        /// </summary>
        protected void Jump()
        {
            // While wall sliding, the jump button becomes a wall jump instead of a ground jump.
            if (states.Contains(WallSliding))
            {
                SetBail();
                return;
            }
            // A ground jump needs the hero to be grounded and not airborne.
            if (isAirborne || !OnGround)
                return;

            // The hero leaves crawl and stops running before StartJump. The jump animation is not
            // set while attacking, so the attack keeps its animation.
            ResetFromCrawl();
            states.Remove(State.run);
            StartJump();
            if (!weapon.IsAttacking)
                SetAnimation(jumpAnim);
        }

        protected void CheckCrawl()
        {
            bool crawl = controls["crawl", true];
            // Crawl starts only on the ground and stops as soon as the button is released.
            if (crawl && !states.Contains(State.crawl) && !isAirborne && OnGround)
                SetCrawl();
            else if (!crawl && states.Contains(State.crawl))
                ResetFromCrawl();
        }

        protected virtual void SetCrawl()
        {
            states.Remove(State.run);
            states.Add(State.crawl);
            rectMask.SetMaskInfo(crawlMaskInfo, true);
            SetAnimation(duckAnim);
        }

        protected virtual void CheckRun()
        {
            bool left = controls["Left", true];
            bool right = controls["Right", true];
            // Holding both directions, or neither, counts as no input and stops running.
            if (left == right)
            {
                states.Remove(State.run);
                return;
            }

            bool runRight = right;
            // Movement is cancelled while the hero is touching a wall on the side it is heading
            // toward, but the hero can still turn.
            bool againstWall = runRight ? Collision.Right : Collision.Left;
            if (isAirborne)
            {
                // In the air the hero moves only along X and no run state is added. For example,
                // with runningSpeed 2 and timeDelta 1, moving left shifts PosX by -2.
                if (!againstWall)
                    PosX += (runRight ? runningSpeed : -runningSpeed) * timeDelta;
                if (!weapon.IsAttacking)
                    Face(runRight);
                return;
            }
            // A crawling or attacking hero can turn, except during an attack, but cannot move.
            if (states.Contains(State.crawl) || weapon.IsAttacking)
            {
                if (!weapon.IsAttacking)
                    Face(runRight);
                states.Remove(State.run);
                return;
            }

            if (!againstWall)
                Pos += WalkDir * (runRight ? runningSpeed : -runningSpeed) * timeDelta;
            if (!states.Contains(State.run))
                states.Add(State.run);
            SetRunAnim(runRight);
        }

        protected virtual void SetRunAnim(bool runRight)
        {
            // The run animation is left alone when it already plays in the right direction, so it
            // does not restart every frame.
            if (IsAnim(runAnim) && FaceRight == runRight)
                return;
            tile.SetAnimation(runRight ? runAnim + 1 : runAnim);
        }

        /// <summary>
        /// Turns to the given side keeping the current animation and frame
        /// </summary>
        protected void Face(bool right)
        {
            if (FaceRight == right)
                return;
            // Switching to the paired id (+1 for right, -1 for left) and copying the frame and
            // counter turns the hero mid-animation without restarting it.
            FrameAnimation oldAnim = tile.CurrentAnimation;
            tile.CurAnim += right ? 1 : -1;
            tile.CurrentAnimation.CurFrame = oldAnim.CurFrame;
            tile.CurrentAnimation.AnimCounter = oldAnim.AnimCounter;
        }

        public virtual void CheckStand()
        {
            // The stand animation is used only when no state is active, for example not running,
            // crawling, falling or sliding.
            if (states.Count == 0 && !takingDamage && !isDead && !IsAnim(standAnim))
                SetAnimation(standAnim);
        }

        /// <summary>
        /// Slides slowly down a wall while falling and pushing against it
        /// </summary>
        public virtual void CheckWallSlide()
        {
            // A slide needs the hero to be touching a wall and holding the direction toward it.
            bool wallLeft = Collision.Left && controls["Left", true];
            bool wallRight = Collision.Right && controls["Right", true];

            bool sliding = states.Contains(WallSliding);

            // The slide ends, or never starts, on the ground, when the hero is neither falling nor
            // already sliding, or when the hero stops pushing into a wall.
            if (OnGround || !(sliding || states.Contains(State.fall)) || !(wallLeft || wallRight))
            {
                EndWallSlide();
                return;
            }

            if (!sliding)
            {
                // Entering a slide ends any attack, replaces the fall state, removes horizontal
                // leap speed, and switches to the slide mask and the wall animation for that side.
                if (weapon.IsAttacking)
                    weapon.Finish();
                states.Remove(State.fall);
                states.Add(WallSliding);
                leapSpeed = 0;
                rectMask.SetMaskInfo(wallSlideMaskInfo, false);
                tile.SetAnimation(wallRight ? wallJumpAnim + 1 : wallJumpAnim);
            }

            // Gravity is capped on every frame of the slide. For example, a Gravity of 3 becomes
            // 1.
            if (Gravity > WallSlideSpeed)
                Gravity = WallSlideSpeed;
        }

        protected void EndWallSlide()
        {
            if (!states.Contains(WallSliding))
                return;
            states.Remove(WallSliding);
            // The standard mask is restored when the slide ends.
            rectMask.SetMaskInfo(standardMaskInfo, OnGround);
        }

        /// <summary>
        /// Wall jump: flips away from the wall being slid down
        /// </summary>
        public virtual void SetBail()
        {
            // The slide animation faces the wall (wallRight selects wallJumpAnim + 1), so the
            // current facing tells which side the wall is on.
            bool wallOnRight = FaceRight;
            EndWallSlide();
            // Gravity is cleared before StartJump, so the wall jump begins with no downward speed
            // left over from the slide.
            Gravity = 0;
            // Facing a wall on the right gives the left-facing flip and a negative leapSpeed,
            // which pushes the hero away from the wall.
            tile.SetAnimation(wallOnRight ? flipAnim : flipAnim + 1);
            leapSpeed = wallOnRight ? -flipSpeed : flipSpeed;
            StartJump();
        }

        /// <summary>
        /// Forward flip from the ground
        /// </summary>
        public void SetFlip()
        {
            ResetFromCrawl();
            states.Remove(State.run);
            tile.SetAnimation(FaceRight ? flipAnim + 1 : flipAnim);
            leapSpeed = FaceRight ? flipSpeed : -flipSpeed;
            StartJump();
        }

        protected virtual void HandleFlip()
        {
            // Hitting a wall in the direction of travel stops the horizontal flip speed at once.
            if (leapSpeed > 0 && Collision.Right || leapSpeed < 0 && Collision.Left)
                leapSpeed = 0;

            float decay = FlipDecay * timeDelta;
            // Speed moves toward zero and is clamped so it never changes sign. Starting at 4 with
            // timeDelta 1, it reaches 0 after 27 frames (4 / 0.15 ≈ 26.7).
            if (leapSpeed > 0)
                leapSpeed = Math.Max(0, leapSpeed - decay);
            else
                leapSpeed = Math.Min(0, leapSpeed + decay);
        }

        /// <summary>
        /// A jump rises without gravity (StartJump) until HandleJump turns it into a fall
        /// </summary>
        protected override void OnAirborne()
        {
            // While the jump state is set, the inherited airborne handling is skipped, so the rise
            // is not turned into a fall here.
            if (states.Contains(State.jump))
                return;
            base.OnAirborne();
        }

        protected override void SetFall()
        {
            // SetFall does nothing for a dead hero or one already airborne, which includes wall
            // sliding.
            if (isDead || isAirborne)
                return;
            base.SetFall();
            SetFallAnim();
        }

        protected virtual void SetFallAnim()
        {
            // The fall animation is not used during a flip, when it already plays, during an
            // attack, or against a hill collision.
            if (!IsAnim(flipAnim) && !IsAnim(fallAnim) && !weapon.IsAttacking && !Collision.Hill)
                SetAnimation(fallAnim);
        }

        #endregion

        #region Damage, death and respawn

        public bool TryBlock(Vector2 attackPos, float attackStrength)
        {
            // A dead hero never blocks.
            return !isDead && blocking.TryBlock(attackPos, attackStrength);
        }

        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // An active barrier takes the hit in place of the hero, and false is returned as if no
            // damage was done.
            if (barrier != null && barrier.IsActive && !isDead && !invulnerable)
            {
                barrier.TakeHit();
                return false;
            }

            bool didDamage = base.TakeDamage(giver, damage, stun);
            if (didDamage)
            {
                // Real damage resets the charge bar, ends any wall slide and starts a
                // half-strength rumble.
                comboCharge = 0;
                EndWallSlide();
                SetRumble(0.5f);
            }
            return didDamage;
        }

        public override void Destroy()
        {
            // Turbo and vibration are stopped before the base Destroy, so neither outlives the
            // hero.
            EndTurbo();
            SetRumble(0f);
            base.Destroy();
        }

        /// <summary>
        /// Once faded out, a dead hero with lives left respawns (2 players: beside the
        /// other hero after a countdown); without lives it leaves the game.
        /// </summary>
        protected void HandleRespawn()
        {
            // Nothing happens until the hero is dead and completely faded.
            if (!isDead || !completelyFaded)
                return;

            BasicHero other = OtherHero;
            // A living partner counts only in a two-player game.
            bool otherAlive = ObjectLayer.Is2Player && other != null && !other.IsDead;

            if (!waitingRespawn)
            {
                // Lives are checked only on the first pass. CompletelyKill clears isActive, so
                // Update stops calling this method.
                if (lives <= 0)
                {
                    CompletelyKill();
                    return;
                }
                waitingRespawn = true;
                // Alone, the countdown is 0 and the hero respawns on this same pass. With a living
                // partner it waits ReviveTime.
                reviveCountdown = otherAlive ? ReviveTime : 0;
            }

            reviveCountdown -= ObjectLayer.TimeDelta * 0.2f;
            if (reviveCountdown > 0)
                return;

            // By default the hero reappears where its own feet were. With a living partner it
            // reappears at the partner's feet, and after a spawn death it reappears at the layer's
            // spawn point.
            Vector2 foot = Pos + new Vector2(0, Rect.Dimensions.Y);
            if (otherAlive)
                foot = other.Pos + new Vector2(0, other.Rect.Dimensions.Y);
            else if (isSpawnDeath)
                foot = ObjectLayer.SpawnPoint;

            // The life is spent when the hero respawns, so a hero on its last life comes back with
            // 0 lives and its next death ends in CompletelyKill.
            lives--;
            Respawn(foot);
        }

        protected void Respawn(Vector2 foot)
        {
            isDead = false;
            isSpawnDeath = false;
            waitingRespawn = false;
            health = maxHealth;
            states.Clear();
            leapSpeed = jumpSpeed = 0;
            thrownBack = fallenDown = standingUp = takingDamage = false;
            fade = 255;
            hasFaded = completelyFaded = false;
            chargeLevel = 1;
            comboCharge = 0;

            // The body's terrain object is added back only if it is not already present, so it
            // never appears twice.
            if (!terrain.CollisionObjects.Contains(bodyMask.TerrainObject))
                terrain.AddCollisionObject(bodyMask.TerrainObject);
            // The standard mask is set before Pos, because the new position subtracts the mask
            // height to put the feet on foot.
            rectMask.SetMaskInfo(standardMaskInfo, false);
            Pos = foot - new Vector2(0, rectMask.Dimensions.Y);
            Gravity = 0;
            MaskIgnoreGravity = false;

            tile.Roll = 0;
            tile.Animate = true;
            tile.SetVertColour(-1, Color.White);
            SetAnimation(standAnim);
            weapon.Finish();

            // The hero returns invulnerable with its invincibility counter reset to zero.
            invulnerable = true;
            invinCounter = 0;
            controls.Enable = true;
        }

        public void TeleportSpawn(Vector2 pos)
        {
            // A dead hero is not teleported; a living one loses all vertical and horizontal motion
            // and any jump, fall or slide state.
            if (isDead)
                return;
            EndWallSlide();
            states.Remove(State.jump);
            states.Remove(State.fall);
            leapSpeed = 0;
            Gravity = 0;
            Pos = pos;
        }

        /// <summary>
        /// Takes the hero out of the game for good (no lives left)
        /// </summary>
        public virtual void CompletelyKill()
        {
            // Input is disabled and the tile is removed from the tile layer. isActive false makes
            // Update return at once from now on.
            controls.Enable = false;
            MaskIgnoreGravity = false;
            ObjectLayer.TileLayer.RemoveTile(tile);
            isActive = false;
        }

        #endregion

        #region Score, charge and pickups

        public void AddScore(int score)
        {
            // The multiplier is applied here. For example, 100 points at a multiplier of 2 adds
            // 200.
            this.score += score * scoreMultiplier;
        }

        public void AddDeadEnemy()
        {
            enemiesKilled++;
        }

        /// <summary>
        /// Fills the charge bar; a full bar raises the charge level
        /// </summary>
        public virtual void AddComboCharge(float value)
        {
            // A full bar ignores any further charge.
            if (comboCharge >= ChargeLimit)
                return;

            comboCharge += value;
            if (comboCharge < ChargeLimit)
                return;

            // For example, at level 1 with 18 charge, adding 5 gives 23: fullCharges goes up, the
            // level becomes 2 and the bar resets to 0, dropping the extra 3. At MaxChargeLevel the
            // bar stays at ChargeLimit instead.
            fullCharges++;
            if (chargeLevel < MaxChargeLevel)
            {
                chargeLevel++;
                comboCharge = 0;
            }
            else
                comboCharge = ChargeLimit;
        }

        public void SetMaxCharge()
        {
            chargeLevel = MaxChargeLevel;
            comboCharge = ChargeLimit;
        }

        public void AddLife()
        {
            lives++;
        }

        public void ActivateBarrier()
        {
            // barrier exists only after AddEffects.
            barrier.Activate();
        }

        /// <summary>
        /// Speeds the hero up for a while, leaving trails
        /// </summary>
        public void SetTurboMode()
        {
            // Turbo sets the timer, speeds up the animation and starts trails if they were loaded.
            turboCounter = TurboTime;
            tile.AnimMul = TurboSpeed;
            if (trails != null)
                trails.Start();
        }

        protected void HandleTurbo()
        {
            // A counter at zero or below means turbo is off.
            if (turboCounter <= 0)
                return;
            turboCounter -= ObjectLayer.TimeDelta;
            if (turboCounter <= 0)
                EndTurbo();
        }

        protected void EndTurbo()
        {
            turboCounter = 0;
            tile.AnimMul = 1f;
            if (trails != null)
                trails.Disable();
        }

        public void SetRumble(float amount)
        {
            rumble = amount;
            // The stored amount and counter are reset even when no vibration is sent, so
            // HandleRumble still times out.
            rumbleCounter = 0;
            // AI and keyboard heroes never send vibration. A nonzero amount is also skipped when
            // the rumble setting is off, but a zero amount is still sent so that a running rumble
            // can be stopped.
            if (isAI || playerDevice == PlayerDevice.Keyboard || (amount > 0 && !RennoviaSettings.Input.Rumble))
                return;
            GamePad.SetVibration(controls.PlayerIndex, amount, amount);
        }

        protected void HandleRumble()
        {
            if (rumble <= 0)
                return;
            rumbleCounter += ObjectLayer.TimeDelta;
            // The rumble is stopped after RumbleTime units of ObjectLayer.TimeDelta.
            if (rumbleCounter > RumbleTime)
                SetRumble(0f);
        }

        #endregion

        #region Scene

        public void UpdateHud()
        {
            if (hud != null)
                hud.Update();
        }

        public virtual void KillSounds()
        {
            // This method and NewSceneCleanup both only pass the call to the weapon; both are
            // virtual so that subclasses can add to them.
            weapon.NewSceneCleanup();
        }

        public virtual void NewSceneCleanup()
        {
            weapon.NewSceneCleanup();
        }

        /// <summary>
        /// Called when the heroes are put at the spawn of a new map
        /// </summary>
        public void SwitchSceneCleanup()
        {
            // At a map switch, a dead hero that is still active and has lives respawns in place
            // and spends one life. A living hero keeps its states but loses any slide and all
            // motion.
            NewSceneCleanup();
            if (isDead)
            {
                if (isActive && lives > 0)
                {
                    lives--;
                    Respawn(Pos + new Vector2(0, Rect.Dimensions.Y));
                }
                return;
            }
            EndWallSlide();
            leapSpeed = 0;
            Gravity = 0;
        }

        public override void Dispose()
        {
            // Sounds and vibration are stopped before the optional effects and the base object are
            // disposed.
            KillSounds();
            SetRumble(0f);
            if (hud != null)
                hud.Dispose();
            if (barrier != null)
                barrier.Dispose();
            if (trails != null)
                trails.Dispose();
            base.Dispose();
        }

        #endregion
    }
}
