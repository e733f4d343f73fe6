/*
 * Pairs a Texture2D with a CPU copy of its pixels, read once in the constructor. Later changes to
 * the texture do not show up in Data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class TextureData
    {
        Color[] texData;
        Texture2D texture;

        #region Property
        public Color[] Data
        {
            get { return texData; }
        }

        public Texture2D Texture
        {
            get { return texture; }
        }
        #endregion

        public TextureData(Texture2D tex)
        {
            texture = tex;
            texData = new Color[texture.Width * texture.Height];

            texture.GetData<Color>(texData); 
        }
    }
}
