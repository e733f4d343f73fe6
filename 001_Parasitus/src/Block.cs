/*
 * Tracks a hero's guard. Update turns blocking on and off from the block control each frame, and
 * refills the guard meter while the hero is not blocking. TryBlock decides whether an incoming hit
 * is absorbed. A blocked hit adds its strength to blockCounter, and a hit that fills the counter
 * to blockLimit gets through. A successful frontal block starts a knockback, which HandlePushBack
 * plays out over the following frames.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class Block
    {
        BasicHero hero;

        protected int blockLimit;
        protected int blockAnim;
        protected float blockCounter;
        protected float pushBackSpeed;
        protected bool isBlocking;
        protected bool isPushedBack;
        protected bool perfectBlock;

        public bool IsBlocking
        {
            get { return isBlocking; }
        }

        public bool IsPushedBack
        {
            get { return isPushedBack; }
        }

        public float BlockCounter
        {
            get { return blockCounter; }
        }

        public int BlockLimit
        {
            get { return blockLimit; }
        }

        protected float timeDelta
        {
            get { return hero.ObjectLayer.TimeDelta; }
        }

        public Block(BasicHero ownerHero, int blockAnimation)
        {
            hero = ownerHero;
            blockAnim = blockAnimation;
            blockCounter = 0f;
            blockLimit = 20;
        }

        public bool TryBlock(Vector2 attackPos, float attackStrength)
        {
            if (!isBlocking)
                return false;

            // A hit in the second-to-last frame of the unfinished block animation is absorbed with
            // no knockback, and the meter is emptied.
            if (hero.Tile.CurrentAnimation.CurFrame == hero.Tile.CurrentAnimation.NumFrames - 2 && !hero.Tile.CurrentAnimation.Finished)
            {
                blockCounter = 0f;
                SoundEngine.PlaySound("swordblock");
                return true;
            }

            // Outside that window, the block animation must have finished before frontal hits are
            // absorbed.
            if (!hero.Tile.CurrentAnimation.Finished)
                return false;

            //check if they are facing the correct way to block
            Vector2 dist = attackPos - hero.CentrePos;
            // A hit is absorbed only when it comes from the side the hero faces; a hit from
            // behind, or with dist.X exactly 0, returns false.
            if (dist.X < 0f && !hero.FaceRight || dist.X > 0f && hero.FaceRight)
            {
                blockCounter += attackStrength;
                // Example: limit 20, counter 15, strength 6 gives 21, so the counter is pinned at
                // 20 and the hit gets through.
                if (blockCounter >= blockLimit)
                {
                    blockCounter = blockLimit;
                    return false;
                }

                SoundEngine.PlaySound("swordblock");
                PushBack(attackStrength);
                return true;
            }

            return false;
        }

        public void PushBack(float attackStrength)
        {
            if (isPushedBack)
                return;

            isPushedBack = true;
            // The knockback speed points away from the facing direction, and a hit during an
            // active knockback does not restart it.
            pushBackSpeed = hero.FaceRight ? -attackStrength : attackStrength;
        }

        protected void HandlePushBack()
        {
            if (!isPushedBack)
                return;

            float delta = (timeDelta * 0.5f);
            delta *= hero.FaceRight ? 1 : -1;

            // The move uses the speed from before this frame's decay. Example, facing right,
            // strength 4, timeDelta 1: speed goes -4, -3.5 ... 0, and the knockback ends on the
            // ninth frame, when the speed turns positive.
            hero.PosX += pushBackSpeed * timeDelta;
            pushBackSpeed += delta;

            if (pushBackSpeed < 0f && !hero.FaceRight || pushBackSpeed > 0f && hero.FaceRight)
                isPushedBack = false;
        }

        public void Update()
        {
            HandlePushBack();

            if (hero.Controls["block", true] && !hero.IsAttacking && !hero.States.Contains(4) && !hero.Controls["SecondAlternateFire", true] &&
                !hero.Controls["Fire", true] && !hero.IsFlipping)
            {
                // Holding block while already blocking returns here, so the meter does not refill
                // during a held block.
                if (hero.isAirborne || hero.IsTakingDamage || hero.IsDead || isBlocking)
                    return;

                hero.States.Clear();
                isBlocking = true;
                hero.SetAnimation(blockAnim);
            }
            else
            {
                isBlocking = false;
                RegenerateBlock();
            }
        }

        public void RegenerateBlock()
        {
            float delta = timeDelta * 0.025f;
            if (blockCounter > 0f)
                blockCounter -= delta;
            else
                blockCounter = 0f;
        }
    }
}
