/*
 * Links a character to a collision body in the terrain system. Mask holds the owner, a
 * TerrainObject and an offset, and Initialize registers the body with the owner's Terrain as a
 * non-static, gravity-affected object. RectangularMask creates a RectangleTerrain and registers it
 * in its constructor. It can also switch size and offset through RectMaskInfo, optionally keeping
 * the bottom edge fixed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Rennovia
{
	/// <summary>
	/// Offset and size pair used to switch a rectangular mask between shapes, such as standing and
	/// crawling.
	/// </summary>
	public struct RectMaskInfo
	{
		public Vector2 dev;
		public Vector2 dimensions;

		public RectMaskInfo(Vector2 maskDev, Vector2 maskDimensions)
		{
			dev = maskDev;
			dimensions = maskDimensions;
		}
	}

	public class Mask
	{
		protected Character owner;
		protected TerrainObject terrainObject;
		protected Vector2 deviation;

		public Vector2 Deviation
		{
			get { return deviation;	}
			set { deviation = value; }
		}
		/// <summary>
		/// Body position plus deviation; the setter subtracts deviation, so reading it back returns
		/// the value that was set.
		/// </summary>
		public Vector2 DeviatedPos
		{
			get
			{
				return terrainObject.Pos + deviation;
			}
			set
			{
				terrainObject.Pos = value - deviation;
			}
		}
		public Vector2 Pos
		{
			get { return terrainObject.Pos;	}
			set { terrainObject.Pos = value; }
		}
		public TerrainObject TerrainObject { get { return terrainObject; } }

		protected Terrain terrain { get { return owner.Terrain; } }

		/// <summary>
		/// terrainObject has to be assigned by a subclass before Initialize is called, as
		/// RectangularMask does.
		/// </summary>
		public Mask(Character ownerCharacter, Vector2 maskDeviation, int maskMass)
		{
			owner = ownerCharacter;
			deviation = maskDeviation;
		}

		/// <summary>
		/// Generate the collision specifications for this Mask
		/// </summary>
		public virtual void Initialize()
		{
			owner.Terrain.AddCollisionObject(terrainObject);
			terrainObject.AttachedToCharacter = true;
			terrainObject.IsStatic = false;
			terrainObject.IgnoreGravity = false;
			terrainObject.OwnerCharacter = owner;
		}

		public virtual void Update()
		{

		}

		public void Enable(bool enable)
		{
			terrainObject.IsActive = enable;
		}
	}	//end of class Mask

	public class RectangularMask : Mask
	{
		public RectangleTerrain Rect
		{
			get { return (RectangleTerrain)terrainObject; }
			set { terrainObject = value; }
		}
		public Vector2 Dimensions
		{
			get { return Rect.Dimensions; }
			set { Rect.Dimensions = value; }
		}
		public Vector2 TopRightPos
		{
			get { return Pos + new Vector2(Dimensions.X, 0); }
		}
		public Vector2 BottomRightPos
		{
			get { return Pos + Dimensions; }
		}
		public Vector2 BottomLeftPos
		{
			get { return Pos + new Vector2(0, Dimensions.Y); }
		}

		public RectangularMask(Character ownerCharacter, Vector2 maskDeviation, Vector2 maskDimensions, int maskMass)
			: base(ownerCharacter, maskDeviation, maskMass)
		{
			Rect = new RectangleTerrain(maskMass, maskDimensions);
			Initialize();
		}

		/// <summary>
		/// Set RectMaskInfo struct parameters
		/// </summary>
		///<param name="info">What to set the RectMaskInfo to</param>
		///<param name="keepFooting">Should the bottom edge of the RectMask stay at the exact same position?</param>
		public void SetMaskInfo(RectMaskInfo info, bool keepFooting)
		{
			// The old size has to be read before Dimensions is replaced.
			var prevDim = Dimensions;
			Deviation = info.dev;
			Dimensions = info.dimensions;

			if (keepFooting)
			{
				// Shifting by the height difference keeps the bottom edge fixed; going from height
				// 40 to 20 adds 20 to PosY, so PosY plus height stays the same.
				owner.PosY += prevDim.Y - info.dimensions.Y;
			}
		}

	}	//end of class RectangularMask
}
