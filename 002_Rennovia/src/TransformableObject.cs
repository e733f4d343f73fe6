/*
 * Describes a named, visible 2D object by its position, scale, three rotation angles, origin and a
 * stored matrix, and reads and writes its name as a Name XML element. Every setter that changes
 * the geometry also raises isChanged; Name and Visible do not. World builds its matrix fresh on
 * each read from the rotation (with origin), then the scale, then the translation by pos. The
 * stored transform field is kept and flagged but does not feed World. TransformedPos and
 * TranslatedPos derive positions from these matrices or straight from pos.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using System.Xml.Linq;

namespace Rennovia
{
    public class TransformableObject : Transformable, Xmlable
    {
        protected string name;
        protected Vector2 pos;
        protected Vector2 scale;
        protected Vector3 rot;
        protected Vector3 origin;
        protected Matrix transform;
        /// <summary>
        /// Set true by each geometry setter; nothing in this class clears it.
        /// </summary>
        protected bool isChanged;
        protected bool visible;

        public string Name { get { return name; } set { name = value; } }
        public bool Visible { get { return visible; } set { visible = value; } }

        public virtual Vector2 Pos { get { return pos; } set { pos = value; isChanged = true; } }
        public float PosX { get { return Pos.X; } set { Pos = new Vector2(value, Pos.Y); } }
        public float PosY { get { return Pos.Y; } set { Pos = new Vector2(Pos.X, value); } }
        public virtual Vector2 Scale { get { return scale; } set { scale = value; isChanged = true; } }
        public virtual Vector3 Rotation3D { get { return rot; } set { rot = value; isChanged = true; } }
        public Vector3 Origin { get { return origin; } set { origin = value; isChanged = true; } }
        public Matrix Transform { get { return transform; } set { transform = value; isChanged = true; } }

        /// <summary>
        /// Pitch, Yaw and Roll write rot directly, so an override of the virtual Rotation3D setter
        /// does not see these changes, unlike PosX and PosY, which go through Pos.
        /// </summary>
        public float Pitch { get { return rot.X; } set { rot.X = value; isChanged = true; } }
        public float Yaw { get { return rot.Y; } set { rot.Y = value; isChanged = true; } }
        public float Roll { get { return rot.Z; } set { rot.Z = value; isChanged = true; } }

        public virtual Matrix RotationMat { get { return MathFunctions.RotMatrixFromVec(rot, origin); } }
        public virtual Matrix Translation { get { return Matrix.CreateTranslation(new Vector3(pos, 0)); } }
        /// <summary>
        /// XNA matrices act on row vectors, so a point is rotated about origin first, then scaled
        /// with Z left at 1, then moved by pos.
        /// </summary>
        public virtual Matrix World { get { return RotationMat * Matrix.CreateScale(new Vector3(scale, 1)) * Translation; } }

        /// <summary>
        /// Runs the zero point through World: with scale (2, 2), pos (10, 5) and a rotation matrix
        /// that leaves the zero point in place, the result is (10, 5).
        /// </summary>
        public virtual Vector2 TransformedPos { get { return Vector2.Transform(Vector2.Zero, World); } }
        /// <summary>
        /// Ignores rotation and scale entirely: pos with Z set to 0.
        /// </summary>
        public virtual Vector3 TranslatedPos { get { return new Vector3(pos, 0); } }
        /// <summary>
        /// Non-virtual alias that reads the virtual TranslatedPos, so a subclass override shows
        /// through here too.
        /// </summary>
        public Vector3 TranslatedPos3D { get { return TranslatedPos; } }

        public TransformableObject()
        {
            name = "";
            // Starts at one because a zero scale would make CreateScale flatten X and Y,
            // collapsing every point World transforms onto the translation.
            scale = Vector2.One;
            transform = Matrix.Identity;
            visible = true;
        }

        public virtual void Import(XElement node)
        {
            XElement elm = RennoviaGlobal.FirstElement(node.Elements("Name"));
            if (elm != null)
                name = elm.Value;
        }

        public virtual void Export(XmlWriter writer)
        {
            writer.WriteElementString("Name", name);
        }
    }
}
