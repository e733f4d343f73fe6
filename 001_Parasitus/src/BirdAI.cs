/*
 * Drives a Bird through three states: Patrol, Chase and Swoop. Update applies a hover bob every
 * frame and then runs the handler for the current state. Patrol flies sideways until a hero comes
 * near, and Chase keeps re-aiming at a randomly offset point around the closest hero. After enough
 * re-aims close to a hero, the bird switches to a straight Swoop that can hit, then returns to
 * Chase. A single counter is shared by all the states and is reset on each state change.
 */
using System;

using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class BirdAI : EnemyAI
    {
        /// State machine
        public class BirdAIStates : IAIStates
        {
            public const int Patrol = 0;
            public const int Chase = 1;
            public const int Swoop = 2;
        }

        protected float counter;
        protected float iterations;

        protected float hoverSpeed;

        protected Vector2 direction;
        protected Vector2 origPos;
        protected bool hasSetPos;
        public BirdAI(BipedalEnemy ownerCharacter, string variablePath)
            : base(ownerCharacter, variablePath)
        {
            // State 0 is Patrol; counter starts at a random value for each bird.
            state = 0;
            counter = Gus.NextInt(0, 40);
            hasSetPos = false;
            hoverSpeed = 1 + Gus.NextInt(-9, 10) * 0.04f;
        }

        public override void SetActive()
        {
            // Activation, for example by a blockade, skips patrol and goes straight to Chase.
            SetChase();
        }

        public override void ResetAI()
        {
            // Randomises the starting frame and the animation counter; a bird reset in the middle
            // of a swoop goes back to Chase.
            tile.CurrentAnimation.CurFrame = Gus.NextInt(0, 3);
            tile.CurrentAnimation.AnimCounter = Gus.NextInt(0, 50);

            if (state == BirdAIStates.Swoop)
            SetChase();
        }

        public override void SetVariables()
        {
        }

        public override void Update()
        {
            HandleHover();
            switch (state)
            {
                //patrolScript
                case BirdAIStates.Patrol:
                    HandlePatrol();
                    break;
                case BirdAIStates.Chase:
                    HandleChase();
                    break;

                case BirdAIStates.Swoop:
                    HandleSwoop();
                    break;
            }
        }

        protected void HandlePatrol()
        {
            // The first patrol frame records origPos, the height HandleHover keeps a patrolling
            // bird around.
            if (!hasSetPos)
            {
                origPos = Pos;
                hasSetPos = true;
            }

            // The local timeDelta is negated when the bird faces left, so it moves one unit per
            // unit of time in its facing direction, while counter below uses the unsigned field.
            float timeDelta = this.timeDelta;
            if (!FaceRight)
                timeDelta = -timeDelta;

            PosX += timeDelta;

            //adjust flipping anim
            counter += this.timeDelta;
            // Every 50 units of time the animation is reset to match facing: 0 for right, 1 for
            // left.
            if (counter > 50)
            {
                counter = 0;
                tile.SetAnimation(FaceRight ? 0 : 1);
            }

            // Chase starts when the hero is closer than 128 units and less than 80 units away
            // vertically.
            if (distFromHero < 128 && Math.Abs(dirFromHero.Y) < 80)
                SetChase();
        }

        protected void SetChase()
        {
            state = BirdAIStates.Chase;
            counter = Gus.NextInt(0, 30);
            iterations = 0;
            FindDirection();
        }

        protected void FindDirection()
        {
            Vector2 centre = ClosestHero().CentrePos;
            int range = 5;
            float rangeFactor = 32;
            // The target is the hero's centre plus a random offset in whole steps of 32 units per
            // axis, drawn with Gus.NextInt(-5, 6); results (2, -1) add (64, -32).
            centre += new Vector2(Gus.NextInt(-range, range + 1), Gus.NextInt(-range, range + 1)) * rangeFactor;

            direction = centre - character.CentrePos;
            direction.Normalize();

            tile.SetAnimation(dirFromHero.X > 0 ? 1 : 0);
        }

        protected void HandleChase()
        {
            counter += timeDelta;
            // The bird re-aims every 20 units of time; from the ninth re-aim on, it swoops if the
            // hero is closer than 180.
            if (counter > 20)
            {
                FindDirection();
                counter = 0;
                iterations++;
                if (iterations > 8 && distFromHero < 180)
                    SetSwoop();
            }

            float speed = 2.0f * timeDelta;
            // While the bird is taking damage it skips its aimed move but still drifts upward and
            // wobbles.
            if (!character.IsTakingDamage)
                Pos += direction * speed;

            PosY -= timeDelta * 0.65f;

            // Oscillate adds a small circular wobble of radius amp, driven by the tick count.
            Oscillate(0.01f, 0.2f);
        }

        protected void Oscillate(float freq, float amp)
        {
            Pos += new Vector2((float)Math.Sin(TimeHelper.GetRandTicks * freq) * amp, (float)Math.Cos(TimeHelper.GetRandTicks * freq) * amp);
        }

        protected void HandleHover()
        {
            float speed = timeDelta * 2;

            // hoverScalar swings between 0.5 and 1.5 over time and scales only the upward motion.
            float hoverScalar = 1 + (float)Math.Sin(TimeHelper.GetRandTicks * 0.004f) * 0.5f;

            // Speed fades as the current frame progresses: when AnimCounter is half the frame
            // length, the bird moves at half speed.
            speed *= 1 - (tile.CurrentAnimation.AnimCounter / tile.CurrentFrame.AnimLength);

            float diff = origPos.Y - PosY;
            // These flags keep a patrolling bird within 24 units above or below origPos.Y. Frame 1
            // raises the bird and the other frames lower it, and each move is skipped once the
            // bird is past the limit on that side.
            bool goingUpOverFrame1 = state == BirdAIStates.Patrol && diff < -24;
            bool goingDownOverFrame2 = state == BirdAIStates.Patrol && diff > 24;

            if (tile.CurrentAnimation.CurFrame == 1)
            {
                if (goingDownOverFrame2)
                    return;
                else
                    PosY -= speed * hoverScalar;
            }
            else
            {
                if (goingUpOverFrame1)
                    return;
                else
                    PosY += speed;
            }
        }

        public void FromTakeDamage()
        {
            // Damage interrupts only a swoop; the other states carry on.
            if (state == BirdAIStates.Swoop)
                SetChase();
        }

        protected void SetSwoop()
        {
            state = BirdAIStates.Swoop;
            direction = ClosestHero().CentrePos - character.CentrePos;
            direction.Normalize();

            tile.SetAnimation(dirFromHero.X > 0 ? 1 : 0);
            // The swoop opens with a wind-up: counter starts between 0 and 20, the dive moves only
            // after it passes 40, and the swoop ends after 80.
            counter = Gus.NextInt(0, 20);
            SoundEngine.PlaySound("batsqueal");
        }

        protected void HandleSwoop()
        {
            float speed = timeDelta * 4.0f;

            counter += timeDelta;
            if (counter > 40)
            {
                // The dive moves 4 units per unit of time along the fixed direction chosen in
                // SetSwoop.
                Pos += speed * direction;
                Character col = terrain.IsCollidingWithHero(rectMask.MainRect);
                if (col != null)
                {
                        // CheckAttack is called on every dive frame in which the mask overlaps a
                        // hero.
                        character.CheckAttack(col.Rect, 4);
                }
            }

            if (counter > 80)
            {
                // The attack is finished before returning to Chase, which resets counter.
                character.FinishAttack();
                SetChase();
            }
        }
    }
}
