/*
 * Defines the base enemy behaviour as a state machine driven by Update. The enemy patrols back and
 * forth, charges once a hero is in range, and attacks when close or against a wall. After an
 * attack it steps back, then charges again if a hero has been seen. Each frame, the ledge probe
 * and the sighting check run before the current state's handler, and each SetX method switches the
 * state and animation together. Tuning numbers come from a variables file, and each enemy gets a
 * random patrol speed offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class PatrolAndAttackAI : EnemyAI
    {
        public class PatrolStates : IAIStates
        {
            public const int Patrol = 0;
            public const int Attack = 1;
            public const int FallDown = 2;
            public const int Charge = 3;
            public const int StepBack = 4;
        }

        /// <summary>
        /// Each animation index is the first of a pair, and the next index holds the version facing
        /// the other way.
        /// </summary>
        protected int patrolAnim;
        protected int attackAnim;
        protected int fallAnim;
        protected int standAnim;
        protected int stepBackAnim;

        protected float patrolSpeed;
        protected float patrolDistance;
        protected int sight;
        protected int attackDistance;
        protected int patrolLimit;
        protected int stepBackLimit;
        /// <summary>
        /// This flag latches: this class sets it true and never clears it after construction.
        /// </summary>
        protected bool seenEnemy;

        protected bool neverGiveUp;

        protected bool faceRight
        {
            get { return character.FaceRight; }
        }

        public PatrolAndAttackAI(BipedalEnemy ownerCharacter, int patrolAnimation, int attackAnimation, int fallAnimation, int standAnimation, int stepBackAnimation, string variablePath) :
            base(ownerCharacter, variablePath)
        {
            patrolAnim = patrolAnimation;
            attackAnim = attackAnimation;
            fallAnim = fallAnimation;
            standAnim = standAnimation;
            stepBackAnim = stepBackAnimation;
            seenEnemy = false;
            neverGiveUp = false;

            SetPatrol();
            tile.CurrentAnimation.CurFrame = Gus.NextInt(0, tile.CurrentAnimation.NumFrames - 1);
        }

        public override void SetVariables()
        {
            // The file lists values in this order: sight, attack distance, patrol limit, patrol
            // speed and step-back limit. The speed is parsed with invariant culture and gets a
            // random offset in steps of 0.045; for example, a roll of 2 adds 0.09.
            List<string> variables = StringHelper.GetVariables(varPath);
            sight = System.Convert.ToInt32(variables[0]);
            attackDistance = System.Convert.ToInt32(variables[1]);
            patrolLimit = System.Convert.ToInt32(variables[2]);
            patrolSpeed = float.Parse(variables[3], CultureInfo.InvariantCulture.NumberFormat);
            patrolSpeed += Gus.NextInt(-4, 8) * 0.045f;
            stepBackLimit = System.Convert.ToInt32(variables[4]);

            patrolDistance = Gus.NextInt(0, patrolLimit);
        }

        public override void ResetAI()
        {
            if (character.IsDead)
                return;

            // && binds before ||, so an inactive enemy always charges, while an active one charges
            // only if neverGiveUp is set and it was not patrolling.
            if (neverGiveUp && state != PatrolStates.Patrol || !character.IsActive)
            {
                seenEnemy = true;
                SetCharge();
            }
            else
                SetPatrol();
        }

        protected virtual void CheckSeenEnemy()
        {
            if (!seenEnemy && character.isFacingHero)
            {
                // The hero counts as seen once the enemy faces it within sight horizontally;
                // vertical distance is not checked here.
                if (Math.Abs(character.DirFromHero.X) < sight)
                    seenEnemy = true;
            }
        }

        public override void Update()
        {
            // Both checks run before the handler, so walkCheck and seenEnemy are current when it
            // runs.
            CheckWalkLedge();
            CheckSeenEnemy();
            switch (state)
            {
                case PatrolStates.Patrol:
                    HandlePatrol();
                    break;
                case PatrolStates.Attack:
                    HandleAttack();
                    break;
                case PatrolStates.FallDown:
                    HandleFallDown();
                    break;
                case PatrolStates.Charge:
                    HandleCharge();
                    break;
                case PatrolStates.StepBack:
                    HandleStepBack();
                    break;
                default:
                    break;
            }
        }

        protected override void CheckWalkLedge()
        {
            // Stepping back moves away from the facing side, so the probe sits 4 units behind the
            // body at foot level, and walkCheck is true when the probe touches ground.
            if (state == PatrolStates.StepBack)
            {
                float delta = 4f;
                float x2 = character.Rect.MainRect.X - walkCheckMask.Width - delta;
                walkCheckMask.X = character.FaceRight ? x2 : character.Rect.MainRect.X2 + delta;
                walkCheckMask.Y = character.Rect.MainRect.Y2;
                walkCheck = character.Terrain.IsCollidingWithRest(walkCheckMask) != null;
            }
            else
                base.CheckWalkLedge();
        }

        protected virtual void SetStepBack()
        {
            state = PatrolStates.StepBack;
            tile.SetAnimation((character.DirFromHero.X > 0f) ? stepBackAnim + 1 : stepBackAnim);
            tile.CurrentAnimation.AnimCounter = Gus.NextInt(0, tile.CurrentFrame.AnimLength);

            // The count starts partway, so the step back is shorter than stepBackLimit; integer
            // division makes 101 give an upper bound of 50. The ledge check then updates walkCheck
            // before the first HandleStepBack.
            patrolDistance = Gus.NextInt(0, stepBackLimit / 2);
            CheckWalkLedge();
        }

        protected virtual void HandleStepBack()
        {
            float delta = timeDelta * patrolSpeed * (faceRight ? -1 : 1);
            // Distance is counted before the movement is cancelled, so a blocked step back still
            // ends on time. Example, facing left, with WalkDir.X nonzero, stepBackLimit 100,
            // patrolSpeed 2, timeDelta 1 and a start of 30: the limit is exceeded after 36 frames.
            if (WalkDir.X != 0)
                patrolDistance += delta;

            if (!walkCheck || character.Collision.Hill)
                delta = 0;

            Pos += delta * WalkDir;

            if (Math.Abs(patrolDistance) > stepBackLimit)
            {
                patrolDistance = 0f;
                // If no hero has been seen, the enemy stays in StepBack and starts counting again.
                if (seenEnemy)
                    SetCharge();
            }
        }

        protected virtual void SetCharge()
        {
            state = PatrolStates.Charge;
            tile.SetAnimation((character.DirFromHero.X > 0f) ? patrolAnim + 1 : patrolAnim);
            CheckWalkLedge();
        }

        protected virtual void HandleCharge()
        {
            // An enemy turned away from the hero steps back instead of charging.
            if (!character.isFacingHero)
            {
                SetStepBack();
                return;
            }

            // The charge moves at 1.5 times the patrol speed, and the animation advances an extra
            // 10 per time unit.
            float delta = patrolSpeed * timeDelta;
            delta *= 1.5f;
            tile.CurrentAnimation.AnimCounter += timeDelta * 10f;

            // A ledge ahead while on the ground ends the charge.
            if (!walkCheck && !character.isAirborne)
            {
                SetPatrol();
                return;
            }

            Pos += WalkDir * (faceRight ? delta : -delta);

            // In the air the enemy keeps moving but cannot start an attack.
            if (character.isAirborne)
                return;

            bool wallCollision = false;

            if ((faceRight && character.Collision.Right || !faceRight && character.Collision.Left))
                wallCollision = true;


            // The enemy attacks when within attackDistance, or when a wall blocks its facing side.
            if (character.HorizontalDistanceFromHero < attackDistance || wallCollision)
                SetAttack();
        }

        protected virtual void SetPatrol()
        {
            state = PatrolStates.Patrol;
            // A random starting distance staggers where each enemy first turns.
            patrolDistance = Gus.NextInt(0, patrolLimit);

            character.SetAnimation(patrolAnim);
        }

        protected virtual void SetAttack()
        {
            if (objectLayer.HerosDead)
                return;

            state = PatrolStates.Attack;
            character.SetAnimation(attackAnim);
        }


        protected void SetFallDown()
        {
            state = PatrolStates.FallDown;
            character.SetAnimation(fallAnim);
        }

        protected virtual bool ChargeCheck()
        {
            if (objectLayer.HerosDead)
                return false;

            // A charge needs a living hero within sight horizontally and less than 64 units away
            // vertically, plus ground ahead.
            if (character.WithinHorizontalDistanceFromHero(sight) && Math.Abs(character.DirFromHero.Y) < 64f && walkCheck)
            {
                SetCharge();
                return true;
            }
            return false;
        }

        protected virtual void HandlePatrol()
        {
            if (ChargeCheck())
                return;

            if (Math.Abs(patrolDistance) > patrolLimit || !walkCheck)
            {
                int curFrame = tile.CurrentAnimation.CurFrame;
                float animCounter = tile.CurrentAnimation.AnimCounter;
                // The enemy turns by switching to the other animation of the pair while keeping
                // the frame and counter, so the walk cycle does not restart.
                character.Tile.CurAnim += faceRight ? -1 : 1;
                tile.CurrentAnimation.CurFrame = curFrame;
                tile.CurrentAnimation.AnimCounter = animCounter;
                patrolDistance = 0f;
            }

            float delta = timeDelta * patrolSpeed * (faceRight ? 1 : -1);

            Pos += delta * WalkDir;

            // Distance, signed by facing, accumulates only while there is a walk direction.
            if (WalkDir != Vector2.Zero)
                patrolDistance += delta;
        }

        protected virtual void HandleAttack()
        {
            // The attack ends when its animation finishes, and the enemy then steps back.
            if (character.Tile.CurrentAnimation.Finished)
            {
                character.FinishAttack();
                SetStepBack();
            }
        }

        protected void HandleFallDown()
        {
        }
    }
}
