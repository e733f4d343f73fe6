/*
 * Shows the owner's score multiplier as "Nx" text and pulses it when the multiplier changes. Every
 * call compares the multiplier with the last one seen and queues a rise (steel blue) or fall
 * (red). Every 20 time units it refreshes the text and advances a three-state machine. Stable
 * resets scale to 1 and adopts the queued state; rise and fall step scale by 0.1, bounce between
 * the 1.5 and 0.5 bounds and return to stable when a step lands on 1.0.
 */
using Microsoft.Xna.Framework;
using Rennovia;
using Microsoft.Xna.Framework.Graphics;

namespace Parasitus
{
    /// <summary>
    /// An animated combo string showing the current score multiplier.
    /// </summary>
    public class ComboMultiplierText : AnimatedText
    {
        private const float maxRiseScale = 1.5f;
        private const float minFallScale = 0.5f;
        private const float updateTime = 20f;

        /// <summary>
        /// Rise and fall step the scale on each tick; stable holds it at 1 and is the only state
        /// that accepts a new animation.
        /// </summary>
        private enum AnimState { MP_RISE, MP_FALL, MP_STABLE };

        private BasicHero owner;
        private float cumulativeDT = 0.0f;
        private AnimState animationState;
        /// <summary>
        /// Holds a change detected between ticks; it is consumed only from the stable state, so a
        /// change seen mid-animation just overwrites it while the colour switches at once.
        /// </summary>
        private AnimState nextAnimationState;

        private int lastMultiplier;

        public ComboMultiplierText(SpriteFont Font, string Text, Vector2 Position, BasicHero Owner)
            : base(Font, Text, Position)
        {
            owner = Owner;
            lastMultiplier = owner.ScoreMultiplier;
            animationState = AnimState.MP_STABLE;
            nextAnimationState = AnimState.MP_STABLE;
        }

        #region IObject Overrides
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            cumulativeDT += deltaTime;

            int nMultiplier = owner.ScoreMultiplier;

            //Check for animation trigger.
            if (nMultiplier > lastMultiplier)
            {
                nextAnimationState = AnimState.MP_RISE;
                this.TextColour = Color.SteelBlue;
            }
            else if (nMultiplier < lastMultiplier)
            {
                nextAnimationState = AnimState.MP_FALL;
                this.TextColour = Color.Red;
            }
            
            lastMultiplier = nMultiplier;

            // Text and scale change only on these 20-unit ticks, so the shown multiplier can lag
            // the real one by up to one tick.
            if (cumulativeDT >= updateTime)
            {
                this.Text = string.Format("{0}x", nMultiplier);
                
                cumulativeDT = 0;

                switch (animationState)
                {
                    default:
                        break;

                    case AnimState.MP_FALL:
                        {
                            // Falling from 1.0 gives 0.9, 0.8 and so on; once below 0.5 the state
                            // flips to rise, pulling the scale back up toward 1.
                            this.Scale -= 0.1f;
                            if (this.Scale == 1.0f)
                            {
                                animationState = AnimState.MP_STABLE;
                                this.TextColour = Color.White;
                            }
                            if (this.Scale < minFallScale)
                                animationState = AnimState.MP_RISE;
                            break;
                        }
                    case AnimState.MP_RISE:
                        {
                            // Rising from 1.0 gives 1.1 up to 1.6, which exceeds 1.5 and flips the
                            // state to fall, so a rise animation overshoots and settles back.
                            this.Scale += 0.1f;

                            if (this.Scale == 1.0f)
                            {
                                animationState = AnimState.MP_STABLE;
                                this.TextColour = Color.White;
                            }
                            if (this.Scale > maxRiseScale)
                                animationState = AnimState.MP_FALL;
                            break;
                        }
                    case AnimState.MP_STABLE:
                        {
                            this.Scale = 1.0f;
                            // Adopting and then clearing the queued state means one detected
                            // change starts exactly one animation.
                            animationState = nextAnimationState;
                            nextAnimationState = AnimState.MP_STABLE;
                            break;
                        }
                }
            }
        }
        #endregion
    }
}
