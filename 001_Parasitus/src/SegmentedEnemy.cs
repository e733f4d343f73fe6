/*
 * Base for enemies drawn through a TweenActor made of limbs. Facing, animation and position go to
 * the actor, whose transform is copied from the body mask's terrain object on each mask update.
 * Invulnerability flashing, the fade-in on activation and the fade-out on death all work by
 * recolouring every limb's vertices. Fade-in and death share the fade field: SetActive starts it
 * at 0, HandleFadeIn raises it to 255, and Die lowers it again.
 */
using System;
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public abstract class SegmentedEnemy : BipedalEnemy
    {
        protected TweenActor actor;
        protected bool isFaceRight;

        public override bool FaceRight { get { return actor.FaceRight; } }

        /// <summary>
        /// The time step comes from the object layer.
        /// </summary>
        public override float timeDelta { get { return ObjectLayer.TimeDelta; } }
        public TweenActor Actor { get { return actor; } }

        public SegmentedEnemy(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel) { }

        public virtual void SetFaceRight(bool value)
        {
            actor.FaceRight = value;
        }
        public override void SetAnimation(int leftIndex)
        {
            actor.SetAnimation(leftIndex);
        }
        protected override void UpdateMaskPos()
        {
            if (!isActive)
                return;

            // Make sure sprite and model matrix are aligned to mask position.
            actor.Pos = -bodyMask.Deviation;

            // The actor offset cancels the mask deviation, and the mask's world matrix gives the
            // limbs the mask's placement.
            actor.Transform = bodyMask.TerrainObject.World;
        }
        /// <summary>
        /// No damage animation is played; the limb tint in HandleInvulnerability shows the hit
        /// instead.
        /// </summary>
        protected override void SetTakeDamageAnim()
        {
        }
        protected override void DisableInvulnerable()
        {
            invulnerable = false;
            foreach (Limb limb in actor.Limbs)
            {
                limb.SetVertColour(-1, Color.White);
            }
        }
        protected override void HandleInvulnerability()
        {
            if (!(invulnerable))
                return;

            // The counter advances at half the frame time; the absolute cosine of 50 times the
            // counter in degrees repeats every 3.6 counter units, and a counter of 0.9 gives 45
            // degrees and val near 180.
            invinCounter += timeDelta * 0.5f;
            // get oscillating value based on time. result = [0, 255]

            byte val = (byte)(Math.Abs(Math.Cos(MathHelper.ToRadians(invinCounter * 50))) * 255);
            // At invinTime, val is forced to 255, so the loop below leaves every limb opaque
            // white.
            if (invinCounter >= invinTime)
            {
                DisableInvulnerable();
                val = 255;
                invinCounter = 0f;
            }

            foreach (Limb limb in actor.Limbs)
            {
                // While taking damage, alpha stays 255 and only green and blue dip, giving a red
                // pulse; otherwise alpha dips too and the limbs blink.
                if (takingDamage)
                    limb.SetVertColour(-1, new Color(255, (int)val, (int)val, 255));
                else
                    limb.SetVertColour(-1, new Color(255, (int)val, (int)val, (int)val));
            }
        }
        public override void HandleThrowBack()
        {
            if (thrownBack)
            {
                Pos += thrownBackSpeed * timeDelta;
                // Once vertical speed is zero or downward, gravity takes over and vertical speed
                // is zeroed on each update, while horizontal speed still applies until the enemy
                // lands and recovers; before that, thrownBackAccel is added each update.
                if (thrownBackSpeed.Y >= 0f) // falling down
                {
                    MaskIgnoreGravity = false;
                    thrownBackSpeed.Y = 0f;
                    if (Collision.Bottom)
                    {
                        RecoverFromDamage();
                        thrownBack = false;
                    }
                }
                else  // being thrown up
                {
                    thrownBackSpeed.Y += thrownBackAccel * timeDelta;
                }
            }
        }
        public override void SetActive()
        {
            if (isActive)
                return;
            actor.Visible = true;
            IsActive = true;
            // Fade restarts at 0 and every limb becomes transparent black; HandleFadeIn brings
            // them up to white.
            fadingIn = true;
            this.fade = 0f;
            actor.FaceRight = dirFromHero.X > 0f;

            foreach (Limb limb in actor.Limbs)
            {
                limb.SetVertColour(-1, new Color(0, 0, 0, 0));
            }
        }
        public override void SetInActive()
        {
            isActive = false;
            actor.Visible = false;
        }
        public override void HandleFadeIn()
        {
            if (!fadingIn)
                return;

            // Fade rises at three times fadeSpeed per unit of time; passing 255 clamps it, ends
            // the fade-in and activates the AI.
            float delta = fadeSpeed * timeDelta * 3f;
            fade += delta;

            if (fade > 255f)
            {
                fade = 255;
                fadingIn = false;
                ai.SetActive();
            }
            else if (fade < 100f)
            {
                Vector3 pos = new Vector3(CentrePos, 0f);
                pos.Y += (rectMask.Dimensions.Y * 0.5f);
                for (int i = 0; i < 2; i++)
                {
                    pos.X = CentrePos.X + Gus.NextInt(-4, 5);
                }
            }
            byte alpha = (byte)fade;
            foreach (Limb limb in actor.Limbs)
            {
                // All four channels take the fade value, so limbs brighten from black as they turn
                // opaque.
                limb.SetVertColour(-1, new Color(alpha, alpha, alpha, alpha));
            }
        }
        public override void Die(Vector2 dev, Vector2 rand)
        {
            // The first call clears the states and removes the collision object; later calls find
            // no states and only continue the fade.
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
                hasFaded = false;
            }

            // Fades by 2.5 per unit of time, clamped at 0; the overload below takes the rate as
            // mul.
            float delta = 2.5f * timeDelta;
            fade -= delta;
            if (fade < 0)
                fade = 0;

            foreach (Limb limb in actor.Limbs)
            {
                DeathFade(limb, rand);
            }
        }
        public void Die(Vector2 dev, Vector2 rand, float mul)
        {
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
                hasFaded = false;
            }

            float delta = mul * timeDelta;
            fade -= delta;
            if (fade < 0)
                fade = 0;

            foreach (Limb limb in actor.Limbs)
            {
                DeathFade(limb, rand);
            }
        }
        protected override void HandleDeath()
        {
            if (!isDead)
                return;
            // Death fading waits until the current animation finishes; after that, Die runs on
            // each call with the mask's bottom centre and a (12, 1) spread.
            if (actor.CurrentAnim.Finished)
                Die(new Vector2(CentrePos.X, rectMask.BottomLeftPos.Y),
                    new Vector2(12f, 1f));      
        }

        public override void Dispose()
        {
            terrain.RemoveCollisionObject(BodyMask.TerrainObject);
            SceneManager.RemoveLayer(actor);
            ObjectLayer.Characters.Remove(this);
        }
    }
}
