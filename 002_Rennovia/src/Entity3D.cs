using Microsoft.Xna.Framework;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace Rennovia
{
	public class Entity3D: Xmlable
    {
		public bool IsActive { get { return isActive; } }
		protected Vector3 pos;
		protected string name, identifier;
		protected bool isChanged,isActive;
		// flag for if name or position has changed in a visual-editor session.. (to be used in saving procedure).
       
		public virtual Vector3 Pos { get { return pos; } set { pos = value; } }
		/// <summary>
		/// These go through the virtual Pos setter so subclasses see every single-axis change.
		/// </summary>
		public float PosX { get { return Pos.X; } set { Pos = new Vector3(value,Pos.Y,Pos.Z); } }
		public float PosY { get { return Pos.Y; } set { Pos = new Vector3(Pos.X, value, Pos.Z); } }
		public float PosZ { get { return Pos.Z; } set { Pos = new Vector3(Pos.X, Pos.Y, value); } }
        public string Name { get { return name; } set { name = value; } }
		public string Identifier { get { return identifier; } set { identifier = value; } }
		/// <summary>
		/// The constructor. Just sets the name to default.
		/// </summary>
		public Entity3D()
		{
			name = "";
		}
		/// <summary>
		/// Only the name is restored, taken from the first Name element anywhere below the node.
		/// Export writes the same single element.
		/// </summary>
		public virtual void Import(XElement node)
		{
			var model = node;

			name = RennoviaGlobal.FirstElement(model.Descendants("Name")).Value;
		}
		public virtual void Export(XmlWriter writer)
		{
			writer.WriteElementString("Name", name);
		}
    } 
}
