/*
 * Static maths helpers for a 2D game built on XNA types: linear tweening, polygon and rectangle
 * overlap tests, push-out vectors between terrain shapes, bounding boxes and corner lists,
 * rotations in degrees, screen picking and projection, parsing of whitespace-separated vectors,
 * and per-pixel tests against textured tiles. No member keeps state, so calls can come in any
 * order. Polygon checks follow two paths. The Vector3 array overload of IsColliding tries each
 * edge normal as a separating axis through IntervalIntersect and GetInterval. The list overloads,
 * including the Rectangle one via VertsFromRect, go through IsColliding2, which tests segment
 * crossings with GetIntersectionPoint2D and falls back to PointInPolygon. The FindProjection
 * overloads reduce terrain to RectangleF push-outs, and the pixel tests move points or polygons
 * into a tile's local space, offset by TexCoord into the texture data, reusing VertsFromRectF and
 * IsColliding2 for each opaque texel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    /// <summary>
    /// This class contains various functions that can be used for maths
    /// in our game. Tweening or collision detection can be done with this class
    /// </summary>
    public class MathFunctions
    {
        public enum Adjustment
        {
            Left,
            Right,
            Top,
            Bottom,
            None
        }

        /// <summary>
        /// TweenValue will get the current value of a particular Tween value
        /// </summary>
        /// <param name="lowValue">Low value of tween</param>
        /// <param name="highValue">High value of tween</param>
        /// <param name="percentage">Percentage of tween we are currently at</param>
        /// <returns></returns>
        public static float TweenValue(float lowValue, float highValue, float percentage)
        {
            float cur;
            float range, dist;

            // Linear interpolation: the result is lowValue plus percentage times the span, so
            // percentage 0 gives lowValue and 1 gives highValue. Nothing clamps percentage: 10 to
            // 20 at 0.25 gives 12.5, 1.5 extrapolates to 25, and a negative percentage goes below
            // lowValue.
            cur = lowValue;

            // range is negative when highValue is below lowValue, and the same formula still moves
            // from lowValue toward highValue.
            range = highValue - lowValue;
            
            dist = percentage * range;

            cur += dist;

            return cur;
        }

        /// <summary>
        /// TweenVector2 will set the current value of an interpolated vector2 between
        /// high and low values
        /// </summary>
        /// <param name="lowValue"></param>
        /// <param name="highValue"></param>
        /// <param name="percentage"></param>
        /// <returns></returns>
        public static Vector2 TweenVector2(Vector2 lowValue, Vector2 highValue, float percentage)
        {
            Vector2 cur;
            Vector2 range, dist;

            // Same interpolation as TweenValue, applied to X and Y independently: (0,0) to (10,20)
            // at 0.5 gives (5,10).
            cur = lowValue;

            range = highValue - lowValue;

            dist = percentage * range;

            cur += dist;
            
            return cur;
        }

        public static Vector3 TweenVector3(Vector3 lowValue, Vector3 highValue, float percentage)
        {
            Vector3 cur;
            Vector3 range, dist;

            // Componentwise interpolation over X, Y and Z with no clamping of percentage, as in
            // TweenValue.
            cur = lowValue;

            range = highValue - lowValue;

            dist = percentage * range;

            cur += dist;

            return cur;
        }

        
        public static Vector4 TweenVector4(Vector4 lowValue, Vector4 highValue, float percentage)
        {
            Vector4 cur;
            Vector4 range, dist;

            // Componentwise interpolation over all four components: (0,0,0,1) to (1,1,1,1) at 0.5
            // gives (0.5,0.5,0.5,1).
            cur = lowValue;

            range = highValue - lowValue;

            dist = percentage * range;

            cur += dist;

            return cur;
        }

        /// <summary>
        /// Returns the unit normal of triangle V1, V2, V3 as the cross product of the edges V1 to
        /// V2 and V1 to V3. The ref parameters are only read. Swapping V2 and V3 reverses the
        /// winding and flips the normal.
        /// </summary>
        protected static Vector3 GetTriangleNormal(ref Vector3 V1,
                                                   ref Vector3 V2,
                                                   ref Vector3 V3)
        {
            Vector3 Edge1 = Vector3.Subtract(V2, V1);
            Vector3 Edge2 = Vector3.Subtract(V3, V1);
            Vector3 Normal = Vector3.Cross(Edge1, Edge2);
            Vector3.Normalize(ref Normal, out Normal);
            return Normal;
        }

        /// <summary>
        /// Projects the first NumVerts vertices onto Axis and reports the smallest and largest dot
        /// products, the shape's shadow on that axis. Verts must hold at least one element because
        /// Verts[0] seeds both bounds; a NumVerts below 1 leaves both bounds at that first
        /// projection. Axis need not be unit length: a longer axis scales every projection equally,
        /// and IntervalIntersect compares both shapes on the same axis.
        /// </summary>
        protected static void GetInterval(Vector3[] Verts,
                                          int NumVerts,
                                          Vector3 Axis,
                                          ref float Min,
                                          ref float Max)
        {
            Min = Max = Vector3.Dot(Verts[0], Axis);

            for (int i = 1; i < NumVerts; i++)
            {
                float Projection = Vector3.Dot(Verts[i], Axis);
                // The else-if is enough because Min never exceeds Max, so a projection cannot be
                // both below Min and above Max.
                if (Projection < Min)
                {
                    Min = Projection;
                }
                else if (Projection > Max)
                {
                    Max = Projection;
                }
            }
        }


        /// <summary>
        /// 2D counterpart of GetInterval over a list. NumVerts lets a caller project only a leading
        /// part of the list, and the list must not be empty.
        /// </summary>
        protected static void GetInterval2D(List<Vector2> Verts,
                                            int NumVerts,
                                            Vector2 Axis,
                                            ref float Min,
                                            ref float Max)
        {
            Min = Max = Vector2.Dot(Verts[0], Axis);

            for (int i = 1; i < NumVerts; i++)
            {
                float Projection = Vector2.Dot(Verts[i], Axis);
                if (Projection < Min)
                {
                    Min = Projection;
                }
                else if (Projection > Max)
                {
                    Max = Projection;
                }
            }
        }

        /// <summary>
        /// Separating-axis test on a single axis. A's interval is shifted by the projection of
        /// Offset, so A is compared as if moved by Offset. Example: A projects to [0,2], B to [3,5]
        /// and Offset to 1. A becomes [1,3], d0 = 1 - 5 = -4 and d1 = 3 - 3 = 0; neither is
        /// positive, so the result is true.
        /// </summary>
        protected static bool IntervalIntersect(Vector3[] A, int ANum, Vector3[] B, int BNum,
                                     Vector3 Axis, Vector3 Offset)
        {
            float AMin = 0, AMax = 0, BMin = 0, BMax = 0;
            GetInterval(A, ANum, Axis, ref AMin, ref AMax);
            GetInterval(B, BNum, Axis, ref BMin, ref BMax);

            float Projection = Vector3.Dot(Offset, Axis);
            AMin += Projection;
            AMax += Projection;
            // d0 > 0 means A starts after B ends, and d1 > 0 means B starts after A ends. Touching
            // intervals give 0 and still count as overlapping.
            float d0 = AMin - BMax, d1 = BMin - AMax;
            if (d0 > (float)0.0f || d1 > (float)0.0f)
                return false;
            return true;
        }

        /// <summary>
        /// Same overlap test as IntervalIntersect without an offset: both vertex lists are taken as
        /// already sharing one space.
        /// </summary>
        protected static bool IntervalIntersect2D(List<Vector2> A, int ANum, List<Vector2> B, int BNum,
                             Vector2 Axis)
        {
            float AMin = 0, AMax = 0, BMin = 0, BMax = 0;
            GetInterval2D(A, ANum, Axis, ref AMin, ref AMax);
            GetInterval2D(B, BNum, Axis, ref BMin, ref BMax);

            float d0 = AMin - BMax, d1 = BMin - AMax;
            if (d0 > (float)0.0f || d1 > (float)0.0f)
                return false;
            return true;
        }

        /// <summary>
        /// Axis-aligned overlap test with strict comparisons, so rectangles that only share an edge
        /// still count as colliding. For example, (0,0,10,10) and (10,0,5,5) pass every check
        /// because 0 + 10 &lt; 10 is false.
        /// </summary>
        protected static bool checkNormCollision(Rectangle rect1, Rectangle rect2)
        {
            if (rect1.X + rect1.Width < rect2.X)
                return false;
            if (rect1.X > rect2.X + rect2.Width)
                return false;
            if (rect1.Y + rect1.Height < rect2.Y)
                return false;
            if (rect1.Y > rect2.Y + rect2.Height)
                return false;

            return true;
        }

        protected static bool checkRotCollision(Rectangle rect1, Rectangle rect2)
        {
           

            return false;
        }

        /// <summary>
        /// FindProjection finds how much one rectangle must move to no longer
        /// collide with another
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Vector2 FindProjection(RectangleTerrain a, TerrainObject b)
        {
            // Only a RectangleTerrain b is handled, by comparing the two MainRect values. Any
            // other TerrainObject gets a zero vector, meaning no push.
            if (b is RectangleTerrain)
            {
                return FindProjection(a.MainRect, ((RectangleTerrain)b).MainRect);
            }

            return Vector2.Zero;
        }


        public static Vector2 FindProjection(RectangleTerrain a, TriangleTerrain b)
        {
            // The slope test applies only while a's CentreX lies within b's X to X2 span. Outside
            // that span the result is zero, with no box projection either.
            if (a.MainRect.CentreX > b.MainRect.X2 ||
                a.MainRect.CentreX < b.MainRect.X)
                return Vector2.Zero;

            Vector2 nProjection = Vector2.Zero;

            // Push-out as if b were a full box. It is the fallback when the slope push is longer.
            Vector2 rProjection = FindProjection(a.MainRect, b.MainRect);

            float v = 0, m = 0;

            switch (b.Orientation)
            {
                case Orientation.BottomRight:
                    // m is the slope height at a's CentreX: the horizontal distance from b.X times
                    // -Gradient.Y, added to b.Y2. v = m - a.Y2 is the vertical push that brings
                    // a's Y2 to that height. Example: b.X 0, b.Y2 100, Gradient.Y 0.5, a.CentreX
                    // 20 and a.Y2 95 give m = 100 - 10 = 90 and v = -5, a push of (0,-5).
                    m = a.MainRect.CentreX - b.MainRect.X;

                    m *= -b.Gradient.Y;

                    m += b.MainRect.Y2;

                    v = a.MainRect.Y2 - m;

                    v *= -1;     

                    nProjection = new Vector2((0), v);

                    break;

                case Orientation.BottomLeft:
                    // Mirror of the BottomRight case: the horizontal distance is measured back
                    // from b.X2, so the height changes with distance from X2 instead of from X.
                    m = b.MainRect.X2 - a.MainRect.CentreX;

                    m *= -b.Gradient.Y;

                    m += b.MainRect.Y2;

                    v = a.MainRect.Y2 - m;

                    v *= -1;                    

                    nProjection = new Vector2((0), v);

                        
                    break;
            }

            // The shorter of the two pushes is returned, with ties going to rProjection. For an
            // orientation the switch does not handle, nProjection stays zero, so the result is
            // zero.
            if (nProjection.Length() < rProjection.Length())
                return nProjection;
            else
                return rProjection;
        }

        /// <summary>
        /// FindProjection finds how much one rectangle must move to no longer
        /// collide with another
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Vector2 FindProjection(RectangleF a, RectangleF b)
        {
            Vector2 distance = b.Centre - a.Centre;

            Vector2 projection = Vector2.Zero;

            // Each axis gets the signed overlap on the side facing b's centre. Example: a with X
            // 0, X2 10 and CentreX 5 against b with X 8, X2 20 and CentreX 14 gives X = 8 - 10 =
            // -2. With a.Y 0 and a.Y2 10 against b.Y 5 and b.Y2 15, and a's CentreY lower than
            // b's, Y = -(10 - 5) = -5.
            if (a.CentreX > b.CentreX)
            {
                //has hit the right side
                projection.X = b.X2 - a.X;
                
            }
            else
            {
                //right side of b to left of a
                projection.X = b.X - a.X2;
            }
            

            // Y follows the same rule on the vertical axis, with the overlap negated in both
            // branches.
            if (a.CentreY > b.CentreY)
            {
                //b is above a, and into a

                //+ve to make it go -ve, since we want the writeable value to be -ve
                projection.Y = -(a.Y - b.Y2);
            }
            else
            {
		        projection.Y = -(a.Y2 - b.Y);
            }
       
            // Only the smaller push survives, so the shape leaves along the shallower axis: in the
            // example |-2| < |-5| clears Y, giving (-2,0). When both magnitudes are equal, neither
            // is cleared and a diagonal push is returned.
            if (Math.Abs(projection.X) > Math.Abs(projection.Y))
                projection.X = 0;
            else if (Math.Abs(projection.Y) > Math.Abs(projection.X))
                projection.Y = 0;

            

            return projection;
        }

        /// <summary>
        /// Performs collision detection on 2 polygons
        /// </summary>
        /// <param name="A">First polygon to check</param>
        /// <param name="B">Second polygon to check</param>
        /// <param name="Offset">Offset of where B is relative to A</param>
        /// <returns></returns>
        public static bool IsColliding(Vector3[] A, Vector3[] B, Vector3 Offset)
        {
            // The two vertex counts must total at most 64, because every edge normal of both
            // polygons is stored in Normals. More than that throws IndexOutOfRangeException.
            const int MaxPoints = 64;

            int ANum = A.Length;
            int BNum = B.Length;

            Vector3[] Normals = new Vector3[MaxPoints];
            int CurNormal = 0;
            // i0 trails i1 by one and starts at the last vertex, so each pass sees one edge,
            // including the closing edge from the last vertex back to the first. The axis is that
            // edge turned 90 degrees in XY, with Z ignored. Any axis on which the projected
            // intervals do not overlap proves separation and ends the test with false. Only edge
            // normals are tried, which settles the question for convex polygons.
            for (int i0 = ANum - 1, i1 = 0; i1 < ANum; i0 = i1++)
            {
                Vector3 P0 = A[i0];
                Vector3 P1 = A[i1];
                Vector3 Edge = P1 - P0;
                Normals[CurNormal] = new Vector3(-Edge.Y, Edge.X, 0);
                if (!IntervalIntersect(A, ANum, B, BNum, Normals[CurNormal], Offset))
                {
                    return false;
                }
                CurNormal++;
            }
            // B's edges supply the remaining candidate axes. True is returned only when no axis
            // from either polygon separates them.
            for (int i0 = BNum - 1, i1 = 0; i1 < BNum; i0 = i1++)
            {
                Vector3 P0 = B[i0];
                Vector3 P1 = B[i1];
                Vector3 Edge = P1 - P0;
                Normals[CurNormal] = new Vector3(-Edge.Y, Edge.X, 0);
                if (!IntervalIntersect(A, ANum, B, BNum, Normals[CurNormal], Offset))
                {
                    return false;
                }
                CurNormal++;
            }
            return true;
        }

        public static bool GetIntersectionPoint2D(Vector2 P1, Vector2 P2,
            Vector2 P3, Vector2 P4, ref Vector2 res)
        {
            // d is the 2D cross product of the two direction vectors. Zero means the lines are
            // parallel or coincide, so there is no single crossing point; the method returns false
            // with res zeroed.
            float d = (P1.X - P2.X) * (P3.Y - P4.Y) - (P1.Y - P2.Y) * (P3.X - P4.X);

            if (d == 0.0f)
            {
                res = Vector2.Zero;
                return false;
            }

            res = Vector2.Zero;
            // Determinant form of the crossing point of the two infinite lines. Example: P1 (0,0),
            // P2 (2,2), P3 (0,2) and P4 (2,0) give d = -8 and res = (1,1).
            res.X = ((P3.X - P4.X) * (P1.X * P2.Y - P1.Y * P2.X) - (P1.X - P2.X) * (P3.X * P4.Y - P3.Y * P4.X)) / d;
            res.Y = ((P3.Y - P4.Y) * (P1.X * P2.Y - P1.Y * P2.X) - (P1.Y - P2.Y) * (P3.X * P4.Y - P3.Y * P4.X)) / d;

            bool outsideLine1Left;
            bool outsideLine2Left;

            bool outsideLine1Top;
            bool outsideLine2Top;

            // The remaining checks confirm that res lies on both segments, not just on the lines:
            // its X must sit within each segment's X range and its Y within each segment's Y
            // range, endpoints included. A segment with equal X values skips its X check and one
            // with equal Y values skips its Y check, so res is not compared against that single
            // coordinate.
            if (P1.X < P2.X)
            {
                outsideLine1Left = P1.X <= res.X && res.X <= P2.X;
            }
            else if (P2.X < P1.X)
            {
                outsideLine1Left = P2.X <= res.X && res.X <= P1.X;
            }
            else
            {
                outsideLine1Left = true;
            }
            if (P3.X < P4.X)
            {
                outsideLine2Left = P3.X <= res.X && res.X <= P4.X;
            }
            else if (P4.X < P3.X)
            {
                outsideLine2Left = P4.X <= res.X && res.X <= P3.X;
            }
            else
            {
                outsideLine2Left = true;
            }

            if (P1.Y < P2.Y)
            {
                outsideLine1Top = P1.Y <= res.Y && res.Y <= P2.Y;
            }
            else if (P2.Y < P1.Y)
            {
                outsideLine1Top = P2.Y <= res.Y && res.Y <= P1.Y;
            }
            else
            {
                outsideLine1Top = true;
            }
            if (P3.Y < P4.Y)
            {
                outsideLine2Top = P3.Y <= res.Y && res.Y <= P4.Y;
            }
            else if (P4.Y < P3.Y)
            {
                outsideLine2Top = P4.Y <= res.Y && res.Y <= P3.Y;
            }
            else
            {
                outsideLine2Top = true;
            }

            // All four range tests must hold. In the example, (1,1) lies within both segments, so
            // the result is true.
            if (outsideLine1Left && outsideLine1Top && outsideLine2Left && outsideLine2Top)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rotates input by 90 degrees: (x, y) becomes (-y, x), so (1,0) gives (0,1).
        /// </summary>
        public static Vector2 Perpendicular(Vector2 input)
        {
            Vector2 result = input;

            // X is written first from result.Y, which still holds input.Y. Y then reads input.X,
            // because result.X has already been replaced.
            result.X = -result.Y;
            result.Y = input.X;

            return result;

        }

        /// <summary>
        /// Distance from P3 to the infinite line through P1 and P2. K is P3's projection parameter
        /// along P1 to P2 and is not clamped, so points beyond either end are measured to the
        /// extended line. Example: P1 (0,0), P2 (4,0) and P3 (2,3) give K = 8 / 16 = 0.5, foot
        /// point (2,0) and distance 3. When P1 equals P2, the squared length is zero and the
        /// division yields NaN.
        /// </summary>
        public static float PointDistanceFromLine(Vector2 P1, Vector2 P2, Vector2 P3)
        {
            
            Vector2 Line = P2 - P1;
            Vector2 U;
            float b;

            // K = (YC - YA)(YB - YA) + (XC - XA)(XB - XA) / |AB|^2

            double val = Math.Pow(Line.Length(), 2);

            val = ((P3.X - P1.X) * (P2.X - P1.X) + (P3.Y - P1.Y) * (P2.Y - P1.Y)) / (float)val;

            b = (float)val;

           

            Vector2 P;

            P = Vector2.Zero;

            // XP = XA + K(XB - XA)
            P.X = b * (P2.X - P1.X) + P1.X;

            // YP = YA + K(YB - YA)
            P.Y = b * (P2.Y - P1.Y) + P1.Y;

            U = P3 - P;

            return U.Length();

        }

        /// <summary>
        /// Forwards to IsColliding2, which tests edge crossings and containment rather than
        /// separating axes, so it does not depend on convexity.
        /// </summary>
        public static bool IsColliding(List<Vector2> A, List<Vector2> B)
        {
            
            return IsColliding2(A, B);
        }

        public static bool IsColliding2(List<Vector2> A, List<Vector2> B)
        {
            int ANum = A.Count;
            int BNum = B.Count;

            // Every edge of A is tested against every edge of B, costing ANum times BNum segment
            // tests. The first crossing, including a touch at an endpoint, returns true.
            for (int i0 = ANum - 1, i1 = 0; i1 < ANum; i0 = i1++)
            {
                Vector2 P0 = A[i0];
                Vector2 P1 = A[i1];
                for (int j0 = BNum - 1, j1 = 0; j1 < BNum; j0 = j1++)
                {
                    Vector2 S0 = B[j0];
                    Vector2 S1 = B[j1];

                    Vector2 intersectionPoint = Vector2.Zero;

                    if (GetIntersectionPoint2D(P0, P1, S0, S1, ref intersectionPoint))                   
                    {
                        return true;                       
                    }
                }
            }

            // With no edges crossing, the polygons are either apart or one lies wholly inside the
            // other, so testing one vertex of each against the other polygon settles the case. If
            // either list is empty, the result is false.
            if (ANum > 0 && BNum > 0 &&
                (PointInPolygon(A[0], B) || PointInPolygon(B[0], A)))
                return true;

            return false;
        }

        /// <summary>
        /// Even-odd ray cast toward +X: each edge that straddles p's Y and crosses to the right of
        /// p flips inside. The straddle test holds only when a.Y and b.Y differ, so the division
        /// never sees b.Y - a.Y = 0.
        /// </summary>
        private static bool PointInPolygon(Vector2 p, List<Vector2> poly)
        {
            bool inside = false;
            for (int i0 = poly.Count - 1, i1 = 0; i1 < poly.Count; i0 = i1++)
            {
                Vector2 a = poly[i0];
                Vector2 b = poly[i1];
                if ((a.Y > p.Y) != (b.Y > p.Y) &&
                    p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Checks if two rectangles are colliding
        /// </summary>
        /// <param name="rect1"></param>
        /// <param name="rect2"></param>
        /// <returns></returns>
        public static bool IsColliding(Rectangle rect1, Rectangle rect2)
        {
            // Rectangles become four-corner lists and go through the polygon test, so rectangles
            // that only touch collide. For example, (0,0,10,10) and (10,0,10,10) meet at (10,0),
            // where rect1's top edge crosses rect2's left edge.
            return IsColliding(
                VertsFromRect(rect1), 
                VertsFromRect(rect2));
        }

        /// <summary>
        /// InBetween checks if a point is between two other numbers
        /// </summary>
        /// <param name="point"></param>
        /// <param name="minBetween"></param>
        /// <param name="maxBetween"></param>
        /// <returns></returns>
        public static bool InBetween(float point, float minBetween, float maxBetween)
        {
            // Inclusive at both ends. If minBetween exceeds maxBetween, no point passes.
            if (point >= minBetween && point <= maxBetween)
                return true;

            return false;
        }

        /// <summary>
        /// EqualsToPlace checks if a number equals another one to the particular decimal figure
        /// </summary>
        /// <param name="number1"></param>
        /// <param name="number2"></param>
        /// <param name="decimalFigure"></param>
        /// <returns></returns>
        public static bool EqualsToPlace(float number1, float number2, float decimalFigure)
        {
            // decimalFigure is used as an absolute tolerance, not as a count of places.
            // EqualsToPlace(1.04f, 1.0f, 0.05f) is true, and a tolerance of 0 requires exact
            // equality.
            float tmp = number1 - number2;
            return Math.Abs(tmp) <= decimalFigure;
        }

        /// <summary>
        /// Vector3FromVector2 returns an array of Vector3 points to verts from an array of Vector2 points to verts
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vector3[] Vector3FromVector2(Vector2[] v)
        {
            // Copies each point into the XY plane with Z set to 0, keeping the order. An empty
            // input gives an empty array.
            Vector3[] verts = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                verts[i] = new Vector3(v[i].X, v[i].Y, 0);
            }

            return verts;
        }

        /// <summary>
        /// Creates a 2D rectangle from a list of Vector2 verts
        /// </summary>
        /// <param name="verts"></param>
        /// <returns></returns>
        public static Rectangle RectFromVerts(List<Vector2> verts)
        {
            //gets the top left and bottom right corner of the rectangle
            Vector2 topLeftCorner = new Vector2(float.MaxValue, float.MaxValue);
            // Bounding box of the vertices. The sentinel comparisons make the first vertex always
            // replace the starting extremes. Coordinates and sizes are truncated toward zero by
            // the int casts, so vertices spanning X 0.5 to 3.2 give X 0 and width 2 (2.7
            // truncated).
            Vector2 bottomRightCorner = new Vector2(float.MinValue, float.MinValue);

            int count = verts.Count;
            for (int i = 0; i < count; i++)
            {
                if (verts[i].X < topLeftCorner.X || topLeftCorner.X == float.MaxValue)
                    topLeftCorner.X = verts[i].X;
                if (verts[i].Y < topLeftCorner.Y || topLeftCorner.Y == float.MaxValue)
                    topLeftCorner.Y = verts[i].Y;
                if (verts[i].X > bottomRightCorner.X || bottomRightCorner.X == float.MinValue)
                    bottomRightCorner.X = verts[i].X;
                if (verts[i].Y > bottomRightCorner.Y || bottomRightCorner.Y == float.MinValue)
                    bottomRightCorner.Y = verts[i].Y;
            }

            return new Rectangle((int)topLeftCorner.X,
                                 (int)topLeftCorner.Y,
                                 (int)(bottomRightCorner.X - topLeftCorner.X),
                                 (int)(bottomRightCorner.Y - topLeftCorner.Y));
        }

        public static RectangleF RectFFromVerts(List<Vector2> verts)
        {
            //gets the top left and bottom right corner of the rectangle
            Vector2 topLeftCorner = new Vector2(float.MaxValue, float.MaxValue);
            // Float version of the same bounding box, without truncation. An empty list leaves the
            // sentinels in place, so width and height become float.MinValue minus float.MaxValue,
            // which is negative infinity.
            Vector2 bottomRightCorner = new Vector2(float.MinValue, float.MinValue);

            int count = verts.Count;
            for (int i = 0; i < count; i++)
            {
                if (verts[i].X < topLeftCorner.X || topLeftCorner.X == float.MaxValue)
                    topLeftCorner.X = verts[i].X;
                if (verts[i].Y < topLeftCorner.Y || topLeftCorner.Y == float.MaxValue)
                    topLeftCorner.Y = verts[i].Y;
                if (verts[i].X > bottomRightCorner.X || bottomRightCorner.X == float.MinValue)
                    bottomRightCorner.X = verts[i].X;
                if (verts[i].Y > bottomRightCorner.Y || bottomRightCorner.Y == float.MinValue)
                    bottomRightCorner.Y = verts[i].Y;
            }

            return new RectangleF(topLeftCorner.X, topLeftCorner.Y,
                                  bottomRightCorner.X - topLeftCorner.X,
                                  bottomRightCorner.Y - topLeftCorner.Y);
        }

        public static Rectangle RectFromVerts(List<Vector3> verts)
        {
            //gets the top left and bottom right corner of the rectangle
            Vector2 topLeftCorner = new Vector2(float.MaxValue, float.MaxValue);
            // Same int bounding box as the Vector2 overload; each vertex's Z is ignored.
            Vector2 bottomRightCorner = new Vector2(float.MinValue, float.MinValue);

            int count = verts.Count;
            for (int i = 0; i < count; i++)
            {
                if (verts[i].X < topLeftCorner.X || topLeftCorner.X == float.MaxValue)
                    topLeftCorner.X = verts[i].X;
                if (verts[i].Y < topLeftCorner.Y || topLeftCorner.Y == float.MaxValue)
                    topLeftCorner.Y = verts[i].Y;
                if (verts[i].X > bottomRightCorner.X || bottomRightCorner.X == float.MinValue)
                    bottomRightCorner.X = verts[i].X;
                if (verts[i].Y > bottomRightCorner.Y || bottomRightCorner.Y == float.MinValue)
                    bottomRightCorner.Y = verts[i].Y;
            }

            return new Rectangle((int)topLeftCorner.X,
                                 (int)topLeftCorner.Y,
                                 (int)(bottomRightCorner.X - topLeftCorner.X),
                                 (int)(bottomRightCorner.Y - topLeftCorner.Y));
        }

        public static RectangleF RectFFromVerts(List<Vector3> verts)
        {
            //gets the top left and bottom right corner of the rectangle
            Vector2 topLeftCorner = new Vector2(float.MaxValue, float.MaxValue);
            // Float bounding box over Vector3 vertices, ignoring Z.
            Vector2 bottomRightCorner = new Vector2(float.MinValue, float.MinValue);

            int count = verts.Count;
            for (int i = 0; i < count; i++)
            {
                if (verts[i].X < topLeftCorner.X || topLeftCorner.X == float.MaxValue)
                    topLeftCorner.X = verts[i].X;
                if (verts[i].Y < topLeftCorner.Y || topLeftCorner.Y == float.MaxValue)
                    topLeftCorner.Y = verts[i].Y;
                if (verts[i].X > bottomRightCorner.X || bottomRightCorner.X == float.MinValue)
                    bottomRightCorner.X = verts[i].X;
                if (verts[i].Y > bottomRightCorner.Y || bottomRightCorner.Y == float.MinValue)
                    bottomRightCorner.Y = verts[i].Y;
            }

            return new RectangleF(topLeftCorner.X, topLeftCorner.Y,
                                 bottomRightCorner.X - topLeftCorner.X,
                                 bottomRightCorner.Y - topLeftCorner.Y);
        }

        ///<summary>
        ///Returns Verticies from Rectangle specified
        ///</summary>
        public static List<Vector2> VertsFromRect(Rectangle rect)
        {
            // Corners go top-left, top-right, bottom-right, bottom-left, so consecutive entries
            // form the four edges and the last links back to the first, as IsColliding2 expects.
            // Right and Bottom are X + Width and Y + Height, so (0,0,10,10) spans 0 to 10 on both
            // axes.
            Vector2[] verts = new Vector2[4];

            verts[0].X = rect.Left; verts[0].Y = rect.Top;
            verts[1].X = rect.Right; verts[1].Y = rect.Top;
            verts[2].X = rect.Right; verts[2].Y = rect.Bottom;
            verts[3].X = rect.Left; verts[3].Y = rect.Bottom;
            
            return new List<Vector2>(verts);
        }

        public static List<Vector2> VertsFromRectF(RectangleF rect)
        {
            // Same corner order, built from X, Y, X2 and Y2 of the RectangleF.
            // PrimitiveToTilePixelCollision uses this for its one-texel squares.
            Vector2[] verts = new Vector2[4];

            verts[0].X = rect.X; verts[0].Y = rect.Y;
            verts[1].X = rect.X2; verts[1].Y = rect.Y;
            verts[2].X = rect.X2; verts[2].Y = rect.Y2;
            verts[3].X = rect.X; verts[3].Y = rect.Y2;

            return new List<Vector2>(verts);
        }

        /// <summary>
        /// Gathers the verticies from a particular rectangle and stores 
        /// it in a Vector3 array
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Vector3[] VertsFromRect3D(Rectangle rect)
        {
            // Same corner order as VertsFromRect in the Z = 0 plane, as an array that suits the
            // Vector3 IsColliding overload.
            Vector3[] verts = new Vector3[4];
           
            verts[0].X = rect.Left; verts[0].Y = rect.Top; verts[0].Z = 0;
            verts[1].X = rect.Right; verts[1].Y = rect.Top; verts[1].Z = 0;
            verts[2].X = rect.Right; verts[2].Y = rect.Bottom; verts[2].Z = 0;
            verts[3].X = rect.Left; verts[3].Y = rect.Bottom; verts[3].Z = 0;
            
            return verts;
        }

        public static void SetVertsFromRotatedRect(Vector3[] verts, Rectangle rect, float rot, Vector2 origin)
        {
            // Overwrites the first four entries in place, so verts needs at least four elements.
            // Corners are placed unrotated, then each is turned by rot degrees about the absolute
            // point origin in the XY plane. Because origin is not relative to the rectangle, the
            // rectangle turns about its own top-left corner only when origin equals (rect.X,
            // rect.Y).
            verts[0].X = rect.X; verts[0].Y = rect.Y; verts[0].Z = 0;
            verts[1].X = rect.Right; verts[1].Y = rect.Y; verts[1].Z = 0;
            verts[2].X = rect.Right; verts[2].Y = rect.Bottom; verts[2].Z = 0;
            verts[3].X = rect.Left; verts[3].Y = rect.Bottom; verts[3].Z = 0;

            Matrix rotMatrix = RotMatrixFromVec(new Vector3(0, 0, rot), new Vector3(origin, 0));

            for (int i = 0; i < 4; i++)
            {
                Vector3.Transform(ref verts[i], ref rotMatrix, out verts[i]);
            }
        }

        public static void SetVertsFromRotatedRect(VertexPositionColor[] verts, Rectangle rect, float rot, Vector2 origin)
        {
            // Same rotation as the Vector3 overload, written into each vertex's Position. Colours
            // and any other vertex data are left as they are.
            verts[0].Position.X = rect.X; verts[0].Position.Y = rect.Y; verts[0].Position.Z = 0;
            verts[1].Position.X = rect.Right; verts[1].Position.Y = rect.Y; verts[1].Position.Z = 0;
            verts[2].Position.X = rect.Right; verts[2].Position.Y = rect.Bottom; verts[2].Position.Z = 0;
            verts[3].Position.X = rect.Left; verts[3].Position.Y = rect.Bottom; verts[3].Position.Z = 0;

            Matrix rotMatrix = RotMatrixFromVec(new Vector3(0, 0, rot), new Vector3(origin, 0));

            for (int i = 0; i < 4; i++)
            {
                Vector3.Transform(ref verts[i].Position, ref rotMatrix, out verts[i].Position);
            }
        }

        /// <summary>
        /// Given camera values, calculates a ray representing the picking ray
        /// </summary>
        /// <param name="view"></param>
        /// <param name="world"></param>
        /// <param name="fovDiv2"></param>
        /// <param name="aspectRatio"></param>
        /// <param name="widthDiv2"></param>
        /// <param name="heightDiv2"></param>
        /// <param name="nearClip"></param>
        /// <param name="farClip"></param>
        /// <param name="mouseX"></param>
        /// <param name="mouseY"></param>
        /// <returns></returns>
        public static Ray GetPickRay(
            Matrix view,
            Matrix world,
            double fovDiv2,
            float aspectRatio,
            float widthDiv2,
            float heightDiv2,
            float nearClip,
            float farClip,
            float mouseX,
            float mouseY)
        {
            // Every call writes the mouse values, and then the screen-space values, to the
            // console.
            Console.WriteLine("mouseState.X: "+mouseX+", mouseState.Y: "+mouseY);
            // translate from display coordinates to normalized screen coordinates 
            //(remembering that Y is opposite direction)
            double screenSpaceX = (mouseX / (float)widthDiv2 - 1) * aspectRatio;
            // Mouse pixels map to roughly -1 to 1 on each axis, with X scaled by aspectRatio and Y
            // equal to 1 at the top of the screen. With widthDiv2 400 and heightDiv2 300, the
            // mouse at (400,300) gives (0,0), the view centre.
            double screenSpaceY = 1 - (mouseY / (float)heightDiv2);

            Console.WriteLine("ScreenSpaceX: "+screenSpaceX + ", ScreenSpaceY: "+screenSpaceY);
            // create transform from screen space to view space
            double multiplier = Math.Tan(fovDiv2);
            // Multiplying by the tangent of half the field of view, in radians as Math.Tan
            // expects, turns the normalized values into slopes per unit of depth. Y is also
            // negated here.
            screenSpaceX *= multiplier;
            screenSpaceY *= -multiplier;

            // define the positions of our near and far plane of our view frustum in view space
            // and for that extrude x & y by the near and far clip distances.
            Vector3 nearClipV = new Vector3((float)(screenSpaceX * nearClip), (float)(screenSpaceY * nearClip), -nearClip);
            // Near and far points lie on one view ray at depths -nearClip and -farClip, so at
            // screen centre they are (0,0,-nearClip) and (0,0,-farClip).
            Vector3 farClipV = new Vector3((float)(screenSpaceX * farClip), (float)(screenSpaceY * farClip), -farClip);

            // transform into world space
            Matrix viewToWorldSpace = Matrix.Invert(world * view);
            // Inverting world times view carries both points back out of view space. Because world
            // is part of the product, the ray comes out in the space that world transforms from.
            Vector3 worldNearClip = Vector3.Transform(nearClipV, viewToWorldSpace);
            Vector3 worldFarClip = Vector3.Transform(farClipV, viewToWorldSpace);

            // create a ray between the near and far clip 
            // (the position is our world near clip and the direction
            // is the difference between our near and far clip)
            Ray ray = new Ray(worldNearClip, worldFarClip - worldNearClip);

            // The direction is not normalized: its length equals the near-to-far distance, so a
            // parameter of 1 along the ray reaches the far point.
            return ray;
        }

        /// <summary>
        /// LayerTransformPos will transform the image depending on the camera
        /// position, and adjust it according to the depth value of the layer
        /// given
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="pos"></param>
        /// <param name="layerDepth"></param>
        /// <returns></returns>
        public static Vector3 LayerTransformPos(Camera cam, Vector2 pos, Vector3 layerDepth)
        {
            // Parallax offset: each axis of layerDepth scales how far the camera Target sits from
            // half the perspective size, and that amount is added to pos. Example: layerDepth.X
            // 0.5, Target.X 500 and PersWidth 800 add 0.5 times (500 - 400) = 50 to pos.X. Z comes
            // only from layerDepth.Z and the camera, not from pos.
            Vector3 returnPos = new Vector3(pos.X + (layerDepth.X * (cam.Target.X - cam.PersWidth / 2)),
                                            pos.Y + (layerDepth.Y * (cam.Target.Y - cam.PersHeight / 2)),
                                            layerDepth.Z * (cam.PosZ - Camera.CAM_DISTANCE));

            return returnPos;
        }

        /// <summary>
        /// Given a position, will rotate it from a particular origin
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static Vector2 RotateFromOrigin(Vector2 pos, Vector2 origin, float rot)
        {
            // Translating by the offset from origin and then rotating leaves that offset, turned
            // by rot degrees about Z, in the matrix's translation row M41 and M42. Adding origin
            // back gives the result. Example: pos (2,0), origin (0,0) and rot 90 give about (0,2).
            Matrix rotMat = Matrix.CreateTranslation(pos.X - origin.X, pos.Y - origin.Y, 0)
                * Matrix.CreateRotationZ(MathHelper.ToRadians(rot));

            Vector2 newPos = new Vector2(rotMat.M41 + origin.X, rotMat.M42 + origin.Y);
            return newPos;
        }

        /// <summary>
        /// Given a position, will rotate it according to a certain origin
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="origin"></param>
        /// <param name="rot"></param>
        /// <returns></returns>
        public static Vector3 RotateFromOrigin(Vector3 pos, Vector3 origin, Vector3 rot)
        {
            // Same technique in 3D. Rotations apply about X, then Y, then Z, all in degrees, so
            // reordering them changes the result when several angles are set.
            Matrix rotMat = Matrix.CreateTranslation(pos.X - origin.X, pos.Y - origin.Y, pos.Z - origin.Z)
                * Matrix.CreateRotationX(MathHelper.ToRadians(rot.X))
                * Matrix.CreateRotationY(MathHelper.ToRadians(rot.Y))
                * Matrix.CreateRotationZ(MathHelper.ToRadians(rot.Z));

            Vector3 newPos = new Vector3(rotMat.M41 + origin.X, rotMat.M42 + origin.Y, rotMat.M43 + origin.Z);

            return newPos;
        }

        public static Vector2 Project(Vector2 samplePos, Camera cam, Vector2 backBuffer)
        {
            // cam.WorldViewProjection is followed by a Z flip before the point is transformed at Z
            // = 0.
            Matrix transformMatrix = cam.WorldViewProjection;

            transformMatrix *= Matrix.CreateScale(new Vector3(1, 1, -1));

            Vector4 tPos = Vector4.Transform(new Vector3(samplePos, 0), transformMatrix);

            // Dividing by W performs the perspective divide and gives normalized device
            // coordinates.
            Vector2 newPos = new Vector2(tPos.X / tPos.W, tPos.Y / tPos.W);

            // Normalized coordinates from -1 to 1 are mapped to backBuffer pixels, with Y flipped
            // so that +1 is the top, and then the whole point is halved. Example: (0,0) with
            // backBuffer (800,600) maps to (400,300) and is returned as (200,150).
            return new Vector2(((newPos.X + 1f) * (backBuffer.X / 2)),
                 (backBuffer.Y - (newPos.Y + 1f) * (backBuffer.Y / 2))) / 2;
        }

        public static float PerpDot(Vector3 v1, Vector3 v2)
        {
            // 2D cross product v1.X times v2.Y minus v1.Y times v2.X, ignoring Z. It is positive
            // when v2 turns counter-clockwise from v1 in Y-up axes and zero when they are
            // parallel; (1,0) with (0,1) gives 1.
            return (((-v1.Y) * v2.X) + (v1.X * v2.Y));
        }

        public static float PerpDot(Vector2 v1, Vector2 v2)
        {
            // Same value as the Vector3 overload, for Vector2 inputs.
            return (((-v1.Y) * v2.X) + (v1.X * v2.Y));
        }

        /// <summary>
        /// RoundOff will round off until you reach a certain modValue, so basically
        /// it will round off to that particular value
        /// </summary>
        /// <param name="source"></param>
        /// <param name="modValue"></param>
        /// <returns></returns>
        public static int RoundOff(int source, int modValue)
        {
            // Drops the remainder, rounding toward zero to a multiple of modValue: (17, 5) gives
            // 15. Because C# % keeps the sign of source, (-17, 5) gives -15. A modValue of 0
            // throws DivideByZeroException.
            int remainder = source % modValue;
            return source - remainder;
        }

        /// <summary>
        /// Given a string, splits it into segments, each segment being a number
        /// These numbers are then used to construct a vector2
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public static Vector2 Vector2FromString(string vec)
        {
            // Trim followed by Split with no arguments splits on every whitespace character, so
            // repeated spaces yield empty segments: "1  2" gives "1", "" and "2", leaving seg[1]
            // empty. Segments after the second are ignored.
            vec = vec.Trim();
            string[] seg = vec.Split();

            if (seg.Length < 2)
            {
                throw new FormatException("String is invalid to create Vector2.");
            }

            Vector2 returnVector = new Vector2(StringHelper.ToFloat(seg[0]), StringHelper.ToFloat(seg[1]));
            return returnVector;
        }

        /// <summary>
        /// Given a string, splits it into segments, each segment being a number
        /// These numbers are then used to construct a vector3
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public static Vector3 Vector3FromString(string vec)
        {
            // Unlike Vector2FromString, the input is not trimmed, so leading or trailing
            // whitespace adds empty segments that count toward the three needed. Extra segments
            // are ignored.
            string[] seg = vec.Split();

            if (seg.Length < 3)
            {
                throw new FormatException("String is invalid to create Vector3.");
            }

            Vector3 returnVector = new Vector3(StringHelper.ToFloat(seg[0]), StringHelper.ToFloat(seg[1]), StringHelper.ToFloat(seg[2]));
            return returnVector;
        }

        /// <summary>
        /// Given a string, splits it into segments, each segment being a number
        /// These numbers are then used to construct a vector4
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public static Vector4 Vector4FromString(string vec)
        {
            // Same splitting as Vector3FromString; at least four segments are needed and any
            // further ones are ignored.
            string[] seg = vec.Split();

            if (seg.Length < 4)
            {
                throw new FormatException("String is invalid to create Vector4.");
            }

            Vector4 returnVector = new Vector4(StringHelper.ToFloat(seg[0]), StringHelper.ToFloat(seg[1]), StringHelper.ToFloat(seg[2]), StringHelper.ToFloat(seg[3]));

            return returnVector;
        }

        public static Matrix RotMatrixFromVec(Vector3 rot)
        {
            // Angles are in degrees. With XNA row vectors, the X rotation applies first, then Y,
            // then Z.
            return Matrix.CreateRotationX(MathHelper.ToRadians(rot.X)) * Matrix.CreateRotationY(MathHelper.ToRadians(rot.Y)) * Matrix.CreateRotationZ(MathHelper.ToRadians(rot.Z));
        }
        public static Matrix RotMatrixFromVec(Vector3 rot, Vector3 origin)
        {
            Matrix rotMat = RotMatrixFromVec(rot);

            // Moves origin to zero, rotates, then moves it back, so points turn about origin and
            // origin itself stays in place.
            rotMat = Matrix.CreateTranslation(-origin) * rotMat * Matrix.CreateTranslation(origin);

            return rotMat;
        }

        public static float RotFromVector(Vector2 direction)
        {
            // Negating Y makes angles grow counter-clockwise on a Y-down screen: (1,0) is 0,
            // (0,-1) is 90 and (0,1) is -90 before the wrap.
            float angle = MathHelper.ToDegrees((float)Math.Atan2((-direction.Y), direction.X));

            // Atan2 gives degrees from about -180 to 180. Negative values get 360 added, so (0,1)
            // becomes 270.
            if (angle < 0) angle += 360;

            return angle;
        }

        public static bool PointToPixelCollision(TexturedPrimitive tile, Vector3[] point)
        {
            // A missing texture or a reflection counts as a hit without any pixel test. Only
            // point[0] is examined.
            if (tile.Texture == null || tile.IsReflection)
                return true;

            // val is the texture's colour data, read below as rows of tile.Texture.Width texels.
            Color[] val = tile.Owner.SceneManager.Media.GetTextureData(tile.Texture);
            Vector3 pointTransformed = point[0];
            Vector3 position = tile.LayerPos;
              
            Matrix mat = Matrix.Identity;

            // Inverting World times the LayerPos translation takes the world point into the tile's
            // local space.
            mat = Matrix.Invert(tile.World * Matrix.CreateTranslation(position));

            pointTransformed = Vector3.Transform(pointTransformed, mat);

            // Mirrored tiles flip the local coordinate across the tile size, so the lookup samples
            // the opposite side of the tile.
            if (tile is Tile)
            {
                if (((Tile)tile).MirrorHorizontal)
                    pointTransformed.X = tile.Width - pointTransformed.X;
                if (((Tile)tile).MirrorVertical)
                    pointTransformed.Y = tile.Height - pointTransformed.Y;
            }

            // Adding TexCoord moves from tile-local coordinates to the tile's place inside the
            // texture, and truncation then picks the texel. Example: local (3.7, 2.2) with
            // TexCoord (32,16) and a texture 256 wide gives texel (35,18) and index 18 times 256
            // plus 35 = 4643.
            pointTransformed += new Vector3(tile.TexCoord, 0);
            //position is moved (to the new position of the transformed point
            int newX = (int)pointTransformed.X;
            int newY = (int)pointTransformed.Y;

            int index = (newY * tile.Texture.Width) + newX;

            // Only the flat index is range-checked. An index outside the texture data means no
            // hit.
            if (index < 0 || index >= val.Length)
                return false;

            //a fully transparent pixel is not a hit
            if (val[index].A == 0)
            {
                return false;
            }
            
            return true;
        }

        public static bool PointToPixelCollision(TexturedPrimitive tile, Vector2[] point)
        {
            // Same test as the Vector3 overload; Vector2.Transform uses only X and Y.
            if (tile.Texture == null || tile.IsReflection)
                return true;

            Color[] val = tile.Owner.SceneManager.Media.GetTextureData(tile.Texture);
            Vector2 pointTransformed = point[0];
            Vector3 position = tile.LayerPos;

            Matrix mat = Matrix.Identity;

            mat = Matrix.Invert(tile.World * Matrix.CreateTranslation(position));

            pointTransformed = Vector2.Transform(pointTransformed, mat);

            if (tile is Tile)
            {
                if (((Tile)tile).MirrorHorizontal)
                    pointTransformed.X = tile.Width - pointTransformed.X;
                if (((Tile)tile).MirrorVertical)
                    pointTransformed.Y = tile.Height - pointTransformed.Y;
            }

            // As in the Vector3 overload, TexCoord locates the tile inside the texture before
            // truncation picks a texel.
            pointTransformed += tile.TexCoord;
            //position is moved (to the new position of the transformed point
            int newX = (int)pointTransformed.X;
            int newY = (int)pointTransformed.Y;

            int index = (newY * tile.Texture.Width) + newX;

            if (index < 0 || index >= val.Length)
                return false;

            //a fully transparent pixel is not a hit
            if (val[index].A == 0)
            {
                return false;
            }
            
            return true;
        }

        public static Vector2 FindSlopeOfPointSet(Vector2[] vPoints)
        {
            int nPoints = vPoints.Length;
            float sumX  = 0.0f; 
            float sumY  = 0.0f; 
            float sumXX = 0.0f;
            float sumYY = 0.0f;
            float sumXY = 0.0f;
            float M = 0;
            float C = 0;
            float yDiff = 0;
            float xDiff = 0;
            float gradient = 0;

            // Accumulates the least-squares sums over every point in one pass.
            for (int i = 0; i < nPoints; i++)
            {
                sumX  += vPoints[i].X;
                sumY  += vPoints[i].Y;
                sumXX += vPoints[i].X * vPoints[i].X;
                sumYY += vPoints[i].Y * vPoints[i].Y;
                sumXY += vPoints[i].X * vPoints[i].Y;
            }

            float nP = nPoints;

            Vector2 newCoords = Vector2.Zero;

            // The denominator n times sumXX minus sumX squared is zero when every X is equal,
            // which includes zero or one point. No slope is then defined, and the zero vector is
            // returned.
            if (Math.Abs(nP * sumXX - sumX * sumX) > float.Epsilon)
            {
                // M is the least-squares slope. yDiff is M times the centred cross sum sumXY -
                // sumX * sumY / n, xDiff is the centred sumYY, and gradient = xDiff - yDiff; the
                // vector (yDiff, gradient) is scaled to unit length. Example: (0,0), (1,1) and
                // (2,2) give M 1, yDiff 2, xDiff 2 and gradient 0, returning (1,0).
                M = (nP * sumXY - sumY * sumX) / (nP * sumXX - sumX * sumX);
                C = (sumY - M * sumX) / nP;

                yDiff = (M * (sumXY - (sumX * sumY) / nP));
                xDiff = sumYY - (sumY * sumY) / nP;

                gradient = xDiff - yDiff;

                newCoords.X = yDiff;
                newCoords.Y = gradient;

                newCoords.Normalize();
            }    
            else
            {
                return Vector2.Zero;
            }

            return newCoords;
        }

        /// <summary>
        /// Performs a check from point to point to see if any pixels are hit
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="primitiveVerts"></param>
        /// <param name="pointOfCollision"></param>
        /// <returns></returns>
        public static bool PrimitiveToTilePixelCollision(TexturedPrimitive tile,
            List<Vector2> primitiveVerts, ref Vector2 pointOfCollision)
        {
            // Only a missing texture short-circuits to a hit here; IsReflection is not consulted.
            if (tile.Texture == null)
                return true;

            Color[] val = tile.Owner.SceneManager.Media.GetTextureData(tile.Texture);

            //must transform the verts into a space where I can do my checks

            //firstly, get into local space
            Matrix localTransform = Matrix.Identity;

            // The vertices are copied, so the caller's list stays unchanged while the copies move
            // into local space.
            List<Vector2> transformedVerts = new List<Vector2>(primitiveVerts.ToArray());

            // The inverse of World times Transform takes the world vertices into the space where
            // texel (x, y) of the tile is the unit square at (x, y). Mirroring is then applied per
            // vertex so the polygon matches that layout.
            localTransform = Matrix.Invert(tile.World * tile.Transform);

            for (int i = 0; i < transformedVerts.Count; i++)
            {
                transformedVerts[i] = Vector2.Transform(
                    transformedVerts[i], localTransform);

                if (tile is Tile)
                {
                    if (((Tile)tile).MirrorHorizontal)
                        transformedVerts[i] = new Vector2(tile.Width - transformedVerts[i].X, transformedVerts[i].Y);

                    if (((Tile)tile).MirrorVertical)
                        transformedVerts[i] = new Vector2(transformedVerts[i].X, tile.Height - transformedVerts[i].Y);
                }
            }

            //square vert arr to store all verts of a square
            List<Vector2> squareVerts = null;
            int row;
            // row2 starts at the tile's first texel row inside the texture and is used only by the
            // second pass.
            int row2 = (int)tile.TexCoord.Y;

            // Flat start index of the tile's top-left texel in the texture. Example: TexCoord
            // (32,16), texture width 256 and a 32 by 32 tile give index 4128, and totalIterations
            // (16 + 31) times 256 plus 32 plus 32 = 12096, one past the tile's bottom-right texel.
            int index = (int)(tile.TexCoord.Y * tile.Texture.Width);
            index += (int)tile.TexCoord.X;

            int totalIterations = (int)(tile.TexCoord.Y + (tile.Height - 1)) * tile.Texture.Width;
            totalIterations += (int)tile.TexCoord.X + tile.Width;

            int xInc = (int)tile.TexCoord.X;
            int yInc = (int)tile.TexCoord.Y;
            int xDis = xInc + tile.Width;
            int yDis = yInc + tile.Height;

            int i2 = 0;

            // First pass: every texel of the tile is visited column by column, and each opaque one
            // becomes a unit square in local space. The first square the transformed polygon
            // overlaps ends the search, and its top-left corner is mapped back through World times
            // Transform into pointOfCollision. Each square runs the full edge test, so the cost
            // grows with tile area times polygon vertices.
            for (xInc = (int)tile.TexCoord.X; xInc < xDis; xInc++)
            {
                for (yInc = (int)tile.TexCoord.Y; yInc < yDis; yInc++)
                {
                    // i2 indexes the texture row by row, with xInc and yInc in texture
                    // coordinates.
                    i2 = yInc * tile.Texture.Width + xInc;

                    if (val[i2].A != 0)
                    {
                        RectangleF newRect = new RectangleF(xInc - (int)tile.TexCoord.X,
                                                            yInc - (int)tile.TexCoord.Y, 1, 1);

                        squareVerts = VertsFromRectF(newRect);

                        if (IsColliding2(transformedVerts, squareVerts))
                        {
                            pointOfCollision = Vector2.Transform(new Vector2(newRect.X, newRect.Y),
                                tile.World * tile.Transform);

                            return true;
                        }
                        
                    }                    
                }
            }

            // Second pass, reached only when the first finds nothing. It walks the flat index from
            // the tile's first texel to totalIterations, covering whole texture rows in between.
            // Here row holds the column within the texture, and row2 advances each time the walk
            // passes the texture's last column, whether that texel is transparent or not.
            for (; index < totalIterations; index++)
            {
                row = index % tile.Texture.Width;

                //Checking for 0 alpha
                if (val[index].A == 0)
                {
                    if (row == tile.Texture.Width - 1)
                        row2++;
                }
                else
                {
                    //Hit something, do collision checks
                    int localX = row - (int)tile.TexCoord.X;
                    // localX is the column relative to the tile, and the localX bounds test skips
                    // columns outside the tile's width. A hit in this pass returns true without
                    // setting pointOfCollision.
                    squareVerts = VertsFromRect(new Rectangle(localX, row2 - (int)tile.TexCoord.Y, 1, 1));

                    if (localX >= 0 && localX < tile.Width && IsColliding2(transformedVerts, squareVerts))
                    {
                        return true;
                    }

                    if (row == tile.Texture.Width - 1)
                        row2++;
                }
            }

            // Reached when no opaque texel of the tile overlapped the polygon in either pass.
            return false;
        }
    }
}
