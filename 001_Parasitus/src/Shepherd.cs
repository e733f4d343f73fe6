using Rennovia;
using Microsoft.Xna.Framework;
using System.Linq;
using System.Xml.Linq;
using System;

namespace Parasitus
{
    /// <summary>
    /// The shepherd enemy. ALLL HAIL THE SUPREME LEADER.
    /// </summary>
    public class Shepherd : BipedalEnemy
    {
        //animation constants
        protected const int anim_intimidate = 0;
        /// <summary>
        /// Animation indices come in pairs: each even constant is one facing and the next odd index
        /// is its mirror, as paired in LoadTile.
        /// </summary>
        protected const int anim_wagTail = 2;
        protected const int anim_bark = 4;
        protected const int anim_launch = 6;
        protected const int anim_run = 8;
        protected const int anim_hurt = 10; //we only have run animations, so go with that
        protected const int anim_fallDown = 12;
        protected const int anim_getUp = 14;
        protected const int anim_die = 16;

        /// <summary>
        /// Shared by every shepherd and loaded only once. Each instance clones it in LoadTile, and
        /// FreeStatics clears it.
        /// </summary>
        protected static Tile baseTile;

        /// <summary>
        /// Chance of escaping out-of-control shifts like Burning or Frozen - for Immobile it's
        /// calced in when that case is triggered
        /// </summary>
        protected override float iceResistance
        {
            get { return 1; }
        }

        /// <summary>
        /// Basic Constructor
        /// </summary>
        /// <param name="objectLayer">objectLayer to which this player should be added</param>
        /// <param name="maximumHealth">how much health the player can have when at full strength</param>
        /// <param name="enemyLevel">enemy level of this character</param>
        public Shepherd(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            LoadTile();

            //set the death, stand-up and fall-down animations
            deathAnim = anim_die;
            standUpAnim = anim_getUp;
            fallDownAnim = anim_fallDown;

            // Overrides the health given to the base constructor: 10 on Hard, 5 on every other
            // difficulty, starting at full.
            health = maxHealth = Parasitus.GameDifficulty == Difficulty.Hard ? 10 : 5;
            // The AI must exist before SetVariables runs, since it is the last constructor step.
            ai = new ShepherdAI(this, StringHelper.Home + "Variables\\Shepherd\\PatrolAndAttackAI.txt");
            SetVariables();

        }

        public override void SetVariables()
        {
            //set default walkspeed etc.
            base.SetVariables();

            //set a jump speed
            jumping.SetVariablesFromFile(StringHelper.Home + "Variables\\Shepherd\\jumping.txt");
        }

        /// <summary>
        /// Shepherd Animaitions, Redux
        /// </summary>
        protected void LoadTile()
        {
            // Only the first shepherd after a FreeStatics parses shepherd.xml. Later ones clone
            // the cached tile.
            if (baseTile == null)
            {
                String filePath = StringHelper.Home + "Characters\\\\Enemies\\\\shepherd.xml";
                node = RennoviaGlobal.GetRootNode(filePath);
                baseTile = new Tile(charLayer);
                baseTile.Import(node);

                // Pairs each even animation with the odd one after it. The animation count must be
                // even, or i + 1 runs past the end.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                {
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i + 1],
                                                baseTile.Animations[i]);
                }

                //add deviations so that he is drawn in the right place.
                for (int i = 0; i < baseTile.Animations.Count; i++)
                {
                    // Even indices (right-facing) are shifted by (16, 24) and odd ones by (12,
                    // 24), so the two facings sit 4 pixels apart.
                    if (i % 2 == 0)
                    {//right hand
                        baseTile.Animations[i].AddDeviation(new Vector2(16f, 24f));
                    }
                    else
                    {//left hand
                        baseTile.Animations[i].AddDeviation(new Vector2(12f, 24f));
                    }
                }
            }
            // Each shepherd gets its own tile so its animation state is not shared with the other
            // shepherds.
            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);
            standardMaskInfo = new RectMaskInfo(new Vector2(28f, 48f), new Vector2(28f, 16f));
            crawlMaskInfo = new RectMaskInfo(new Vector2(40f, 64f), new Vector2(12f, 24f));
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions,
                                            100);
            // Runs after bodyMask is created, since it sets the category on that mask.
            SetMaskCat();

            charLayer.AddTile(tile);
        }

        /// <summary>
        /// Unloads statics
        /// </summary>
        public static void FreeStatics()
        {
            // The next Shepherd constructed reloads the animations from the XML file.
            baseTile = null;
        }

        /// <summary>
        /// Take a hit
        /// </summary>
        /// <param name="damage">How much to take</param>
        /// <param name="stun">true if we are stunned</param>
        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // Clears any leap in progress so a hit stops the jump before the base class applies
            // damage and stun.
            leapSpeed = 0f;
            return base.TakeDamage(giver, damage, stun);
        }

        /// <summary>
        /// Setup death animation
        /// </summary>
        protected override void SetDeathAnimation()
        {
            base.SetDeathAnimation();
            SoundEngine.PlaySound("doghowl");
        }

        /// <summary>
        /// Update the player
        /// </summary>
        public override void Update()
        {
            base.Update();
        }

        #region Shepherd AI

        /// <summary>
        /// Describes the unique behaviours of the shepherd.
        /// </summary>
        public class ShepherdAI : PatrolAndAttackAI
        {
            //i am the Shepherd AI. This is my story.
            //how i came to be. why i exist. what i would do for global domination.

            //well, here's how we do it. defines a set of behaviours that you can then
            //define the parameters for in the xml file

            /// <summary>
            /// how much barking to do?
            /// </summary>
            const int barkLimit = 50;

            /// <summary>
            /// how long we have been barking
            /// </summary>
            private float barkTime;

            /// <summary>
            /// true if we are barking
            /// </summary>
            private bool barking;

            /// <summary>
            /// set up the enemy
            /// </summary>
            /// <param name="ownerCharacter">the character upon which this enemy AI is based</param>
            /// <param name="variablePath">path to where the XML file describing the
            /// </param>
            public ShepherdAI(Shepherd ownerCharacter, string variablePath) :
                    base(ownerCharacter, 8, 6, 12, 14, 8, variablePath)
            {
            }

            /// <summary>
            /// Perform appropriate behaviours based on the current state
            /// </summary>
            public override void Update()
            {
                base.Update();
            }

            /// <summary>
            /// Handle barkin
            /// </summary>
            protected void HandleBark()
            {
                // This runs on every attack tick, not only while barking. The timer keeps counting
                // and SetJump repeats each time it passes barkLimit.
                barkTime += timeDelta;

                // Plays the current animation at 6 times normal speed: the normal step plus 5
                // times timeDelta.
                tile.CurrentAnimation.AnimCounter +=
                    timeDelta * 5;
                if (barkTime > barkLimit)
                {
                    barkTime = 0;
                    SetJump();
                    barking = false;
                }
            }

            /// <summary>
            /// Set up the barking state
            /// </summary>
            protected void SetBark()
            {
                barkTime = 0;
                // 4 is anim_bark and 5 is its mirrored pair. A positive DirFromHero.X selects 5.
                tile.SetAnimation(character.DirFromHero.X > 0 ? 5 : 4);
                // The bark state is still entered when the heroes are dead; only the sound is
                // skipped.
                if (!objectLayer.HerosDead)
                {
                    SoundEngine.PlaySound("dogbark");
                }
                barking = true;
            }

            /// <summary>
            /// Initialise attacking state
            /// </summary>
            protected override void SetAttack()
            {
                base.SetAttack();
                // Every attack begins with a bark. The leap comes from HandleBark once barkLimit
                // is passed.
                SetBark();
            }

            /// <summary>
            /// Setup the jump speed
            /// </summary>
            protected void SetJump()
            {
                // Calls the base version, not this class's override, so entering the attack state
                // here does not restart the bark.
                base.SetAttack();
                //since this is never called when we are facing away from the
                //player, it is always towards the player into the jump
                float ls = patrolSpeed * 2.5f;
                // Worked example: a patrolSpeed of 2 gives a leap of 5 to the right or -5 to the
                // left.
                character.LeapSpeed = faceRight ? ls : -ls;
                character.StartJump();
            }

            /// <summary>
            /// Handle attacking state
            /// </summary>
            protected override void HandleAttack()
            {
                HandleBark();
                // No movement or base attack handling happens until the bark is over.
                if (barking)
                    return;

                base.HandleAttack();
                TerrainObject body = terrain.IsCollidingWithHero(character.BodyMask.TerrainObject);
                if (body != null)
                {
                    // Contact damage, at a 2.0 multiplier, is dealt only while the shepherd is in
                    // the air during the leap.
                    if (!character.OnGround)
                        character.CheckAttack(body, 2.0f);
                }
            }

        }
        #endregion
    }
}
