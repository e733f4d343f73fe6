/*
 * Axis-aligned rectangular terrain sized by a dimensions vector and placed by its top-left Pos.
 * Moving or resizing it recomputes a main rectangle plus overlapping left, right, top and bottom
 * halves and a strip near the lower edge, all exposed for collision checks. Its four corners are
 * rebuilt in local space whenever vertices are computed, then pushed through the world matrix.
 * Import and Export add the dimensions to the base terrain fields.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Xml.Linq;
using System.Xml;


namespace Rennovia
{
    public class RectangleTerrain : TerrainObject
    {
        /// <summary>
        /// Inset that keeps the left and right halves off the top and bottom edges and the top and
        /// bottom halves off the sides, e.g. 2 units each way.
        /// </summary>
        const float dev = 2.0f;

        Vector2 dimensions;

        RectangleF left, right, top, bottom;

        /// <summary>
        /// When this is touching a character, we check for collision.
        /// </summary>
        RectangleF hillCheck;

        RectangleF mainRect;

        public override Vector2 Pos
        {
            get
            {
                return base.Pos;
            }
            set
            {
                // The base setter marks the vertices as changed; the collision rectangles are
                // rebuilt at once rather than on the next Update.
                base.Pos = value;
                UpdateRects();
            }
        }

        public RectangleF MainRect { get { return mainRect; } }
        public RectangleF BottomRect { get { return bottom; } }
        public RectangleF TopRect { get { return top; } }
        public RectangleF LeftRect { get { return left; } }
        public RectangleF RightRect { get { return right; } }
        public RectangleF HillCheck { get { return hillCheck; } }
        /// <summary>
        /// Get and set the diemnsions without moving the object around.
        /// Useful for slopes.
        /// </summary>
        public Vector2 Dimensions { get { return dimensions; } set { Vector2 oldPos = Pos; dimensions = value; Pos = oldPos; UpdateRects(); } }

        /// <summary>
        /// Get and set the dimensions, moving the object back by the change in size.
        /// Useful for slopes.
        /// </summary>
        public Vector2 AutoPositionDimensions { get { return dimensions; } 
        set 
        { 
            // Shifts Pos back by the size change so the bottom-right corner stays put: Pos (10,10)
            // with dimensions (100,50) resized to (120,60) moves to (-10,0), and the corner stays
            // at (110,60).
            Vector2 oldPos = Pos;
            Vector2 oldDim = dimensions;
            dimensions = value; 
            Pos = oldPos;
            UpdateRects();
            Pos -= (dimensions - oldDim);
         
        } }

        public override Vector3 Origin
        {
            get { return new Vector3(dimensions / 2, 0); }
        }

        public override Matrix World
        {
            get
            {
                Matrix world = Matrix.Identity;
                // Half the dimensions are passed alongside the rotation, matching Origin, and the
                // stored angle is converted to degrees first.
                world *= MathFunctions.RotMatrixFromVec(new Vector3(0, 0, MathHelper.ToDegrees(Rotation)), new Vector3(dimensions / 2, 0));
                world *= Matrix.CreateTranslation(new Vector3(Pos, 0));
                return world;
            }
        }

        /// <summary>
        /// The rectangle of this terrain, in game world space.
        /// </summary>
        public Rectangle Rect { get { return new Rectangle((int)PosX, (int)PosY, (int)Dimensions.X, (int)Dimensions.Y); } }

        public RectangleTerrain(int bodyMass, Vector2 rectangleDimensions)
            : base(bodyMass)
        {
            // verts must hold four entries before CreatePhysicalEntities, because CreateGeometry
            // writes into them by index and the base method sizes drawVerts from verts.Count.
            verts = new List<Vector2>();
            for (int i = 0; i < 4; i++)
                verts.Add(new Vector2());

            // Set before CreatePhysicalEntities because CreateGeometry reads it to place the
            // corners.
            dimensions = rectangleDimensions;
            CreatePhysicalEntities(bodyMass);
            InitRects();
        }

        protected void InitRects()
        {
            mainRect = new RectangleF();
            left = new RectangleF();
            right = new RectangleF();
            top = new RectangleF();
            bottom = new RectangleF();
            hillCheck = new RectangleF();
        }

        public void UpdateRects()
        {
            mainRect.X = pos.X;
            mainRect.Y = pos.Y;
            mainRect.Width = dimensions.X;
            mainRect.Height = dimensions.Y;

            // Static terrain keeps only mainRect current; the halves and hillCheck keep whatever
            // values they last had.
            if (isStatic) return;

            float halfDimX = Dimensions.X / 2;
            float halfDimY = Dimensions.Y / 2;

            // With Pos (0,0) and dimensions (100,40): left is (0,2,50,36), right (50,2,50,36), top
            // (2,0,96,20) and bottom (2,20,96,20), so each pair splits the rectangle in half and
            // overlaps the other pair.
            left.X = pos.X;
            left.Y = pos.Y + dev;
            left.Width = halfDimX;
            left.Height = dimensions.Y - dev * 2;

            right.X = pos.X + halfDimX;
            right.Y = pos.Y + dev ;
            right.Width = halfDimX;
            right.Height = dimensions.Y - dev * 2;

            top.X = pos.X + dev ;
            top.Y = pos.Y;
            top.Width = Dimensions.X - dev * 2;
            top.Height = halfDimY;

            bottom.X = pos.X + dev ;
            bottom.Y = pos.Y + halfDimY;
            bottom.Width = Dimensions.X - dev * 2;
            bottom.Height = halfDimY;


            hillCheck.X = pos.X;
            hillCheck.Y = mainRect.Y2 - dev * 2f ;
            hillCheck.Width = dimensions.X;
            hillCheck.Height = 10;
        }

        protected override void CreatePhysicalEntities(float mass)
        {
            CreateGeometry();
            base.CreatePhysicalEntities(mass);
        }

        protected void CreateGeometry()
        {
            // Local corners starting at the origin and going round: (0,0), (w,0), (w,h), (0,h).
            verts[0] = Vector2.Zero;
            verts[1] = new Vector2(Dimensions.X, 0);
            verts[2] = Dimensions;
            verts[3] = new Vector2(0, Dimensions.Y);
        }

        public override void Draw(Shader shader)
        {
            if (!Visible) return;
            ComputeVertices();
            shader.DrawUserPrimitives(drawVerts, PrimitiveType.TriangleStrip, 2);
        }

        public override void Update()
        {
            base.Update();
        }

        public override void ComputeVertices()
        {
            // Corners are regenerated from Dimensions before transforming, so repeated calls never
            // apply World twice.
            CreateGeometry();
            for (int i = 0; i < 4; i++)
                //Vertices are based off of the world, just the main axis is always (0,0)
                verts[i] = Vector2.Transform(verts[i], World);

            base.ComputeVertices();
        }

        public override void Copy(TerrainObject source)
        {
            base.Copy(source);

            // Dimensions are copied only from another RectangleTerrain; other sources change only
            // the base fields.
            if (source is RectangleTerrain)
                Dimensions = ((RectangleTerrain)source).dimensions;
        }

        public override void Import(XElement node)
        {
            base.Import(node);

            // A missing Dimensions element leaves the size at zero.
            Vector2 newDimensions = Vector2.Zero, newPos = newDimensions;
            //Nodes
            XElement currentNode = node;
            XElement xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("Dimensions"));
            if (xmlPos != null)
                newDimensions = MathFunctions.Vector2FromString(xmlPos.Value);

            //Negative dimensions resets position to minus position.
            newPos = Pos;
            // A negative extent moves the position by that amount and flips the sign, so Pos
            // (100,50) with dimensions (-30,20) becomes Pos (70,50) with dimensions (30,20).
            if (newDimensions.X < 0)
            {
                newPos.X += newDimensions.X;
                newDimensions.X *= -1;
            }
            if (newDimensions.Y < 0)
            {
                newPos.Y += newDimensions.Y;
                newDimensions.Y *= -1;
            }

            // Pos is set before Dimensions, and the Dimensions setter keeps that position while
            // rebuilding the rectangles.
            Pos = newPos;
            Dimensions = newDimensions;

            ComputeVertices();
        }

        public override void Export(XmlWriter writer)
        {
            // Base fields are written inside this element, followed by Dimensions in Vector2's
            // ToString form.
            writer.WriteStartElement("RectangleTerrain");
            base.Export(writer);
            writer.WriteElementString("Dimensions", dimensions.ToString());
            writer.WriteEndElement();
        }
    }
}
