/*
 * Keeps a float rectangle as its corner and size plus cached far edges and centre, with each
 * constructor and setter recomputing those cached values. On top of that it offers corner and
 * centre points, conversion to an integer Rectangle, a strict point test, a bounding union and two
 * overlap tests: one against another rectangle and one against a right-triangle terrain piece,
 * using its orientation and slope.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public class RectangleF
    {
        /// <summary>
        /// _x2, _y2 and the centre fields are derived from _x, _y, _width and _height; only the
        /// constructors, Union and the setters write them, so change the four base values through
        /// those paths to keep the cache correct.
        /// </summary>
        protected float _x;
        protected float _y;
        protected float _width;
        protected float _height;
        protected float _x2;
        protected float _y2;
        protected float _centreX;
        protected float _centreY;


        /// <summary>
        /// Leaves every field at zero; Union uses it and then fills in the fields itself.
        /// </summary>
        public RectangleF()
        {
        }

        public Rectangle toRectangle()
        {
            // The casts truncate toward zero, so (1.7, -1.7, 10.9, 5.5) becomes (1, -1, 10, 5).
            Rectangle r = new Rectangle((int)_x, (int)_y, (int)_width, (int)_height);
            return r;
        }


        public RectangleF(float pX, float pY, float pWidth, float pHeight)
        {
            _x = pX;
            _y = pY;
            _width = pWidth;
            _height = pHeight;
            _x2 = pX + pWidth;
            _y2 = pY + pHeight;
            _centreX = pX + pWidth / 2;
            _centreY = pY + pHeight / 2;
        }

        //
        // Summary:
        //     Determines whether this rectangle contains a point.
        //
        // Parameters:
        //   pPoint:
        //     The point to evaluate.
        //
        // Returns:
        //     true if the specified point is strictly inside this rectangle's
        //     bounds; false otherwise.
        public bool Contains(Vector2 pPoint)
        {
            // Unlike IsCollision, which counts touching edges, a point lying exactly on an edge
            // returns false here.
            if (pPoint.X > _x && pPoint.X < _x2 && pPoint.Y > _y && pPoint.Y < _y2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ignores the instance it is called on and returns a new rectangle from the smaller left
        /// and top edges and the larger right and bottom edges; (0, 0, 10, 10) and (5, -5, 10, 10)
        /// give x 0 to 15 and y -5 to 10, so width 15 and height 15.
        /// </summary>
        public RectangleF Union(RectangleF rect1, RectangleF rect2)
        {
            RectangleF r = new RectangleF();

            if (rect1._x < rect2._x)
            {
                r._x = rect1._x;
            }
            else
            {
                r._x = rect2._x;
            }

            if (rect1._x2 > rect2._x2)
            {
                r._x2 = rect1._x2;
            }
            else
            {
                r._x2 = rect2._x2;
            }

            // Width and centre are derived from the chosen edges rather than copied, so the cached
            // fields of the result agree with each other.
            r._width = r._x2 - r._x;
            r._centreX = r._x + r._width / 2;

            if (rect1._y < rect2._y)
            {
                r._y = rect1._y;
            }
            else
            {
                r._y = rect2._y;
            }

            if (rect1._y2 > rect2._y2)
            {
                r._y2 = rect1._y2;
            }
            else
            {
                r._y2 = rect2._y2;
            }

            r._height = r._y2 - r._y;
            r._centreY = r._y + r._height / 2;
            return r;
        }

        // Summary:
        //     Gets or sets the x-coordinate of the top-left corner of this rectangle.
        //
        // Returns:
        //     The x-coordinate of the top-left corner of this rectangle.
        public float X
        {
            get { return _x; }
            // Moving the left edge keeps the width, so X2 and CentreX shift by the same amount.
            set 
            { 
                _x = value;
                _x2 = _x + _width;
                _centreX = _x + _width / 2;
            }
        }
        //
        // Summary:
        //     Gets or sets the y-coordinate of the top-left corner of this rectangle.
        //
        // Returns:
        //     The y-coordinate of the top-left corner of this rectangle.
        public float Y
        {
            get { return _y; }
            set 
            { 
                _y = value;
                _y2 = _y + _height;
                _centreY = _y + _height / 2;
            }
        }
        //
        // Summary:
        //     Gets or sets the width of this rectangle.
        //
        // Returns:
        //     The width of this rectangle.
        public float Width
        {
            get { return _width; }
            // Resizing keeps the left edge; with X at 10, setting width 20 gives X2 30 and CentreX
            // 20.
            set 
            { 
                _width = value;
                _x2 = _x + _width;
                _centreX = _x + _width / 2;
            }
        }
        //
        // Summary:
        //     Gets or sets the height of this rectangle.
        //
        // Returns:
        //     The height of this rectangle.
        public float Height
        {
            get { return _height; }
            set 
            { 
                _height = value;
                _y2 = _y + _height;
                _centreY = _y + _height / 2;
            }
        }
        
        public float CentreX
        {
            get { return _centreX; }
        }

        public float CentreY
        {
            get { return _centreY; }
        }

        public float X2
        {
            get { return _x2; }
        }

        public float Y2
        {
            get { return _y2; }
        }
        //
        // Summary:
        //     Gets the center point of this rectangle.
        //
        // Returns:
        //     The center point of this rectangle.
        public Vector2 Centre { get { return new Vector2(_centreX, _centreY); } }

        public Vector2 BottomRight 
        { 
            get { return new Vector2(X2, Y2); }
        }

        public Vector2 TopLeft
        {
            get 
            {
                return new Vector2(X, Y);
            }
        }

        public Vector2 BottomLeft
        {
            get
            {
                return new Vector2(X, Y2);
            }
        }

        public Vector2 TopRight
        {
            get
            {
                return new Vector2(X2, Y);
            }
        }

        /// <summary>
        /// Setting Pos goes through the X and Y setters, so the size is kept while the far edges
        /// and centre follow.
        /// </summary>
        public Vector2 Pos
        {
            get
            {
                return TopLeft;
            }
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        /// <summary>
        /// Returns a separate object, so later changes to the copy leave this rectangle unchanged.
        /// </summary>
        public RectangleF Duplicate()
        {
            RectangleF r = new RectangleF(X, Y, Width, Height);
            return r;
        }

        /// <summary>
        /// Rejects only when one rectangle lies wholly past an edge of the other; the comparisons
        /// are strict, so rectangles that merely share an edge, such as X2 10 against X 10, count
        /// as colliding.
        /// </summary>
        public static bool IsCollision(RectangleF r1, RectangleF r2)
        {
            if (r1.X > r2.X2)
            {
                return false;
            }

            if (r1.X2 < r2.X)
            {
                return false;
            }

            if (r1.Y > r2.Y2)
            {
                return false;
            }

            if (r1.Y2 < r2.Y)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// First rejects rectangles outside the triangle's box from (PosX, PosY) spanning
        /// Dimensions, then compares the rectangle edge nearest the sloped side with that side's
        /// height at the matching x.
        /// </summary>
        public static bool IsCollision(RectangleF r1, TriangleTerrain tri)
        {
            if (r1.X2 < tri.PosX)
            {
                return false;
            }

            if (r1.Y2 < tri.PosY)
            {
                return false;
            }

            if (r1.X > tri.PosX + tri.Dimensions.X)
            {
                return false;
            }

            if (r1.Y > tri.PosY + tri.Dimensions.Y)
            {
                return false;
            }

            // Ends up holding a y coordinate: the height of the sloped side at the rectangle's
            // left or right edge, depending on the orientation.
            float x = 0f;

            switch (tri.Orientation)
            {
                // With PosX and PosY 0, Dimensions (100, 100), Gradient.Y 1 and r1.X 20, the line
                // is at 20 * -1 + 100 = 80, so a rectangle whose Y exceeds 80 is rejected.
                case Orientation.TopLeft:
                    x = r1.X - tri.PosX;
                    x *= -tri.Gradient.Y;
                    x += tri.PosY + tri.Dimensions.Y;

                    if (r1.Y > x)
                    {
                        return false;
                    }
                    break;
                case Orientation.BottomRight:
                    x = r1.X2 - tri.PosX;
                    x *= -tri.Gradient.Y;
                    x += tri.PosY + tri.Dimensions.Y;

                    if (r1.Y2 < x)
                    {
                        return false;
                    }
                    break;
                // Here the line starts at PosY and grows by Gradient.Y per unit of x from the
                // rectangle's left edge; a rectangle whose bottom Y2 is above that point is
                // rejected.
                case Orientation.BottomLeft:
                    x = r1.X - tri.PosX;
                    x *= tri.Gradient.Y;
                    x += tri.PosY;

                    if (r1.Y2 < x)
                    {
                        return false;
                    }
                    break;
                case Orientation.TopRight:
                    x = r1.X2 - tri.PosX;
                    x *= tri.Gradient.Y;
                    x += tri.PosY;

                    if (r1.Y > x)
                    {
                        return false;
                    }
                    break;
            }


            // Any orientation the switch does not name passes on the bounding box test alone.
            return true;
        }
    }
}
