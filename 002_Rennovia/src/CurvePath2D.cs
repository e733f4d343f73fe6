/*
 * Builds a 2D path from two XNA Curves, one for X and one for Y, both keyed by the same parameter
 * t. Each AddPoint adds a key to both curves and then recomputes the tangents of every key, and
 * GetPointOnCurve evaluates both curves at one t to form the point.
 */
using System;
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public class CurvePath2D
    {
        Curve curveX;
        Curve curveY;

        public CurvePath2D()
        {
            curveX = new Curve();
            curveY = new Curve();
        }

        public void AddPoint(Vector2 position, float t)
        {
            curveX.Keys.Add(new CurveKey(t, position.X));
            curveY.Keys.Add(new CurveKey(t, position.Y));

            SetTangents();
        }

        public void SetTangents()
        {
            for (int i = 0; i < curveX.Keys.Count; i++)
            {
                CurveKey prev, next, cur;
                int prevpoint, nextpoint;
                // The first key and the last key use themselves in place of the missing neighbour.
                // With a single key, prev, cur and next are the same key, so dv is 0 and the flat
                // branch returns before any division by dt.
                prevpoint = i - 1;
                if (prevpoint < 0)
                    prevpoint = i;
                nextpoint = i + 1;
                if (nextpoint == curveX.Keys.Count)
                    nextpoint = i;
                prev = curveX.Keys[prevpoint];
                next = curveX.Keys[nextpoint];
                cur = curveX.Keys[i];
                SetCurveKeyTangent(ref prev, ref cur, ref next);
                curveX.Keys[i] = cur;
                prev = curveY.Keys[prevpoint];
                next = curveY.Keys[nextpoint];
                cur = curveY.Keys[i];
                SetCurveKeyTangent(ref prev, ref cur, ref next);
                curveY.Keys[i] = cur;
            }
        }

        /// <summary>
        /// Sets Hermite tangents from the slope between the two neighbours, split by how far each
        /// side reaches. Example: prev (t 0, v 0), cur (t 1, v 5), next (t 3, v 10) give dt 3 and
        /// dv 10, so TangentIn is 10 × 1 / 3 ≈ 3.33 and TangentOut is 10 × 2 / 3 ≈ 6.67.
        /// </summary>
        private static void SetCurveKeyTangent(ref CurveKey prev, ref CurveKey cur, ref CurveKey next)
        {
            float dt = next.Position - prev.Position;
            float dv = next.Value - prev.Value;

            if (Math.Abs(dv) < float.Epsilon)
            {
                //Value's not changing, just do a flat hermite
                cur.TangentIn = 0;
                cur.TangentOut = 0;
                return;
            }

            cur.TangentIn = dv * (cur.Position - prev.Position) / dt;
            cur.TangentOut = dv * (next.Position - cur.Position) / dt;
        }

        public Vector2 GetPointOnCurve(float time)
        {
            return new Vector2() { X=curveX.Evaluate(time), Y=curveY.Evaluate(time)}; 
        }
    }
}
