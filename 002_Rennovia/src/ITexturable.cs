using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
	public interface Textureable
	{
		/// <summary>
		/// Only required method for this interface.  Sets a texture with texture units between
		/// 0 and 1.
		/// </summary>
        void SetTexture(Texture2D texture, Vector2 uv, Vector2 dimensions);
	}
}
