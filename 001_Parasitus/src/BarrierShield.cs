/*
 * Keeps a ring of four particle balls circling the owner hero. Each hit on the shield puts out one
 * ball, and the shield switches itself off once no ball is lit. Activate lights every ball.
 * Update, called each frame, advances a shared angle counter and places each lit ball on a circle
 * around the owner's centre, spaced by its list index. TakeHit removes one ball and then ignores
 * further hits until a cooldown, counted in the object layer's time delta, has passed.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Parasitus
{
    /// <summary>
    /// Handles balls and the barrier itself
    /// </summary>
    public class BarrierShield
    {
        /// <summary>
        /// Cooldown length, in accumulated TimeDelta units, during which further hits are ignored
        /// after a ball is removed.
        /// </summary>
        protected const float hitLimit = 50;

        List<Barrierball> balls;

        private BasicHero owner;

        protected bool isActive;
        protected bool receivingHit;

        protected float counter;
        protected float hitCounter;

        public bool IsActive
        {
            get { return isActive; }
        }

        protected Rennovia.ObjectLayer objectLayer
        {
            get { return owner.ObjectLayer; }
        }

        /// <summary>
        /// Orbit radius on each axis: a unit sine/cosine offset is scaled by 32, so the balls sit
        /// 32 units from the owner's centre.
        /// </summary>
        protected Vector2 dist = new Vector2(32);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ownerCharacter">owner hero</param>
        public BarrierShield(BasicHero ownerCharacter)
        {
            owner = ownerCharacter;
            balls = new List<Barrierball>();
            isActive = false;
            receivingHit = false;

            // Each ball registers its own particle layer through objectLayer, which reads owner,
            // so owner has to be assigned before this loop.
            int numBalls = 4;
            for (int i = 0; i < numBalls; i++)
            {
                balls.Add(new Barrierball(objectLayer));
            }
        }


        public void Dispose()
        {
            for (int i = 0; i < balls.Count; i++)
            {
                balls[i].Dispose();
            }
        }


        /// <summary>
        /// Activates shield of balls
        /// </summary>
        public void Activate()
        {
            isActive = true;
            counter = 0;

            foreach (Barrierball b in balls)
            {
                b.Activate();
            }
        }


        /// <summary>
        /// Deactivates the shield
        /// </summary>
        public void Deactivate()
        {
            isActive = false;
        }


        /// <summary>
        /// Someone hit the shield? Blow it up!
        /// </summary>
        public void TakeHit()
        {
            // While the cooldown runs, hits are absorbed without costing a ball.
            if (receivingHit)
            {
                return;
            }

            // Only the first lit ball in list order is removed. If no ball is lit, nothing happens
            // and no cooldown starts.
            foreach (Barrierball b in balls)
            {
                if (b.IsActive)
                {
                    b.Deactivate();
                    receivingHit = true;
                    return;
                }
            }
        }


        /// <summary>
        /// Update
        /// </summary>
        public void Update()
        {
            if (!isActive)
            {
                return;
            }

            // The cooldown only counts down while the shield is active, because Update returns
            // early otherwise.
            if (receivingHit)
            {
                hitCounter += objectLayer.TimeDelta;
                if (hitCounter > hitLimit)
                {
                    hitCounter = 0;
                    receivingHit = false;
                }
            }

            // Update position of shields
            bool active = false;
            int count = 0;
            counter += objectLayer.TimeDelta * 0.1f;

            // Angular spacing between ball slots: with four balls this is a quarter turn, about
            // 1.571 radians.
            float dis = MathHelper.TwoPi / balls.Count;

            foreach (Barrierball b in balls)
            {
                count++;
                if (b.IsActive)
                {
                    active = true;
                    
                    b.Pos = owner.CentrePos;

                    // count starts at 1, so ball i sits at angle counter + dis*(i+1). Unlit balls
                    // still advance count, so the surviving balls keep their own slots instead of
                    // spreading out again.
                    double dev = (counter + dis * count);
                    b.Pos += dist * new Vector2((float)Math.Sin(dev), (float)Math.Cos(dev));
                }
            }

            // If no balls active, deactivate shield
            if (!active && !receivingHit)
            {
                Deactivate();
            }
        }
    }
}
