/*
 * Shows a combo-level label that pops up each time the owner's score multiplier rises, then grows
 * and fades until it reaches an end scale and hides again. Every Update compares the owner's
 * current multiplier with the value seen on the previous call. A rise sets the label from
 * ComboTable and restarts the animation from the position, scale and colour captured on the first
 * trigger. While animating, scale grows and alpha falls in proportion to deltaTime.
 */
using Microsoft.Xna.Framework;
using Rennovia;
using Microsoft.Xna.Framework.Graphics;

namespace Parasitus
{
    /// <summary>
    /// An animated combo string showing the current level of combo string.
    /// </summary>
    public class ComboMessageText : AnimatedText
    {
        private const float updateTime = 20f;

        //speed params
        private const float fTotalScaleTime = 2.0f;
        private const float fEndScale = 3.0f;

        private BasicHero owner;

        //calculated animation params.
        private float fScaleIncrement;
        private float fColorDecrement;

        //current time
        private float cumulativeDT = 0.0f;

        //flags
        private bool bAnimating;
        private int lastMultiplier;
        private bool bInitialised;

        //starting state (for reset)
        Vector2 vStartPos;
        float vStartScale;
        Color cStartColor;
        float fAlpha;

        public ComboMessageText(SpriteFont Font, string Text, Vector2 Position, BasicHero Owner)
            : base(Font, Text, Position)
        {
            owner = Owner;
            lastMultiplier = owner.ScoreMultiplier;
            this.Visible = false;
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
                bAnimating = true;
                this.Visible = true;
                //animation params for this hit
                fScaleIncrement = 0.0015f;
                // Scale and alpha change per unit of deltaTime, so the animation length depends on
                // elapsed time, not frame count; from a starting scale of 1, reaching fEndScale of
                // 3 takes about 2 / 0.0015 ≈ 1333 units.
                fColorDecrement = 0.1275f;

                // The level string is looked up with the multiplier reduced by one.
                Text = ComboTable.GetLevelString(owner.ScoreMultiplier - 1);

                // The first trigger records the untouched starting look; later triggers restore it
                // so each hit replays from the same state instead of the grown, faded one.
                if (!bInitialised)
                {
                    vStartPos = Position;
                    vStartScale = Scale;
                    cStartColor = TextColour;
                    fAlpha = cStartColor.A;
                    bInitialised = true;
                }
                else
                {
                    Position = vStartPos;
                    Scale = vStartScale;
                    TextColour = cStartColor;
                    fAlpha = cStartColor.A;
                }
            }
            // Stored on every call, so a drop is recorded silently and the next rise from that
            // lower value triggers again.
            lastMultiplier = nMultiplier;

            if (bAnimating)
            {
                Scale += fScaleIncrement * deltaTime;
                Color col = TextColour;
                // Alpha is accumulated in a float so small per-frame decrements are not lost to
                // byte rounding.
                fAlpha -= fColorDecrement * deltaTime;
                col.A = (byte)fAlpha;
                TextColour = col;

                // Only the scale decides when the animation ends and the label hides.
                if (Scale >= fEndScale)
                {
                    this.Visible = false;
                    bAnimating = false;
                }
            }
        }
        #endregion
    }
}
