/*
 * Declares a 3D rotation for rotatable objects, with a read-only origin and its transformed form.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Rennovia
{
	public interface Rotatetable
	{
        Vector3 Rotation3D { get; set; }
        Vector3 Origin { get; }
        Vector3 TransformedOrigin { get; }
	}
}
