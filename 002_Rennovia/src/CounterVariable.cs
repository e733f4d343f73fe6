using System.Collections.Generic;
using System.Globalization;

namespace Rennovia
{
    /// <summary>
    /// A value that runs from Speed towards TargetSpeed by Accel each Update, no further than Limit.
    /// Inverse counters start at TargetSpeed and run back down to the starting speed.
    /// </summary>
    public class CounterVariable
    {
        protected float startSpeed;

        public float Speed { get; set; }
        public float TargetSpeed { get; protected set; }
        public float Accel { get; protected set; }
        public float Limit { get; set; }
        public bool Inverse { get; set; }

        /// <summary>
        /// Also resets Limit to targetSpeed and sets Speed. Set Inverse first, since Reset reads
        /// it.
        /// </summary>
        public void SetVariables(float speed, float targetSpeed, float accel)
        {
            startSpeed = speed;
            TargetSpeed = targetSpeed;
            Accel = accel;
            Limit = targetSpeed;
            Reset();
        }

        /// <summary>
        /// Reads the lines speed:, targetspeed: and accel:, in that order
        /// </summary>
        public void SetVariablesFromFile(string path)
        {
            List<string> vars = StringHelper.GetVariables(path);
            // The file must give at least three values. They are parsed with the invariant
            // culture, so the decimal separator is always '.'.
            SetVariables(float.Parse(vars[0], CultureInfo.InvariantCulture), float.Parse(vars[1], CultureInfo.InvariantCulture),
                float.Parse(vars[2], CultureInfo.InvariantCulture));
        }

        public void Reset()
        {
            Speed = Inverse ? TargetSpeed : startSpeed;
        }

        public void Update()
        {
            // Inverse counters fall by Accel and stop at the starting speed; Limit is ignored.
            if (Inverse)
            {
                Speed -= Accel;
                if (Speed < startSpeed)
                    Speed = startSpeed;
            }
            else
            {
                Speed += Accel;
                // Limit can be lowered after SetVariables to cap the counter below TargetSpeed.
                if (Speed > Limit)
                    Speed = Limit;
            }
        }
    }
}
