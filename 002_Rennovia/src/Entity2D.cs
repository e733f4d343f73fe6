/*
 * Holds the name, position and active and visible flags shared by 2D entities, and reads and
 * writes the name as a Name XML element. Position can be set whole or one axis at a time. The
 * per-axis setters go through the virtual Pos, so a subclass that overrides Pos also sees changes
 * made through PosX and PosY.
 */
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using System.Xml;

namespace Rennovia
{
    public abstract class Entity2D : Xmlable
    {
        protected string name;
        protected Vector2 pos;
        protected bool isActive, enabled, visible;

        public virtual Vector2 Pos { get { return pos; } set { pos = value; } }
        public float PosX { get { return Pos.X; } set { Pos = new Vector2(value, Pos.Y); } }
        public float PosY { get { return Pos.Y; } set { Pos = new Vector2(Pos.X, value); } }
        public string Name { get { return name; } set { name = value; } }
        public virtual bool IsActive { get { return isActive; } set { isActive = value; } }
        public bool Visible { get { return visible; } set { visible = value; } }

        public Entity2D()
        {
            name = "";
            isActive = true;
            visible = true;
        }

        /// <summary>
        /// When FirstElement gives null for the Name elements, the current name is kept, so
        /// importing a node without Name leaves the default empty string.
        /// </summary>
        public virtual void Import(XElement node)
        {
            XElement item = RennoviaGlobal.FirstElement(node.Elements("Name"));
            if (item != null)
                name = item.Value;
        }

        public virtual void Export(XmlWriter writer)
        {
            writer.WriteElementString("Name", name);
        }
    }
}
