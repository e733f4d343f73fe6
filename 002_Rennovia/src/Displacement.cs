/*
 * Holds a speed that changes by Acceleration on each update and is clamped at Limit. Negative
 * acceleration treats Limit as a floor; otherwise Limit is a ceiling.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public struct Displacement
    {
        public float Speed;
        public float Start;
        public float Acceleration;
        public float Limit;

        public Vector3 Direction;

        public bool Negative
        {
            get { return Acceleration < 0; }
        }

        /// <summary>
        /// Example: Speed 0, Acceleration 2, Limit 5 and frametime 1 give 2, then 4, then 5 after
        /// clamping; Reset goes back to Start.
        /// </summary>
        public void Update(float frametime)
        {
            Speed += Acceleration * frametime;
            if (Negative)
            {
                if (Speed < Limit)
                    Speed = Limit;
            }
            else
            {
                if (Speed > Limit)
                    Speed = Limit;
            }
        }

        public void Reset()
        {
            Speed = Start;
        }
    }
}
