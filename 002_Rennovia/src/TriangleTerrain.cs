/*
 * A right-triangle terrain piece whose local vertices, surface direction, unit normal and bounding
 * rectangle are rebuilt from its dimensions and orientation by CreateGeometry. Drawing and
 * ComputeVertices regenerate the local vertices and then transform them by the World matrix, which
 * rotates about the centre and translates to Pos. XML import turns negative dimensions positive by
 * moving the position.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Xml;
using System.Xml.Linq;

namespace Rennovia
{
	public class TriangleTerrain : TerrainObject
	{
		private Vector2 dimensions;
		private Vector2 gradient; 
		private Vector2 normal;
		private float hypotenuse;

		private Orientation orientation;
		
		public RectangleF MainRect
		{
			get { return mainRect; }
		}

		protected RectangleF mainRect;

		public Orientation Orientation { get { return orientation; } set { orientation = value; } }

		public Vector2 Dimensions 
		{
			get { return dimensions; }
			// Pos is captured before the size change and reassigned after it, then the geometry is
			// rebuilt for the new size.
			set { 
				Vector2 preserve = Pos; 
				dimensions = value; 
				Pos = preserve;
				CreateGeometry(); 
			}
		}
		public Vector2 Gradient { get { return gradient; } }
		public Vector2 Centre { get { return mainRect.Centre; } }
		public Vector2 Normal { get { return normal; } }
		public float Hypotenuse { get { return hypotenuse; } }

		public Vector2 AutoPositionDimensions
		{
			get { return dimensions; }
			set 
			{
				Vector2 storePos = Pos;
				Vector2 origDim = dimensions;
				dimensions = value;
				Pos = storePos;
				
				CreateGeometry();
				// Shifts Pos by the size change so the far corner stays fixed: growing (32, 16) to
				// (48, 16) at Pos (100, 50) moves Pos to (84, 50).
				Pos -= (dimensions - origDim);
			}
		}

		public override Vector3 Origin { get { return new Vector3(dimensions / 2, 0); } }
		public override Matrix World 
		{ 
			get 
			{
				Matrix selfWorld = Matrix.Identity;
				// The rotation, converted to degrees, is applied about the triangle's centre
				// before translating to Pos.
				selfWorld *= MathFunctions.RotMatrixFromVec(
					new Vector3(0, 0, MathHelper.ToDegrees(Rotation)) 
					, new Vector3(dimensions / 2, 0));
				selfWorld *= Matrix.CreateTranslation(new Vector3(Pos, 0));
				return selfWorld;
			}
		}

		public TriangleTerrain(int bodyMass, Vector2 triDimensions, Orientation triOrientation) : base(bodyMass)
		{
			verts = new List<Vector2>();
			for (int i = 0; i < 3; ++i) { verts.Add(new Vector2()); }
			dimensions = triDimensions;
			orientation = triOrientation;

			CreatePhysicalEntities(bodyMass);
		}

		protected override void CreatePhysicalEntities(float mass)
		{
			CreateGeometry();
			base.CreatePhysicalEntities(mass);
		}

		protected void CreateGeometry()
		{
			hypotenuse = Dimensions.Length();
			// Component-wise division gives (X/Y, Y/X), so dimensions (32, 16) give a gradient of
			// (2, 0.5).
			gradient = dimensions / new Vector2(dimensions.Y, dimensions.X);
			
			switch (orientation)
			{
				// Each case picks the three corners of the bounding box that form the triangle and
				// a surface direction along its hypotenuse; the normal is that direction turned a
				// quarter turn, e.g. TopLeft with (32, 16) gives surface (32, -16) and normal (16,
				// 32) before normalizing.
				case Orientation.TopLeft:
					verts[0] = Vector2.Zero;
					verts[1] = new Vector2(Dimensions.X, 0);
					verts[2] = new Vector2(0, Dimensions.Y);

					surfaceDirection = new Vector2(Dimensions.X, -Dimensions.Y);
					normal = new Vector2(-surfaceDirection.Y, surfaceDirection.X);
					break;

				case Orientation.TopRight:
					verts[0] = Vector2.Zero;
					verts[1] = new Vector2(Dimensions.X, 0);
					verts[2] = Dimensions;

					surfaceDirection = Dimensions;
					normal = new Vector2(-surfaceDirection.Y, surfaceDirection.X);
					break;

				case Orientation.BottomLeft:
					verts[0] = Vector2.Zero;
					verts[1] = new Vector2(0, Dimensions.Y);
					verts[2] = Dimensions;

					surfaceDirection = Dimensions;
					normal = new Vector2(surfaceDirection.Y, -surfaceDirection.X);
					break;

				case Orientation.BottomRight:
					verts[0] = new Vector2(0, Dimensions.Y);
					verts[1] = new Vector2(Dimensions.X, 0);
					verts[2] = Dimensions;

					surfaceDirection = new Vector2(Dimensions.X, -Dimensions.Y);
					normal = new Vector2(surfaceDirection.Y, -surfaceDirection.X);
					break;
			}

			normal.Normalize();
			surfaceDirection.Normalize();
			
			// The rectangle uses the current position and the untransformed dimensions, so it
			// ignores rotation.
			mainRect = new RectangleF(PosX, PosY, Dimensions.X, Dimensions.Y);
		}

		public override void Draw(Shader shader)
		{
			if (!Visible) { return; }
			ComputeVertices();
			// Three vertices drawn as a strip make exactly one triangle.
			shader.DrawUserPrimitives<VertexPositionColor>(drawVerts, PrimitiveType.TriangleStrip, 1);
		}
		public override void Update() 
		{
			base.Update();
		}
		public override void ComputeVertices() 
		{
			// Local vertices are regenerated first, because transforming the already transformed
			// list would apply World again on each call.
			CreateGeometry();
			for (int i = 0; i < 3; ++i) { verts[i] = Vector2.Transform(verts[i], World); }
			base.ComputeVertices();
		}

		public override void Copy(TerrainObject source)
		{
			base.Copy(source);
			if (source is TriangleTerrain)
			{
				Dimensions = (source as TriangleTerrain).dimensions;
			}
		}

		public override void Import(XElement node)
		{
			base.Import(node);
			Vector2 preservedDimensions = Vector2.Zero;
			Vector2 preservedPos = preservedDimensions;
			XElement parent = node;


			XElement item = parent.Descendants("Dimensions").FirstElement();
			if (item != null)
			{
				preservedDimensions = MathFunctions.Vector2FromString(item.Value);
			}
			item = parent.Descendants("Orientation").FirstElement();
			if (item != null)
			{
				// Parsing ignores case; an unknown name throws.
				orientation = (Orientation)Enum.Parse(typeof(Orientation), item.Value, true);
			}
		
			preservedPos = Pos;
			// A negative size is made positive by moving the origin: Pos X 100 with width -20
			// becomes Pos X 80 and width 20.
			if (preservedDimensions.X < 0) { preservedPos.X += preservedDimensions.X; preservedDimensions.X = -preservedDimensions.X; }
			if (preservedDimensions.Y < 0) { preservedPos.Y += preservedDimensions.Y; preservedDimensions.Y = -preservedDimensions.Y; }
			this.Pos = preservedPos;
			// Pos is set before Dimensions so the size setter keeps the corrected position;
			// ComputeVertices then brings the vertices into world space.
			Dimensions = preservedDimensions;

			ComputeVertices();
		}

		public override void Export(XmlWriter writer)
		{
			// Base fields are written inside the TriangleTerrain element, before size and
			// orientation.
			writer.WriteStartElement("TriangleTerrain");
			base.Export(writer);
			writer.WriteElementString("Dimensions", dimensions.ToString());
			writer.WriteElementString("Orientation", orientation.ToString());
			writer.WriteEndElement();
		}
	}
}
