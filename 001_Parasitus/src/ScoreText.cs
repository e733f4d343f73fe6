/*
 * Two text ornaments that roll a displayed number toward a value on the owner every 20 time units.
 * ScoreText follows the score, padded to six digits, and only counts upward; ComboValueText
 * follows the combo bar, padded to five digits, and counts in either direction. Both move by the
 * remaining gap times a speed that grows with the gap and is held until the target is reached.
 */
using System;
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Parasitus
{
    public class ScoreText : AnimatedText
    {
        private const float animTime = 20f;
        private const float scoreAnimationSpeed = 0.005f;

        private BasicHero owner;

        private float cumulativeDT = 0.0f;

        private int displayScore;
        private int targetScore;

        private float scoreSpeed = 0.0f;
        private float scoreDelta = 0.0f;

        public ScoreText(SpriteFont Font, string Text, Vector2 Position, BasicHero Owner)
            : base(Font, Text, Position)
        {
            owner = Owner;
            displayScore = owner.Score;
            targetScore = owner.Score;
        }

        #region IObject Overrides
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            cumulativeDT += deltaTime;


            if (cumulativeDT >= animTime)
            {
                cumulativeDT = 0;
                targetScore = owner.Score;
                // The text is set before displayScore advances, so what is shown lags the internal
                // value by one tick.
                Text = displayScore.ToString().PadLeft(6, '0');

                if (targetScore > displayScore)
                {
                    float scoreIntervalRemaining = targetScore - (float)displayScore;
                    // Speed only ever increases during a count, then resets on arrival; with a gap
                    // of 10 the speed is 0.05, adding 0.5 per tick, so the first whole step of 1
                    // happens on the second tick.
                    float newSpeed = scoreIntervalRemaining * scoreAnimationSpeed;
                    if (newSpeed > scoreSpeed)
                        scoreSpeed = newSpeed;

                    // With a gap of 1000 the speed becomes 5 and the delta 5000, so display jumps
                    // past the target and is clamped to it in a single tick.
                    scoreDelta += (scoreIntervalRemaining * scoreSpeed);

                    int scoreIt = (int)scoreDelta;
                    if (scoreIt > 0)
                    {
                        displayScore += scoreIt;
                        // Any fraction left after a whole step is dropped, so the next step builds
                        // up from zero.
                        scoreDelta = 0;
                        if (displayScore >= targetScore)
                        {
                            displayScore = targetScore;
                            scoreSpeed = 0;
                        }
                    }
                }
            }
        }
        #endregion
    }

    public class ComboValueText : AnimatedText
    {
        private const float animTime = 20f;
        private const float scoreAnimationSpeed = 0.005f;

        private BasicHero owner;

        private float cumulativeDT = 0.0f;

        private int displayScore;
        private int targetScore;

        private float scoreSpeed = 0.0f;
        private float scoreDelta = 0.0f;

        public ComboValueText(SpriteFont Font, string Text, Vector2 Position, BasicHero Owner)
            : base(Font, Text, Position)
        {
            owner = Owner;
            displayScore = (int)owner.ComboBar;
            targetScore = (int)owner.ComboBar;
        }

        #region IObject Overrides
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            cumulativeDT += deltaTime;


            if (cumulativeDT >= animTime)
            {
                cumulativeDT = 0;
                targetScore = (int)owner.ComboBar;
                // The direction is fixed before stepping so the arrival check below knows which
                // side counts as overshooting.
                bool countingUp = (targetScore > displayScore);
                Text = displayScore.ToString().PadLeft(5, '0');

                float scoreIntervalRemaining = targetScore - (float)displayScore;
                // Speed uses the absolute gap while the signed gap sets the delta's sign, so the
                // same code counts down as well as up.
                float newSpeed = Math.Abs(scoreIntervalRemaining) * scoreAnimationSpeed;
                if (newSpeed > scoreSpeed)
                    scoreSpeed = newSpeed;

                scoreDelta += (scoreIntervalRemaining * scoreSpeed);

                int scoreIt = (int)scoreDelta;
                // Checked against zero rather than above it because steps can be negative; the int
                // cast truncates toward zero for both signs.
                if (scoreIt != 0)
                {
                    displayScore += scoreIt;
                    scoreDelta = 0;
                    if ((countingUp && displayScore >= targetScore)
                    || ((!countingUp) && displayScore <= targetScore))
                    {
                        displayScore = targetScore;
                        scoreSpeed = 0;
                    }
                }
            }
        }
        #endregion
    }
}
