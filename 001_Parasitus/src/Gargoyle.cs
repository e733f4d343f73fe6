/*
 * Defines an enemy that alternates between flying and walking, with each behaviour written as a
 * nested AI class that drives the same Gargoyle through its protected fields. The constructor
 * builds a shared template tile once and clones it for each instance. It also attaches a separate
 * wings actor and a pool of three fireballs, then starts the flying AI when level is 1 and the
 * walking AI otherwise. Each frame, Update keeps the wings aligned to the body, updates the
 * fireballs and checks whether the hero is close enough to wake the enemy. Each AI runs an
 * AIToggle timer and calls ToggleAI to swap to the other AI; the swap only happens once the enemy
 * is awake, and the wing-flap sound is paused or resumed to match.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Rennovia;

namespace Parasitus
{
    public class Gargoyle : BipedalEnemy
    {
        /// <summary>
        /// Animation indices are even. The index right after each one holds its mirrored variant,
        /// because LoadTile pairs i with i + 1, and the AIs choose anim + 1 when DirFromHero.X is
        /// positive.
        /// </summary>
        public const int anim_Walk = 0;
        public const int anim_Shoot = 2;
        public const int anim_Jump = 4;
        public const int anim_Flinch = 6;
        public const int anim_Dive = 8;
        public const int anim_Fly = 10;

        /// <summary>
        /// Shared by every instance. The first LoadTile call builds it, and FreeStatics clears it
        /// so the next LoadTile rebuilds it.
        /// </summary>
        protected static Tile baseTile;
        protected TweenActor wings;
        protected Bullets fireballs;
        /// <summary>
        /// Stays false until SetActive runs or Update finds the hero within range. ToggleAI does
        /// nothing while it is false, and the flying AI stays idle in Float.
        /// </summary>
        protected bool isAwake;
        protected Cue wingsFlap;

        public Bullets Fireballs
        {
            get { return fireballs; }
        }
        protected override float iceResistance
        {
            get { return 0f; }
        }

        public Gargoyle(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // Both the damage and death animations use index 6, which is anim_Flinch.
            takeDamageAnim = 6;
            deathAnim = 6;

            // The maximumHealth argument goes to the base constructor, but health and maxHealth
            // are then set to 15 here.
            health = maxHealth = 15;
            isAwake = false;

            // Must run before SetDifficultyParams, which puts a texture on the tile that LoadTile
            // creates, and before the AI is built, because the AI sets animations on that tile.
            LoadTile();

            // Pool of three fireballs. Both AIs fire only while Fireballs.AnyFree is true, and the
            // flying AI leaves Bulletstorm once none are free.
            fireballs = new Bullets(this, 3);

            SetVariables();

            SetDifficultyParams();

            wingsFlap = SoundEngine.GetCue("wingsflap");
            // The cue is started and paused at once, so later Resume and Pause calls in ToggleAI
            // turn the flapping on and off.
            wingsFlap.Play(); wingsFlap.Pause();
            
            // A level 1 gargoyle starts in flight with flapping resumed; toggled is false because
            // this is the initial AI, not a swap.
            if (level == 1)
            {
                wingsFlap.Resume();
                ai = new GargoyleFlyAI(this, false);
            }
            else
                ai = new GargoyleWalkAI(this, false);
        }
        public static void FreeStatics()
        {
            baseTile = null;
        }


        /// <summary>
        /// Plays the death sound, disposes the fireball pool and cuts the flap cue immediately
        /// before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            SoundEngine.PlaySound("gargoyledie");
            fireballs.Dispose();
            wingsFlap.Stop(AudioStopOptions.Immediate);
            base.Destroy();
        }
        /// <summary>
        /// Takes no difficulty input; it only loads the gargoyle texture onto every frame of this
        /// instance's tile.
        /// </summary>
        protected override void SetDifficultyParams()
        {
            string path = "gargoyle";
            Texture2D n1 = SceneManager.Media.CreateTexture2DFromFile(path);
            tile.SetAllTexture(n1);
        }
        public override void SetActive()
        {
            base.SetActive();
            isAwake = true;
            // The wings are shown only while the enemy is active and are hidden again in
            // SetInActive.
            wings.Visible = true;
        }
        public override void SetInActive()
        {
            wings.Visible = false;
            base.SetInActive();
        }
        public override void Update()
        {
            // During the flinch and shoot animations the wings sit 14 units further left (-142
            // instead of -128).
            if (IsAnim(anim_Flinch) || IsAnim(anim_Shoot)) wings.PosX = -142f;
            else wings.PosX = -128;

            wings.FaceRight = FaceRight;
            // The wings copy the body mask's world transform every frame, so the separate wings
            // actor follows the body.
            wings.Transform = bodyMask.TerrainObject.World;

            fireballs.Update();

            base.Update();

            // A flying gargoyle wakes when the hero is under 128 units away horizontally and
            // dirFromHero.Y is positive. A walking one wakes when the hero is under 128 units away
            // both horizontally and vertically.
            if (!isAwake && ai is GargoyleFlyAI)
                isAwake = HorizontalDistanceFromHero < 128 && dirFromHero.Y > 0;
            else if (!isAwake)
                isAwake = HorizontalDistanceFromHero < 128 && VerticalDistanceFromHero < 128;
        }
        /// <summary>
        /// Each wing limb fades with the same random vector as the body before the base death runs.
        /// </summary>
        public override void Die(Vector2 dev, Vector2 rand)
        {
            foreach (Limb l in wings.Limbs)
                DeathFade(l, rand);

            base.Die(dev, rand);
        }
        /// <summary>
        /// Releases the fireballs, wings and cue, and nulls the first two, before the base
        /// disposal.
        /// </summary>
        public override void Dispose()
        {
            fireballs.Dispose();
            wings.Dispose();
            fireballs = null;
            wings = null;
            wingsFlap.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// The override has an empty body, so the base knockback never applies to this enemy.
        /// </summary>
        public override void ThrowBack()
        {

        }
        /// <summary>
        /// Swaps in a fresh AI, which brings a fresh AIToggle timer. The new flying AI's
        /// constructor calls SetFloat, which zeroes waitCounter. Setting it to -100 afterwards
        /// delays the first dive: with a waitTime of W, the dive starts after W + 100 time units
        /// instead of W.
        /// </summary>
        protected void ToggleAI()
        {
            if (!isAwake)
                return;

            if (ai is GargoyleFlyAI)
            {
                wingsFlap.Pause();
                ai = new GargoyleWalkAI(this, true);
            }
            else
            {
                wingsFlap.Resume();
                ai = new GargoyleFlyAI(this, true);
                ((GargoyleFlyAI)ai).WaitCounter = -100;
            }
        }
        /// <summary>
        /// The base recovery runs first. Gravity is then switched off again while flying, so a hit
        /// does not leave a flying gargoyle falling.
        /// </summary>
        protected override void RecoverFromDamage()
        {
            base.RecoverFromDamage();
            if (ai is GargoyleFlyAI)
                MaskIgnoreGravity = true;
        }
        /// <summary>
        /// The base airborne handling applies only while walking.
        /// </summary>
        protected override void OnAirborne()
        {
            if (!(ai is GargoyleFlyAI))
                base.OnAirborne();
        }
        public override void SetVariables()
        {
            // Inverse is set before the jumping values are loaded from the gargoyle's variables
            // folder.
            jumping.Inverse = true;
            string path = StringHelper.Home + @"Variables\Gargoyle\";

            jumping.SetVariablesFromFile(path + @"jumping.txt");

            base.SetVariables();
        }
        protected void LoadTile()
        {
            // The template is imported and adjusted only the first time; later instances skip
            // straight to cloning it.
            if(baseTile == null)
            {
                string path = StringHelper.Home + @"Characters\\Enemies\\gargoyle.xml";

                node = RennoviaGlobal.GetRootNode(path);
                
                baseTile = new Tile(charLayer);
                baseTile.Import(node);

                // Index 5 is the mirrored jump animation, shifted 4 units left.
                baseTile.Animations[anim_Jump + 1].AddDeviation(new Vector2(-4, 0));

                //stand must be longer when player enters for thurst etc.
                baseTile.Animations[anim_Walk + 1].LastFrame.AnimLength = 300;

                // Links each even animation to the odd one after it as its mirror, so the template
                // needs an even number of animations or i + 1 runs past the end.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i], baseTile.Animations[i + 1]);

                // Every even (unmirrored) animation is shifted 8 units right; this happens after
                // the mirror pairing and the jump offset above.
                for (int i = 0; i < baseTile.Animations.Count; i++)
                {
                    if (i % 2 == 0)
                        baseTile.Animations[i].AddDeviation(new Vector2(8, 0f));
                }
            }

            // Unlike the body template, a new wings actor is imported for every instance and named
            // after this enemy.
            wings = new TweenActor(SceneManager, Vector3.Zero, camera, 0, name + "_Wings");
            wings.Import(RennoviaGlobal.GetRootNode(StringHelper.Home + @"Characters\\Enemies\\gargoylewings.xml"));
            wings.CurrentAnim.Loop = true;
            // The current wing animation plays at 2.7× speed, while animation 1 plays at normal
            // speed; both loop.
            wings.TimeMultiplier = 2.7f;
            wings.FaceLeftDev = new Vector3(4, 0, 0);
            wings.Pos = new Vector2(-128, -84); //y equal to main sprite's Pos.y

            wings.Anims[1].TimeMultiplier = 1f;
            wings.Anims[1].Loop = true;

            // The wings are added as their own scene layer at depth 1 rather than as a tile on
            // charLayer.
            wings.Depth = 1;
            SceneManager.AddLayer(wings);

            // Each instance gets its own Tile, whose info comes from baseTile through CloneInfo.
            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);

            // Two mask shapes are kept, one standard and one crawl; the body mask starts from the
            // standard one.
            standardMaskInfo = new RectMaskInfo(new Vector2(30, 26), new Vector2(12, 38));
            crawlMaskInfo = new RectMaskInfo(new Vector2(40, 64), new Vector2(12, 24));

            bodyMask = new RectangularMask(this, 
                standardMaskInfo.dev, standardMaskInfo.dimensions, 100);
            SetMaskCat();

            charLayer.AddTile(tile);
        }

        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // Damage never stuns the gargoyle while it flies; walking keeps the caller's stun
            // flag.
            if (ai is GargoyleFlyAI) stun = false;

            return base.TakeDamage(giver, damage, stun);
        }

        /// <summary>
        /// Flight/walk switch timer. toggleTime is 100 + k × 40 with k from Gus.NextInt(0, 8), and
        /// it is four times longer for walking; for example, k = 3 gives 220 when flying and 880
        /// when walking. The counter is never reset, so Update keeps returning true once the time
        /// is reached.
        /// </summary>
        public class AIToggle
        {
            protected float toggleTime;
            protected float toggleCounter;

            public AIToggle(bool isWalkingAI)
            {
                toggleTime = 100 + Gus.NextInt(0, 8) * 40;
                if(isWalkingAI) toggleTime *= 4;

                toggleCounter = 0;
            }
            public bool Update(float timeDelta)
            {
                toggleCounter += timeDelta;

                if (toggleCounter >= toggleTime)
                    return true;

                return false;
            }
        }
        public class GargoyleFlyAI : EnemyAI
        {
            public class FlightStates : IAIStates
            {
                public const int Float = 0, Switch = 1, Attack = 2, Land = 3, Bulletstorm = 4;
            }

            #region fields & properties
            protected float waitTime;
            protected float waitCounter;
            public float WaitCounter
            {
                get { return waitCounter; }
                set { waitCounter = value; }
            }
            protected float maxDiveSpeed;
            protected float diveSpeed;
            protected float diveAccel;
            protected float diveStrength;
            protected float horzDiveSpeed;
            protected bool reachedTop;
            protected float switchCounter;
            protected AIToggle toggle;

            protected Gargoyle gargoyle { get { return (Gargoyle)character; } }
            protected TweenActor wings { get { return gargoyle.wings; } }
            #endregion

            /// <summary>
            /// Uses the short flight timer, a dive strength of 4 for hero contact, and disables
            /// gravity before entering Float.
            /// </summary>
            public GargoyleFlyAI(Gargoyle owner, bool toggled)
                : base(owner, StringHelper.Home + @"Variables\Gargoyle\GargoyleFlyAI.txt")
            {
                toggle = new AIToggle(false);
                diveStrength = 4;
                owner.MaskIgnoreGravity = true;
                SetFloat();
            }

            #region set states
            protected void SetFloat()
            {
                state = FlightStates.Float;

                tile.SetAnimation(character.DirFromHero.X > 0 ? Gargoyle.anim_Fly + 1 : Gargoyle.anim_Fly);
                waitCounter = 0;
                reachedTop = false;
            }
            /// <summary>
            /// Always returns true, so HandleFloat stops after starting a dive. The horizontal
            /// speed is 3 + n × 0.5 with n from NextInt(-3, 4); for example, n = -3 gives 1.5 and n
            /// = 2 gives 4. The vertical speed starts at maxDiveSpeed and is later driven down
            /// towards -maxDiveSpeed.
            /// </summary>
            protected bool SetSwitch()
            {
                state = FlightStates.Switch;
                
                diveSpeed = maxDiveSpeed;
                horzDiveSpeed = 3F + Gus.NextInt(-3, 4) * 0.5F;

                tile.SetAnimation(character.DirFromHero.X > 0 ? Gargoyle.anim_Dive + 1 : Gargoyle.anim_Dive);
                switchCounter = 0;
                reachedTop = false;

                return true;
            }
            /// <summary>
            /// Landing is refused while the main rect already overlaps terrain, and it is retried
            /// on a later frame. Turning gravity back on makes the gargoyle fall until HandleLand
            /// sees ground.
            /// </summary>
            protected void SetLand()
            {
                TerrainObject to = terrain.IsCollidingWithRest(((Gargoyle)character).Rect.MainRect);
                if (to != null)
                    return;

                state = FlightStates.Land;

                tile.SetAnimation(character.DirFromHero.X > 0 ? Gargoyle.anim_Fly + 1 : Gargoyle.anim_Fly);
                ((Gargoyle)character).MaskIgnoreGravity = false;
            }
            /// <summary>
            /// ResetAI leaves the Land state unchanged, so ToggleAI then swaps straight to the
            /// walking AI.
            /// </summary>
            protected void HandleLand()
            {
                if (terrain.IsCollidingWithRest(rectMask.BottomRect) != null)
                {
                    ResetAI();

                    ((Gargoyle)character).ToggleAI();
                }
            }
            /// <summary>
            /// No bulletstorm starts while the bottom rect touches terrain. The shoot animation is
            /// frozen at first, and HandleBulletstorm releases it every 50 time units.
            /// </summary>
            protected void SetBulletstorm()
            {
                TerrainObject to = terrain.IsCollidingWithRest(((Gargoyle)character).Rect.BottomRect);
                if (to != null)
                    return;

                state = FlightStates.Bulletstorm;
                character.SetAnimation(Gargoyle.anim_Shoot);
                waitCounter = 0;
                tile.Animate = false;
            }
            /// <summary>
            /// The animation resumes every 50 time units. When the shoot animation finishes, one
            /// fireball leaves 14 units above the centre and 4 units towards the facing side,
            /// flying horizontally, and the animation is rewound and frozen. The flying AI returns
            /// to Float once the pool has no free fireball.
            /// </summary>
            protected void HandleBulletstorm()
            {
                waitCounter += timeDelta;
                if (waitCounter > 50)
                {
                    waitCounter = 0;
                    tile.Animate = true;
                }

                if (tile.CurrentAnimation.Finished)
                {
                    //launch
                    Vector2 pos = gargoyle.CentrePos;
                    pos.Y -= 14;
                    pos.X += gargoyle.FaceRight ? 4 : -4;
                    gargoyle.Fireballs.Launch(pos,
                        new Vector2(gargoyle.FaceRight ? 1 : -1, 0));
                    tile.CurrentAnimation.Reset();
                    tile.Animate = false;
                }

                //add flying motion whilst attacking
                float i = wings.CurrentAnim.AnimTime % 160;
                i *= 0.01f;
                PosY += timeDelta * i;

                if (!gargoyle.fireballs.AnyFree)
                    SetFloat();
            }
            #endregion


            /// <summary>
            /// Moves the body vertically from the wing animation time, without scaling by
            /// timeDelta. For AnimTime t between 0 and 160, i = -(160 - t), multiplied by 6 while
            /// floating awake below the top; for example, t = 40 gives -120 × 6 × 0.00075 = -0.54.
            /// Otherwise i = t % 160, multiplied by 6 in Land; for example, t = 200 gives 40 ×
            /// 0.00075 = 0.03.
            /// </summary>
            protected void HandleHover()
            {
                //add flying motion
                float i = wings.CurrentAnim.AnimTime % 160;
                if (wings.CurrentAnim.AnimTime > 0 && wings.CurrentAnim.AnimTime < 160)
                {
                    i = 160 - i;
                    i *= -1;
                    if (state == FlightStates.Float && !reachedTop && gargoyle.isAwake)
                        i *= 6;
                }
                else if (state == FlightStates.Land)
                    i *= 6;

                i *= 0.00075f;
                PosY += i;
            }
            /// <summary>
            /// Reaching 24 units below the camera's top edge sets reachedTop. The toggle timer only
            /// advances after waitTime / 10 or once the top is reached, and when due it attempts a
            /// landing. A dive starts after waitTime; otherwise, at the top, a bulletstorm starts
            /// unless PowerLevel is 1.
            /// </summary>
            protected void HandleFloat()
            {
                if (!((Gargoyle)character).isAwake)
                    return;

                if (!reachedTop && ((Gargoyle)character).isAwake)
                    if (PosY < character.ObjectLayer.LayerCamera.TopLeftPos.Y + 24)
                        reachedTop = true;

                waitCounter += timeDelta;
                if (waitCounter > waitTime / 10 || reachedTop)
                {
                    if (toggle.Update(timeDelta))
                        SetLand();
                }

                if (!character.isFacingHero)
                    tile.SetAnimation(character.DirFromHero.X > 0 ? Gargoyle.anim_Fly + 1 : Gargoyle.anim_Fly);

                if (!((Gargoyle)character).isAwake)
                    return;

                bool b = false;
                if (waitCounter > waitTime) 
                    b = SetSwitch();
                if (b)
                    return;

                if (reachedTop)
                {
                    if (character.PowerLevel == 1)
                        return;

                    SetBulletstorm();
                }
                    
            }
            /// <summary>
            /// Within 96 units of the layer edge in the facing direction, horizontal speed decays
            /// towards zero by 0.05 per time unit. Vertical speed falls by diveAccel per time unit
            /// until it passes -maxDiveSpeed, after which switchCounter runs. For example, with
            /// maxDiveSpeed 2 and diveAccel 0.1, that takes about 40 time units. The dive ends near
            /// the camera top or once switchCounter exceeds 80.
            /// </summary>
            protected void HandleSwitch()
            {
                float i;
                if ((!character.FaceRight && (PosX - 96) < objectLayer.GlobalMin.X) ||
                    (character.FaceRight && (PosX + 96) > objectLayer.GlobalMax.X))
                {
                    i = timeDelta * 0.05f;
                    if (horzDiveSpeed > 0) horzDiveSpeed -= i;
                    else horzDiveSpeed += i;
                }

                float timeSpeed = timeDelta * (character.FaceRight ? horzDiveSpeed : -horzDiveSpeed);

                if (diveSpeed > -maxDiveSpeed)
                {
                    i = diveAccel * timeDelta;
                    diveSpeed -= i;
                }
                else switchCounter += timeDelta;

                PosX += timeSpeed;
                PosY += diveSpeed * timeDelta;

                if (PosY < character.ObjectLayer.LayerCamera.TopLeftPos.Y + 24 || switchCounter > 80)
                {
                    character.FinishAttack();
                    SetFloat();
                }
                
                // Touching the hero during the dive checks an attack at diveStrength.
                TerrainObject collRect = terrain.IsCollidingWithHero(character.Rect);
                if (collRect != null)
                    character.CheckAttack(collRect, diveStrength);
            }

            /// <summary>
            /// Values come from a variables file: var[0] is an integer wait time plus up to 9 × 0.2
            /// of jitter, var[1] is the dive speed in invariant culture, and var[2] is the dive
            /// acceleration. The jitter is added to maxDiveSpeed only, after diveSpeed has been
            /// set.
            /// </summary>
            public override void SetVariables()
            {
                var var = StringHelper.GetVariables(varPath);
                waitTime = Convert.ToInt32(var[0]);
                waitTime += Gus.NextInt(0, 10) * 0.2F;

                maxDiveSpeed = diveSpeed = float.Parse(var[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                maxDiveSpeed += Gus.NextInt(0, 10) * 0.05F;

                diveAccel = float.Parse(var[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }
            /// <summary>
            /// A landing in progress is not cancelled; any other state returns to Float.
            /// </summary>
            public override void ResetAI()
            {
                if (state != GargoyleFlyAI.FlightStates.Land)
                    SetFloat();
            }
            /// <summary>
            /// The hover bob applies every frame, before the current state's handler.
            /// </summary>
            public override void Update()
            {
                HandleHover();

                switch (state)
                {
                    case FlightStates.Float: HandleFloat(); break;
                    case FlightStates.Switch: HandleSwitch(); break;
                    case FlightStates.Land: HandleLand(); break;
                    case FlightStates.Bulletstorm: HandleBulletstorm(); break;
                }
            }
        }
        public class GargoyleWalkAI : PatrolAndAttackAI
        {
            #region fields & properties
            /// <summary>
            /// Time that must build up on the ground, outside state 1, between jumps.
            /// </summary>
            protected const float jumpLimit = 200;
            protected float jumpCounter;
            protected bool hasJumped;

            protected float attackCounter;

            protected AIToggle toggle;

            protected Gargoyle gargoyle { get { return (Gargoyle)character; } }
            #endregion

            // toggled: the gargoyle landed from flying, so it has already seen the hero
            public GargoyleWalkAI(Gargoyle owner, bool toggled)
                : base(owner, anim_Walk, anim_Shoot, anim_Jump, anim_Walk, anim_Walk, StringHelper.Home + @"Variables\Gargoyle\PatrolAndAttackAI.txt")
            {
                // Uses the longer walking timer, so the gargoyle stays grounded four times as long
                // as it flies for the same roll.
                toggle = new AIToggle(true);
                seenEnemy = toggled;
            }
 
            #region handle states

            /// <summary>
            /// The counter grows only while grounded and not in state 1. When it passes 200, the
            /// gargoyle jumps, hasJumped is set for ResetFromJump, and the count restarts.
            /// </summary>
            protected void JumpAway()
            {
                if (!character.isAirborne && state != 1)
                {
                    jumpCounter += timeDelta;
                    if (jumpCounter > jumpLimit)
                    {
                        hasJumped = true;
                        character.SetAnimation(Gargoyle.anim_Jump);
                        character.StartJump();
                        jumpCounter = 0;
                    }
                }
            }
            /// <summary>
            /// Jumping and switching back to flight start only after the hero has been seen. The
            /// swap waits until the gargoyle is grounded and returns at once, because this AI has
            /// been replaced.
            /// </summary>
            public override void Update()
            {
                if (seenEnemy)
                {
                    if (toggle.Update(timeDelta) && !character.isAirborne)
                    {
                        ResetAI();

                        ((Gargoyle)character).ToggleAI();
                        return;
                    }

                    JumpAway();
                }

                base.Update();
            }

            /// <summary>
            /// Attacks when the hero is within sight horizontally and a fireball is free; otherwise
            /// patrol continues.
            /// </summary>
            protected override bool ChargeCheck()
            {
                if (character.WithinHorizontalDistanceFromHero(sight) && gargoyle.Fireballs.AnyFree)
                {
                    SetAttack();
                    return true;
                }
                return false;
            }
            /// <summary>
            /// The patrol starts at a random offset, which varies where it turns. The animation is
            /// not changed while airborne, so the jump animation keeps playing.
            /// </summary>
            protected override void SetPatrol()
            {
                state = 0;
                patrolDistance = Gus.NextInt(0, 32);

                if (!character.isAirborne)
                    character.SetAnimation(patrolAnim);
            }
            /// <summary>
            /// The animation is frozen so HandleAttack can hold the pose 50 time units before
            /// firing.
            /// </summary>
            protected override void SetAttack()
            {
                attackCounter = 0;
                tile.Animate = false;

                base.SetAttack();
            }
            /// <summary>
            /// Once 50 time units pass, a fireball fires and the animation resumes; Animate then
            /// stays true, so only one shot is fired per attack. When the animation ends, an
            /// airborne gargoyle goes back to jump frame 1, applied through Update(0), and a
            /// grounded one steps back.
            /// </summary>
            protected override void HandleAttack()
            {
                attackCounter += timeDelta;
                if (attackCounter > 50 && !tile.Animate)
                {
                    Vector2 pos = gargoyle.CentrePos;
                    pos.Y -= 14;
                    pos.X += faceRight ? 4 : -4;
                    gargoyle.Fireballs.Launch(pos,
                        new Vector2(faceRight ? 1 : -1, 0));
                    tile.Animate = true;
                }


                if (character.Tile.CurrentAnimation.Finished)
                {
                    character.FinishAttack();

                    if (character.isAirborne)
                    {
                        character.SetAnimation(Gargoyle.anim_Jump);
                        character.Tile.CurrentAnimation.CurFrame = 1;
                        character.Tile.Update(0);
                    }
                    else SetStepBack();
                }
            }
            /// <summary>
            /// Moves at 1.5× patrolSpeed, only on frames that CanMove allows.
            /// </summary>
            protected override void HandlePatrol()
            {
                ResetFromJump();

                if (ChargeCheck())
                    return;

                //condition for turning round
                //patrol limit also keeps the garg from walking back & forth at end of corridor
                if (Math.Abs(patrolDistance) > patrolLimit || !walkCheck)
                {
                    // Moves CurAnim one step to the other member of its mirrored pair, which turns
                    // the gargoyle round.
                    character.Tile.CurAnim += faceRight ? -1 : 1;
                    patrolDistance = 0;
                }

                if (tile.CurrentAnimation.Finished)
                    tile.CurrentAnimation.Reset();

                if (!CanMove())
                    return;
                
                float i = timeDelta * patrolSpeed * (faceRight ? 1.5f : -1.5f);

                Pos += i * WalkDir;
                patrolDistance += i;
            }
            public override void ResetAI()
            {
                base.ResetAI();
            }
            /// <summary>
            /// Restores the walk animation after a JumpAway jump once grounded and character state
            /// 1 is absent.
            /// </summary>
            protected void ResetFromJump()
            {
                if (hasJumped && character.OnGround
                    && !character.States.Contains(1))
                {
                    character.SetAnimation(Gargoyle.anim_Walk);
                    hasJumped = false;
                }
            }
            /// <summary>
            /// Moves away from the facing side at patrolSpeed. The distance still builds up when
            /// walkCheck blocks movement, so the step back always ends after stepBackLimit. A
            /// charge follows only if the hero has been seen; otherwise another step back begins.
            /// </summary>
            protected override void HandleStepBack()
            {
                ResetFromJump();

                if (tile.CurrentAnimation.Finished)
                    tile.CurrentAnimation.Reset();
                
                if (!CanMove())
                    return;
                
                float i = timeDelta * patrolSpeed * (faceRight ? -1f : 1);

                patrolDistance += i;
                if (!walkCheck)
                    i = 0;

                Pos += i * WalkDir;

                if (Math.Abs(patrolDistance) > stepBackLimit)
                {
                    patrolDistance = 0;

                    if (seenEnemy)SetCharge();
                }
            }
            /// <summary>
            /// Falls back to stepping back when the gargoyle is not facing the hero. It charges at
            /// 3.5× patrolSpeed with the animation counter sped up by 10 × timeDelta. It attacks at
            /// a cliff edge, against a wall on the facing side, or within attackDistance, but not
            /// while airborne.
            /// </summary>
            protected override void HandleCharge()
            {
                ResetFromJump();
                
                if (!character.isFacingHero)
                {
                    SetStepBack();
                    return;
                }

                if (tile.CurrentAnimation.Finished)
                    tile.CurrentAnimation.Reset();
                
                //movement
                float i = patrolSpeed * timeDelta;
                i *= 3.5f;
                tile.CurrentAnimation.AnimCounter += timeDelta * 10;
                //end of cliff stop
                if (!walkCheck && !character.isAirborne) 
                {
                    SetAttack();
                    return;
                }
                
                if (!CanMove())
                    return;
                
                Pos += WalkDir * (faceRight ? i : -i);

                //in mid air manoeuvre
                if (character.isAirborne) return;
                
                //else attack
                //distance will not update whilst attacking and whilst airborne
                bool yadda = false;
                if ((faceRight && ((Gargoyle)character).Collision.Right)
                    || (!faceRight && ((Gargoyle)character).Collision.Left))
                    yadda = true;

                if (character.HorizontalDistanceFromHero < attackDistance || yadda)
                {
                    SetAttack();
                }
            }

            /// <summary>
            /// Frames 0 and 3 of the current animation are stationary, which gives the walk a
            /// stepping motion.
            /// </summary>
            protected bool CanMove() //is character able to?
            {
                return tile.CurrentAnimation.CurFrame != 0 &&
                    tile.CurrentAnimation.CurFrame != 3;
            }
            #endregion
        }
    }
}
