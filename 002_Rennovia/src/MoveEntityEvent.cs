/*
 * Moves an entity in a straight line from a base point toward a destination, stepping it by a
 * CounterVariable speed on each Update. On arrival it activates its destination events with the
 * entity's position string. It then does one of three things: swaps base and destination to bounce
 * back, deactivates, or snaps back to base to repeat, and in both non-final cases resets the
 * speed. Flags can measure arrival along one axis only and can zero an axis of velocity once the
 * speed reaches its limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Rennovia
{
    /// <summary>
    /// Move a Concrete Entity from one place to another
    /// An event that moves a concrete entity, such as a
    /// platform, from one point (base) to another (dest).
    /// The entity can also contain events that it will fire
    /// upon reaching its dest, it can also have params passed
    /// to it, reverse directions upon reaching dest, all that good stuff.
    /// </summary>
    public class MoveEntityEvent : Event
    {
        protected Vector2 basePos;
        protected Vector2 destPos;
        protected Vector2 dir;
        protected CounterVariable speed;
        protected bool reverse;
        protected bool finishDest;

        public bool statXSpeed;
        public bool statYSpeed;

        public bool negateXDest;
        public bool negateYDest;

        protected Entity2D entity;
        protected List<Event> onDestEvents;

        public MoveEntityEvent(ObjectLayer objectLayer, string eventName, string eventParams, Entity2D affectedEntity, Vector2 basePosition, Vector2 destPosition, CounterVariable moveSpeed,
            bool reverseOnDest, bool finishOnDest)
            :base(objectLayer, eventName)
        {
            basePos = basePosition;
            destPos = destPosition;
            speed = moveSpeed;
            reverse = reverseOnDest;
            finishDest = finishOnDest;
            affectedEntity.Pos = basePosition;
            entity = affectedEntity;

            SetDirection();
            onDestEvents = new List<Event>();
        }

        //Lazy, but easy
        public MoveEntityEvent(ObjectLayer objectLayer, string eventName, string eventParams, Entity2D affectedEntity, Vector2 basePosition, Vector2 destPosition, float objSpeed,
            bool reverseOnDest, bool finishOnDest)
            : base(objectLayer, eventName)
        {
            // Gives all three CounterVariable settings the same value objSpeed.
            speed = new CounterVariable();
            speed.SetVariables(objSpeed, objSpeed, objSpeed);


            basePos = basePosition;
            destPos = destPosition;
            reverse = reverseOnDest;
            finishDest = finishOnDest;
            affectedEntity.Pos = basePosition;
            entity = affectedEntity;

            SetDirection();
            onDestEvents = new List<Event>();
        }

        public void AddOnDestinationEvent(Event e)
        {
            // Registers the event with the owning layer as well as keeping it in the local list.
            owner.AddEvent(e);
            onDestEvents.Add(e);
        }

        public void SetDirection()
        {
            // If base equals destination the difference is zero, and Normalize yields NaN
            // components.
            dir = Vector2.Normalize(destPos - basePos);
        }

        public void ResetToRandomPos()
        {
            // r.Next(1, 20) returns 1 to 19, so the entity lands 10 to 190 units from base along
            // dir, in steps of 10.
            Random r = new Random(TimeHelper.GetRandTicks);
            int randStart;
            randStart = r.Next(1, 20);

            entity.Pos = basePos + (dir * randStart * 10);        
        }

        public override void Update()
        {
            // An entity that is a Layer with TimeMultiplier 0 counts as paused and is not moved.
            if (!isActive)
                return;

            //Pause check
            if (entity is Layer && ((Layer)entity).TimeMultiplier == 0.0f)
                return;

            speed.Update();

            // negateXDest compares only Y and negateYDest only X. For example, entity (5, 40),
            // destination (100, 50) and negateXDest give a distance of 10.
            float distance =  0.0f;

            //axis lock hackfix
            if(negateXDest)
                distance = Math.Abs(entity.PosY - destPos.Y);
            else if (negateYDest)
                distance = Math.Abs(entity.PosX - destPos.X);
            else
                distance = Vector2.Distance(entity.Pos, destPos);

            // Arrival is a remaining gap within TargetSpeed, so a step never has to land exactly
            // on destPos. For example, a gap of 3 with TargetSpeed 4 counts as arrived.
            if (distance <= speed.TargetSpeed)
            {
                foreach (Event e in onDestEvents)
                    e.Activate(entity.Pos.ToString());

                if (reverse)
                {
                    // Snaps to the destination, then swaps the ends so the direction reverses.
                    entity.Pos = destPos;
                    destPos = basePos;
                    basePos = entity.Pos;
                    SetDirection();
                }
                else
                {
                    // finishDest stops before the final move; otherwise the entity jumps back to
                    // base and travels the same way again.
                    if (finishDest)
                    { isActive = false; return; }
                    else
                    entity.Pos = basePos;
                }

                speed.Reset();
            }

            {
                // Runs on every active frame, including the arrival frame after the snap. The axis
                // zeroing applies only while Speed equals Limit exactly.
                Vector2 vel = speed.Speed * dir;
                if (speed.Speed == speed.Limit)
                {
                    if (statXSpeed)
                        vel.X = 0;

                    if (statYSpeed)
                        vel.Y = 0;
                }
                entity.Pos += vel;
            }
        }
    }
}
