/*
 * A segmented worm enemy drawn by a tween actor, whose WormAI cycles through Wait, Move and Swipe.
 * It idles until dirFromHero.X drops below 192, crawls a set number of animation cycles with one
 * random leap, then slams, hurting every grounded or ceilinged hero. Only a small square kept on
 * the head limb counts for hits. On death the limbs Worm_Limb0 to Worm_Limb10 fade out one after
 * another with fire particles. Destroy sets a kill flag chosen by map name, and once both flags
 * are set the Trooper is unlocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Rennovia;
using System.Xml.Linq;
using System.Globalization;

namespace Parasitus
{
    /********************************************/
    // worm
    /********************************************/
    public class Worm : SegmentedEnemy
    {
        private RectangleF damageMask;
        private Limb deathLimb;
        private int curLimb;
        private FireParticleSystem fire;

        #region Anims
        private const int anim_Move = 0;
        private const int anim_Slam = 1;
        private const int anim_Flip = 2;
        #endregion

        protected override float iceResistance
        {
            get { return 0.0f; }
        }

        public class WormAI : EnemyAI
        {
            public class WormAIStates : IAIStates
            {
                public const int Wait = 0;
                public const int Move = 1;
                public const int Swipe = 2;
            }

            private int jumpCounter;
            private bool isActive;

            protected Worm worm { get { return (Worm)character; } }

            /// <summary>
            /// counter is elapsed time in Wait but a count of finished move cycles in Move. The
            /// three limits come from WormAI.txt.
            /// </summary>
            protected float counter, waitLimit, baseWalkSpeed, walkLimit;
            protected bool playedSound, slammed;

            public WormAI(BipedalEnemy ownerCharacter)
                : base(ownerCharacter, StringHelper.Home + "Variables\\Worm\\WormAI.txt")
            {
                playedSound = false;
                isActive = false;
            }

            public override void ResetAI() 
            {
            }            

            public override void SetVariables()
            {
                // The first three values are, in order, the wait limit, the walk limit (both whole
                // numbers) and the walk speed. The speed is parsed with invariant culture so a '.'
                // decimal reads the same in any locale.
                List<string> list = StringHelper.GetVariables(varPath);
                waitLimit = Convert.ToInt32(list[0]);
                walkLimit = Convert.ToInt32(list[1]);
                baseWalkSpeed = float.Parse(list[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }

            // set wait
            public void SetWait()
            {
                // The move animation loops at double time while waiting, and HandleWait later
                // turns looping off so the cycle can end.
                state = WormAIStates.Wait;
                counter = 0.0f;
                worm.Actor.Anims[Worm.anim_Move].Loop= true;
                character.SetAnimation(Worm.anim_Move);
                worm.actor.CurrentAnim.TimeMultiplier = 2.0f;
            }

            // handle wait
            public void HandleWait()
            {
                counter += timeDelta;

                // counter grows even while dormant, so a wait can end as soon as the worm wakes.
                if (!isActive)
                {
                    if (dirFromHero.X < 192)
                        isActive = true;
                    else
                        return;
                }

                // Once the wait limit is reached looping stops, and the current cycle plays out;
                // its end triggers SetMove.
                if (counter >= waitLimit)
                    worm.Actor.Anims[Worm.anim_Move].Loop = false;

                if (worm.Actor.CurrentAnim.Finished)
                    SetMove();
            }

            // set move
            public void SetMove()
            {
                state = WormAIStates.Move;
                counter = 0.0f;
                worm.Actor.Anims[Worm.anim_Move].Loop = false;
                // Picks the single move cycle, between 0 and walkLimit, on which the leap happens.
                jumpCounter = Gus.NextInt(0, (int)walkLimit);
                character.SetAnimation(Worm.anim_Move);
                worm.actor.CurrentAnim.TimeMultiplier = 3.0f;
                playedSound = false;
                
            }

            // handle move
            public void HandleMove()
            {
                
                worm.CheckCollision(4.0f);

                // A reversed cycle negates the step, and Walk negates it again when the worm faces
                // left.
                float walk = baseWalkSpeed * timeDelta;
                if (worm.actor.CurrentAnim.Reverse)
                    walk *= -1;

                if(!worm.isAirborne)
                    Walk(walk);

                // The slither sound plays once per cycle, at the frame with time 160 while
                // grounded.
                if (worm.actor.CurrentAnim.CurrentFrame.FrameTime == 160 && !character.isAirborne && !playedSound)
                {
                    SoundEngine.PlaySound("slither");
                    playedSound = true;
                }

                if (worm.Actor.CurrentAnim.Finished)
                {
                    playedSound = false;
                    // check jump
                    if (counter == jumpCounter)
                    {
                        // The leap fires only on the cycle whose number equals jumpCounter, at
                        // twice baseWalkSpeed in the animation's direction.
                        walk = baseWalkSpeed * 2;
                        worm.leapSpeed = (worm.actor.CurrentAnim.Reverse ? -walk : walk);
                        worm.StartJump();
                    }

                    // After walkLimit cycles, or once all heroes are dead, the worm slams.
                    // Otherwise it re-aims with FindReverse and restarts the move animation.
                    if (counter >= walkLimit || objectLayer.HerosDead)
                        SetSwipe();
                    else
                    {
                        counter++;
    
                        FindReverse();

                        character.FinishAttack();
                        character.SetAnimation(Worm.anim_Move);
                    }
                }
            }

            protected void FindReverse()
            {
                // handle reverse
                if (worm.FaceRight)
                    worm.actor.CurrentAnim.Reverse = (dirFromHero.X < 0);
                else
                    worm.actor.CurrentAnim.Reverse = (dirFromHero.X > 0);
            }

            // set swipe
            public void SetSwipe()
            {
                state = WormAIStates.Swipe;
                counter = 0.0f;
                slammed = false;
                character.SetAnimation(Worm.anim_Slam);
            }


            // handle swipe
            public void HandleSwipe()
            {
                if (worm.actor.CurrentAnim.Finished)
                {
                    // Airborne heroes escape the slam unless they are against a ceiling.
                    foreach (Hero hero in objectLayer.Heroes)
                        if (!hero.Character.isAirborne || hero.Character.States.Contains((int)BipedalCharacter.FrameStates.Ceilinged))
                            hero.Character.ForceTakeDamage(worm, 0.0f, true);
                    objectLayer.ShakeScreen(false);
                    SoundEngine.PlaySound("thud");
                    SetWait();
                }
            }

            protected void Walk(float speed)
            {
                // Speed grows by 5% of baseWalkSpeed times (1 − Health / MaxHealth). PosX only
                // changes while the animation time is between 160 and 300, so the body moves in
                // one window of each cycle.
                speed += baseWalkSpeed * (1.0f - (character.Health / character.MaxHealth)) * 0.05f;

                if (!worm.FaceRight)
                    speed *= -1;

                TweenAnimation anim = worm.Actor.CurrentAnim;

                if (anim.AnimTime > 160 && anim.AnimTime < 300)
                    PosX += speed;
            }

            public override void Update()
            {
                switch (state)
                {
                    case WormAIStates.Wait:
                        HandleWait();
                        break;
                    case WormAIStates.Move:
                        HandleMove();
                        break;
                    case WormAIStates.Swipe:
                        HandleSwipe();
                        break;
                }
            }
        }



        protected Limb head;


        /********************************************/
        // construct
        /********************************************/
        public Worm(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // LoadActor runs first because it creates the actor, masks, AI and head. Whatever
            // maximumHealth is passed, health then becomes 20.
            LoadActor();
            this.health = this.maxHealth = 20;
            SetVariables();

            // non-standard for this character as there is only one death anim and we kill them a certain way
            isUnflinching = false;

            useFire = true;

            // The death fire starts with AutoAdding off and a third of its configured duration,
            // and DeathFade adds its particles by hand.
            fire = new FireParticleSystem(SceneManager, Vector3.Zero, camera, 3, "DeathFire");
            SceneManager.AddLayer(fire);
            fire.AutoAdding = false;
            fire.Settings.Duration = new TimeSpan(fire.Settings.Duration.Ticks / 3);
        }

        protected override void DamageBlood()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            // The fire layer and the AI belong to the worm and are released here.
            SceneManager.RemoveAndDisposeLayer(fire);

            ai.Dispose();
        }



        public override void SetVariables()
        {
            base.SetVariables();

            // other
            string path = StringHelper.Home + "Variables\\Worm\\";
            jumping.SetVariablesFromFile(path + "jumping.txt");
        }

        public override void Destroy()
        {
            base.Destroy();
            ai.DisableEffects();

            // The Trooper unlock needs both flags, set in either order on separate kills.
            if(this.ObjectLayer.CurrentMap.Name.Equals("mountainworm", System.StringComparison.OrdinalIgnoreCase))
                Parasitus.KilledMountainWorm = true;
            else
                Parasitus.KilledTowerWorm = true;

            if (Parasitus.KilledMountainWorm && Parasitus.KilledTowerWorm)
                Parasitus.UnlockedTrooper = true;

            // Fading starts at Worm_Limb0, the other end from the head (Worm_Limb10), with the
            // animation frozen.
            deathLimb = actor.FindLimb("Worm_Limb0");
            curLimb = 0;
            actor.CurrentAnim.Animate = false;
        }

        public override BipedalCharacter ClosestHero()
        {
            Hero nearestHero = null;
            // Distance and direction to heroes are measured from the head's centre, so dirFromHero
            // is relative to the head.
            distFromHero = owner.DistFromClosestHero(head.Centre, ref dirFromHero, ref nearestHero);
            return (BipedalCharacter)nearestHero;
        }

        protected override void HandleDeath()
        {
            if (!isDead)
                return;

            // death effect
            Die(CentrePos, new Vector2(16, 16));
        }

        public override void Die(Vector2 dev, Vector2 rand)
        {
            // Runs each update while dead. The first call still finds states set, so it clears
            // them, removes the terrain collision and resets hasFaded once. fade drops by 8 ×
            // timeDelta, about 32 units of timeDelta from 255 to below zero. When fade is negative
            // and the limb's first vertex alpha is zero, the next limb is fetched, and after
            // Worm_Limb10 CompletelyFaded ends the death.
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
                hasFaded = false;
            }

            
            float fadeSpeed = 8.0f;
            fade -= fadeSpeed * timeDelta;

            if (fade < 0 && deathLimb.VertColors[0].A == 0)
            {
                fade = 255;
                curLimb++;
                if (curLimb > 10)
                {
                    CompletelyFaded();
                    return;
                }
                deathLimb = actor.FindLimb("Worm_Limb" + curLimb);
            }

            DeathFade(deathLimb, rand);
        }

        protected override void DeathFade(Tile tile, Vector2 rand)
        {
            // Random jitter of up to ±rand on each axis (±16 from HandleDeath) spreads the fire.
            Vector2 var = new Vector2(Gus.NextInt((int)-rand.X, (int)rand.X), Gus.NextInt((int)-rand.Y, (int)rand.Y));

            byte setFade = (byte)fade;
            // While hasFaded is false the limb darkens from grey through its RGB. Near zero it is
            // forced black and fade resets to 255, and from then on only alpha falls, which is
            // what Die waits for.
            if (hasFaded)
                tile.SetVertColour(-1, new Color(0, 0, 0, (int)setFade));
            else
            {
                tile.SetVertColour(-1, new Color(setFade, setFade, setFade));
                if (fade - 2.5f <= 0)
                { 
                    tile.SetVertColour(-1, Color.Black);
                    fade = 255;
                    hasFaded = true;
                }
            }

            Vector3 pos = new Vector3(tile.TransformedPos + var, 0);
            pos.Y += 64.0f;
            // Particles get 64 added to Y, and none are added for limbs 9 and 10.
            if(curLimb < 9)
                fire.AddParticle(pos, Vector3.Zero);
        }

        public override void ThrowBack()
        {
        }

        #region Properties
        public override bool FaceRight
        {
            // The worm faces the opposite way from its actor, and SetFaceRight inverts on the way
            // in so both stay consistent.
            get { return !actor.FaceRight; }
        }

        public override void SetFaceRight(bool value)
        {
            base.SetFaceRight(!value);
        }

        #endregion

        protected void LoadActor()
        {
            string path = StringHelper.Home + "Characters\\\\Enemies\\\\Worm.xml";

            // get root node
            node = RennoviaGlobal.GetRootNode(path);

            // set object variables (originally in obj's Import)
            actor = new TweenActor(SceneManager, Vector3.Zero, camera, 1, "Worm");
            actor.Import(node);
            actor.TimeMultiplier = 2.0f;
            actor.Anims[anim_Move].Loop = true;
            actor.Anims[anim_Slam].TimeMultiplier = 3.0f;
            actor.Anims[anim_Flip].TimeMultiplier = 0.5f;
            actor.FaceLeftDev = new Vector3(64.0f, 0.0f, 0.0f);
            SetFaceRight(true);

            // A very heavy body mask that is subject to gravity. damageMask is a separate 16×16
            // square that Update keeps centred on the head.
            bodyMask = new RectangularMask(this, new Vector2(8, 100), new Vector2(128, 32), 100);
            BodyMask.TerrainObject.IgnoreGravity = false;
            BodyMask.TerrainObject.Mass = 10000.0f;
            damageMask = new RectangleF(0, 0, 16, 16);


            ai = new WormAI(this);
            

            head = actor.FindLimb("Worm_Limb10");

            // Every limb with a parent, except the jaw, is attached to that parent along fixed
            // edges.
            for(int i=0; i<actor.Limbs.Count; i++)
                if (actor.Limbs[i].ParentLimb != null && !actor.Limbs[i].Name.Equals("Jaw", System.StringComparison.OrdinalIgnoreCase))
                    actor.AddAttachment(actor.Limbs[i], actor.Limbs[i].ParentLimb, LineDir.BottomLeftTopLeft, LineDir.TopRightBottomRight);

            actor.Depth = 0;

            SceneManager.AddLayer(actor);
        }

        protected override void RecoverFromDamage()
        {
            // Skips the base version and only ends damage and sets the mask to ignore gravity.
            takingDamage = false;
            MaskIgnoreGravity = true;
        }

        protected override bool EndFall()
        {
            states.Contains((int)FrameStates.Dazed);
            
            bool result = base.EndFall();
            if (!result)
                return false;

            return true;
        }

        public override bool IsColliding(RectangleF check)
        {
            // Hits count only against the head square, never the whole body.
            return RectangleF.IsCollision(check, damageMask);
        }

        public override void Update()
        {
            // Re-centred on the head before base.Update, so this update's collision checks use the
            // head's latest position.
            damageMask.X = head.Centre.X - damageMask.Width * 0.5f;
            damageMask.Y = head.Centre.Y - damageMask.Height * 0.5f;
            base.Update();
        }
    }
}
