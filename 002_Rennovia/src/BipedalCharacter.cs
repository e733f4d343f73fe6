/*
 * Implements a two-legged character that keeps its movement states as integer ids in one shared
 * list. The list drives jumping, falling, being knocked down and getting up, and a two-stage death
 * fade. Each frame, Update first runs the base update. A living character then ends or starts a
 * fall depending on ground contact, takes its walking direction from the ground, and advances
 * jump, fall and invulnerability. Death and throw-back are handled afterwards. StartJump adds
 * jump, HandleJump swaps it for fall, and EndFall removes fall on landing. One static SplashSystem
 * serves all instances until FreeStatics releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
namespace Rennovia
{
    /// <summary>
    /// Integer ids for the movement states kept in the states list; FrameStates continues this
    /// numbering, so the values of both must stay distinct.
    /// </summary>
    public class State
    {
        public const int walk = 0;
        public const int jump = 1;
        public const int run = 2;
        public const int fall = 3;
        public const int crawl = 4;
        public const int Swimming = 10;
    }

    /// <summary>
    /// A FrameCharacter that has a Biped skeletal structure. Uses a RectangularMask.
    /// </summary>
    public abstract class BipedalCharacter : FrameCharacter
    {
        /// <summary>
        /// Further state ids kept in States, next to those of State
        /// </summary>
        public enum FrameStates
        {
            /// <summary>
            /// These fill gaps left by State; Underwater, Ceilinged and Dazed follow Grabbing
            /// implicitly as 12, 13 and 14.
            /// </summary>
            Ducking = 5,
            Charge = 7,
            Grabbing = 11,
            Underwater,
            Ceilinged,
            Dazed
        }

        /// <summary>
        /// Upward speed during a jump: set from jumping.TargetSpeed in StartJump, lowered by
        /// jumping.Accel each frame, and the jump ends once it goes below zero.
        /// </summary>
        protected float jumpSpeed;
        /// <summary>
        /// Horizontal speed added to PosX every frame while jumping or falling; EndFall and
        /// ThrowBack reset it to zero.
        /// </summary>
        protected float leapSpeed;

        protected CounterVariable jumping = new CounterVariable();

        /// <summary>
        /// Ground direction found by FindTerrainDir; leftDir and rightDir always receive the same
        /// value, and WalkDir returns leftDir.
        /// </summary>
        protected Vector2 leftDir;
        protected Vector2 rightDir;

        protected float deadTime;
        protected List<int> states;

        /// <summary>
        /// The RectMask starting info that this character has
        /// </summary>
        protected RectMaskInfo standardMaskInfo;
        /// <summary>
        /// Mask shape while crawling; ResetFromCrawl switches back to standardMaskInfo with the
        /// bottom edge kept in place.
        /// </summary>
        protected RectMaskInfo crawlMaskInfo;
        public List<int> States { get { return states; } }

        //Take damage things
        //Thrown back-ness
        protected Vector2 thrownBackSpeed;
        /// <summary>
        /// Added to the vertical throw-back speed per unit of timeDelta, so starting from -3 the
        /// upward part lasts 30 units of time.
        /// </summary>
        protected float thrownBackAccel;
        protected float thrownBackStart;
        protected bool thrownBack;

        protected bool fallenDown;
        protected bool standingUp;

        protected int fallDownAnim;
        protected int standUpAnim;

        /// <summary>
        /// Time spent lying down before SetStandUp runs, counted in timeDelta units by
        /// downTimeCounter.
        /// </summary>
        protected int downTime;

        protected int deathAnim;
        protected float downTimeCounter;

        /// <summary>
        /// Amount fade drops per unit of timeDelta in Die; at 2.5 each fade stage from 255 lasts
        /// about 102 units.
        /// </summary>
        protected float fadeSpeed;
        protected bool hasFaded;
        protected bool completelyFaded;

        /// <summary>
        /// The running speed of the character
        /// </summary>
        protected float runningSpeed = 1.5f;

        /// <summary>
        /// Used to calculate speed of falling after being thrown back
        /// </summary>
        protected float fallSpeed
        {
            get
            {
                // With the default runningSpeed of 1.5 this gives 1.125, which ThrowBack uses as
                // the horizontal launch speed.
                return runningSpeed * 0.75f;
            }
        }

        /// <summary>
        /// Grey level in the first death-fade stage and alpha in the second, running from 255 down
        /// to 0 and cast to a byte for vertex colours.
        /// </summary>
        protected float fade = 255;
        protected Random death_rand;
        protected bool useFire;
        /// <summary>
        /// Shared by every BipedalCharacter; the first constructor creates it, and each character's
        /// Update passes itself to it.
        /// </summary>
        protected static SplashSystem splashSystem;

        public float LeapSpeed { get { return leapSpeed; } set { leapSpeed = value; } }
        public int FallDownAnim { get { return fallDownAnim; } }

        public override bool OnGround
        {
            get
            {
                return bodyMask.TerrainObject.OnGround;
            }
        }
         
        /// <summary>
        /// True through every phase of a knockdown: flying back, lying on the ground, or playing
        /// the stand-up animation.
        /// </summary>
        public virtual bool IsDown { get { return (thrownBack || standingUp || fallenDown); } }
        public bool IsThrownBack { get { return thrownBack; } }
        public bool BlockGettingUp { get; set; }

        public Vector2 WalkDir
        {
            get { return leftDir; }
        }

        //Splash things
        public bool IsTouchingWater;
        public float nextSplashTime;

        /// <summary>
        /// Casts bodyMask, so the body mask must be a RectangularMask or the cast throws.
        /// </summary>
        protected RectangularMask rectMask { get { return (RectangularMask)bodyMask; } }

		public virtual bool isAirborne
		{
			get
			{
				// Airborne means a jump or a fall id is present anywhere in states.
				for (var i = 0; i < states.Count; i++)
				{
					if (states[i] == State.fall || states[i] == State.jump)
					{
						return true;
					}
				}
				return false;
			}
		}

		public BipedalCharacter(ObjectLayer objectLayer, int maximumHealth) : base(objectLayer, maximumHealth)
        {
            isActive = true; //has gravity
            isDead = false;
            invulnerable = false;

            downTime = 20;
            downTimeCounter = 0;
            fallenDown = standingUp = false;
            BlockGettingUp = false;

            //Throw back stuff
            thrownBackAccel = 0.1f;
            thrownBackStart = 3;

            fadeSpeed = 2.5f;
            states = new List<int>();

            // Only the first character built after FreeStatics creates the splash system, using
            // that character's layer camera.
            if (splashSystem == null)
            {
                splashSystem = new SplashSystem(SceneManager, objectLayer.LayerCamera);
            }
        }

        /// <summary>
        /// Adds and caps at maxHealth; for example, health 90, max 100 and value 20 gives 100. No
        /// lower bound is applied.
        /// </summary>
        public void AddHealth(float value)
        {
            health += value;
            if (health > maxHealth)
            {
                health = maxHealth;
            }
        }

        public virtual bool IsColliding(RectangleF check)
        {
            return RectangleF.IsCollision(check, rectMask.Rect.MainRect);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public static void FreeStatics()
        {
            if (splashSystem != null)
            {
                splashSystem.Dispose();
            }
            splashSystem = null;
        }

        public virtual void ResetToLayer()
        {
            charLayer.RemoveTile(tile);
            charLayer.AddTile(tile);
        }

        protected void InitFireSystem()
        {
        }

        //Fades the character & starts the post-processing pixelation afterwards
        protected virtual void CompletelyFaded()
        {
            completelyFaded = true;
        }

        /// <summary>
        /// Called every frame from Update. Once dead and the current animation has finished, Die
        /// runs each frame from the mask's bottom centre to move the fade on.
        /// </summary>
        protected virtual void HandleDeath()
        {
            //If dead
            if (!isDead)
                return;
            if (tile.CurrentAnimation.Finished)
            {
                Die(new Vector2(CentrePos.X, rectMask.BottomLeftPos.Y), new Vector2(12, 1));
            }
        }

        /// <summary>
        /// When states still holds entries, they are cleared, the body leaves terrain collision and
        /// the fade restarts at 255; later calls only lower fade and pass on to DeathFade.
        /// </summary>
        public virtual void Die(Vector2 dev, Vector2 rand)
        {
   
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
                fade = 255;
                hasFaded = false;
            }
            // Fade falls by fadeSpeed times timeDelta, for example from 255 to 252.5 at timeDelta
            // 1, and stops at zero.
            float delta = fadeSpeed * timeDelta;
            fade -= delta;
            if (fade <= 0)
            {
                fade = 0;
            }
            DeathFade(dev, tile, rand);
        }

        /// <summary>
        /// Same fade, centred on CentrePos instead of a given point.
        /// </summary>
        protected virtual void DeathFade(Tile tile, Vector2 rand)
        {
            DeathFade(CentrePos, tile, rand);
        }
        /// <summary>
        /// Add vertical fading bar to tile to fade using at position dev from absolute center
        /// </summary>
        protected void DeathFadeNoFire(Tile tile, Vector2 rand)
        {
            var randVec = new Vector2(Gus.NextInt((int)-rand.X, (int)rand.X), Gus.NextInt((int)-rand.Y, (int)rand.Y));

            // Same two stages as DeathFade, except that hasFaded is set directly rather than
            // through OnInitialFade.
            byte val = (byte)fade;

            if (!hasFaded)
            {
                tile.SetVertColour(-1, new Color(val, val, val));
                if (fade - 2.5f <= 0)
                {
                    tile.SetVertColour(-1, Color.Black);
                    fade = 255;
                    hasFaded = true;
                }
            }
            else
            {
                tile.SetVertColour(-1, new Color(0, 0, 0, (int)val));
                if (val == 0)
                {
                    CompletelyFaded();
                }
            }	
        }

        /// <summary>
        /// The first stage greys the vertices from white towards black as fade drops. The switch
        /// restarts fade at 255 and calls OnInitialFade. In the second stage the black colour's
        /// alpha falls, and CompletelyFaded is called once it reaches zero.
        /// </summary>
        protected virtual void DeathFade(Vector2 dev, Tile tile, Vector2 rand)
        {
			var randVec = new Vector2(Gus.NextInt((int)-rand.X, (int)rand.X), Gus.NextInt((int)-rand.Y, (int)rand.Y));

			byte val = (byte)fade;
			
			if (!hasFaded)
			{
				tile.SetVertColour(-1, new Color(val, val, val));
				// Testing fade minus 2.5 switches stages one step early; for example, fade 2.0
				// already sets black and restarts at 255.
				if (fade - 2.5f <= 0)
				{
					tile.SetVertColour(-1, Color.Black);
					fade = 255;
					OnInitialFade();
				}
			}
			else
			{
				tile.SetVertColour(-1, new Color(0, 0, 0, (int)val));
				if (val == 0)
				{
                    CompletelyFaded();
				}
			}
        }

        /// <summary>
        /// The base version sets hasFaded so the next DeathFade call enters the second stage; an
        /// override that does not set it makes the first stage restart from 255.
        /// </summary>
        protected virtual void OnInitialFade()
        {
            hasFaded = true;
        }

        /// <summary>
        /// Only standing on a TriangleTerrain uses its surface direction, so walking follows
        /// slopes; flat ground or the air gives (1, 0).
        /// </summary>
        protected virtual void FindTerrainDir()
        {
            if (bodyMask.TerrainObject.Collisions.Bottom && bodyMask.TerrainObject.Collisions.BottomObject is TriangleTerrain)
            {
                leftDir = rightDir = bodyMask.TerrainObject.Collisions.BottomObject.SurfaceDirection;
            }
            else
            {
                leftDir = rightDir = new Vector2(1, 0);
            }
        }

        /// <summary>
        /// Resets character state from crawling to standing
        /// </summary>
        public bool ResetFromCrawl()
        {
            // Returns false when not crawling or without room. On success SetMaskInfo with
            // keepFooting moves PosY by the height difference so the feet stay where they were.
            if (!states.Contains(State.crawl))
                return false;
            if (CanGetUp(standardMaskInfo, crawlMaskInfo))
            {
                rectMask.SetMaskInfo(standardMaskInfo, true);
                states.Remove(State.crawl);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the character has room to 
        /// toggle from the crawl state to the standard
        /// </summary>
        /// <param name="standard">Dimensions of character 
        /// when standing up</param>
        /// <param name="crawling">Dimensions of character 
        /// when crawling</param>
        public bool CanGetUp(RectMaskInfo standard, RectMaskInfo crawling)
        {
            return true;
        }



        #region Airborne

        /// <summary>
        /// Mask gravity is switched off while jumping, because HandleJump moves the character
        /// itself; SetFall turns it back on.
        /// </summary>
        public void StartJump()
        {
            states.Add(State.jump);
            jumpSpeed = jumping.TargetSpeed;
            MaskIgnoreGravity = true;
            jumping.Reset();
        }
        protected virtual void HandleJump()
        {
            //If not in mid-jump, return, takes away the need for 
            //waiting for a jump to complete if not in a jump+
            if (!states.Contains(State.jump))
                return;
            // The jump ends once upward speed goes negative; for example, TargetSpeed 5 with Accel
            // 0.5 at timeDelta 1 rises for about ten frames.
            if (jumpSpeed < 0)
            {
                states.Remove(State.jump);
                SetFall();
                return;
            }
            // Hitting a ceiling also switches to falling, but with no return here, this frame's
            // movement below still runs.
            if (Collision.Top)
            {
                states.Remove(State.jump);
                SetFall();
            }
            // Speed is reduced before the move, so each frame rises by the already slowed speed.
            jumpSpeed -= jumping.Accel * timeDelta;
            PosY -= jumpSpeed * timeDelta;
            PosX += leapSpeed * timeDelta;
            jumping.Update();
        }
        //Set mental state to saying you are falling
        protected virtual void SetFall()
        {
            // A character that ignores gravity never enters the fall state. Otherwise fall is
            // added only once, a crawl is ended if there is room, and mask gravity is restored.
            if (IgnoreGravity)
                return;
            if (!states.Contains(State.fall))
                states.Add(State.fall);
            ResetFromCrawl();
            MaskIgnoreGravity = false;
        }
        protected virtual void HandleFall()
        {
            if (!states.Contains(State.fall))
                return;
            // Only horizontal drift is applied here; vertical motion comes from the terrain once
            // mask gravity is back on.
            PosX += leapSpeed * timeDelta;
        }
        #endregion Airborne

        #region Throwing Back Character
        /// <summary>
        /// Runs the knockdown in three phases: flying back along thrownBackSpeed, lying down for
        /// downTime, then waiting for the stand-up animation.
        /// </summary>
        public virtual void HandleThrowBack()
        {
            if (thrownBack)
            {
                Pos += thrownBackSpeed * timeDelta;
                //Land from being thrown back
                if (thrownBackSpeed.Y >= 0)
				{
					// After the upward part, vertical speed is held at 0 and mask gravity returns
					// so the body drops; the throw-back ends only on bottom contact, and
					// horizontal drift continues until then.
					if (!IgnoreGravity)
					{
                        MaskIgnoreGravity = false;
					}
                    thrownBackSpeed.Y = 0;
                    if (Collision.Bottom)
                    {
                        thrownBack = false;
                        downTimeCounter = 0;
                        fallenDown = true;
                    }

                }
                else
                {
                    thrownBackSpeed.Y += thrownBackAccel * timeDelta;
                }
            }
            if (fallenDown)
            {
                downTimeCounter += timeDelta;
                // BlockGettingUp keeps the character down past downTime; for example, with
                // downTime 20 and the counter at 25 it still waits while this is set.
                if (downTimeCounter >= (downTime)  && !BlockGettingUp)
                {
                    SetStandUp();
                }
            }
            if (standingUp)
            {
                // The character counts as up only when the stand-up animation finishes, and any
                // pending damage state is cleared at that point.
                if (tile.CurrentAnimation.Finished)
                {
                    standingUp = false;
                    if (takingDamage)
                    {
                        RecoverFromDamage();
                    }
                }
            }
        }

        protected void SetStandUp()
        {
            standingUp = true;
            fallenDown = false;
            SetAnimation(standUpAnim);
        }

        /// <summary>
        /// The base damage timer pauses during a knockdown; recovery comes instead when standing up
        /// finishes.
        /// </summary>
        protected override void HandleDamage()
        {
            if (thrownBack || fallenDown || standingUp)
                return;
            base.HandleDamage();
        }

        #endregion Throwing Back Character
    
        #region TakeDamage
        /// <summary>
        /// Acts only when the base accepts the hit and the character is still alive. A stunning hit
        /// starts ThrowBack; otherwise mask gravity is restored. SetTakeDamageAnim then picks the
        /// hit or fall-down animation.
        /// </summary>
        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            bool ret = base.TakeDamage(giver, damage, stun);
            if (ret)
            {
                PlayDamageSound();
                if (!isDead)
                {
                    if (stun)
                    {
                        ThrowBack();
                    }
                    if (!thrownBack)
                    {
                        MaskIgnoreGravity = false;
                    }
                    SetTakeDamageAnim();
                }
            }
            return ret;
        }
        protected virtual void PlayDamageSound()
        {
            SoundEngine.PlaySound("splat");
        }

        protected override void SetTakeDamageAnim()
        {
            //If taking damage and not thrown back, default take damage anim
            if (!thrownBack)
            {
                SetAnimation(takeDamageAnim);
            }
            //If thrown back (dramatic damage), go to fall down anim.  Last frame has
            //him lying on the ground
            else
            {
                SetAnimation(fallDownAnim);
            }
            //Standing up
            tile.Roll = 0;
        }
        #endregion TakeDamage

        #region Death
        /// <summary>
        /// Mask gravity is restored so the body does not stay floating.
        /// </summary>
        public override void Destroy()
        {
            //Make sure character does not have a floating lifespan
            MaskIgnoreGravity = false;

            states.Clear();
            health = 0;
            
            if (tile != null)
            {
                // Animation is turned back on in case the tile was frozen, so the death animation
                // can play and finish for HandleDeath.
                tile.Animate = true;
            }
            SetDeathAnimation();
            
            base.Destroy();
        }

        protected virtual void SetDeathAnimation()
        {
            SetAnimation(deathAnim);
        }

        /// <summary>
        /// While attached to a vehicle none of the character's own updates run, not even the base
        /// update.
        /// </summary>
        public override void Update()
        {
			if (AttachedToVehicle)
				return;
			base.Update();

			if (!isDead)
			{
				//Falling
				if (OnGround)
				{
					// Ground contact ends a fall. Leaving the ground starts one unless the
					// character is thrown back, because throw-back manages gravity itself.
					EndFall();
				}
				else if (!thrownBack)
				{
					OnAirborne();
				}

				FindTerrainDir();
				HandleJump();
				HandleFall();
				HandleInvulnerability();
			}
			// These run after the living-only steps and also for dead characters.
			HandleDeath();
			HandleThrowBack();
			
			if (splashSystem != null)
			{
				splashSystem.UpdateCharacter(this);
			}
		}

		protected virtual void OnAirborne()
		{
			if (IgnoreGravity)
				return;
			SetFall();
			MaskIgnoreGravity = false;
		}

		/// <summary>
		/// Throws character back if they have this power
		/// </summary>
		public virtual void ThrowBack()
        {
            // Does nothing while already flying back. Jump and fall are cleared, and the character
            // is launched away from the way it faces; with default speeds, facing right gives
            // (-1.125, -3).
            if (thrownBack)
                return;
            leapSpeed = 0;
            
            states.Remove(State.fall);
            states.Remove(State.jump);

            thrownBackSpeed = new Vector2((FaceRight ? -fallSpeed : fallSpeed), -thrownBackStart);
            // The mask's gravity is zeroed and ignored so that only thrownBackSpeed moves the body
            // during the rise.
            bodyMask.TerrainObject.Gravity = 0;

            thrownBack = true;
            MaskIgnoreGravity = true;

            standingUp = false;
            fallenDown = false;
        }
        #endregion Death

        #region Gravity
        /// <summary>
        /// Determines whether or not character should be removed from falling state
        /// </summary>
        protected virtual bool EndFall()
        {   
            // Returns true only when a fall was actually ended, which also clears horizontal
            // drift.
            if (states.Contains(State.fall))
            {
                leapSpeed = 0;
                states.Remove(State.fall);
                return true;
            }
            return false;
        } 
        #endregion Gravity
    }


}
