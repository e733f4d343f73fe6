/*
 * Splits a rectangle of the given width and height into an equal grid of TexturedQuads, each
 * placed at its own offset, so a render target can be drawn in pieces. SetTesselation rebuilds the
 * grid from a degree, and Quads exposes the result.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Rennovia
{
    public class TesselatedQuad
    {
        List<TexturedQuad> quadList;
        float quadWidth;
        float quadHeight;
        int width;
        int height;
        int degree;
        int numQuads;
        SceneManager graphics;

        public int Degree
        {
            get { return degree; }
            set { degree = value; }
        }

        public int perAxis
        {
            get
            {
                // numQuads is 2^(degree-1), halved to give the count per axis. Degree 1 or 2 gives
                // 1, degree 3 gives 2 (a 2×2 grid) and degree 4 gives 4. Degree 0 truncates
                // numQuads to 0 and also gives 1.
                if (numQuads <= 1)
                    return 1;
                return numQuads / 2;
            }
        }

        public List<TexturedQuad> Quads { get { return quadList; } }

        /** Creates a tesselated quad made of Textured Quads covering the whole target **/
        public TesselatedQuad(SceneManager graphicsDevice, int targetWidth, int targetHeight, int tesselationDegree)
        {
            width = targetWidth;
            height = targetHeight;
            graphics = graphicsDevice;
            quadList = new List<TexturedQuad>();
            SetTesselation(tesselationDegree);
        }

        public void SetTesselation(int tesselationDegree)
        {
            degree = tesselationDegree;
            quadList.Clear();
            numQuads = (int)Math.Pow(2.0f, degree - 1);
            float perAxis = 1.0f / this.perAxis;
            // Each cell is width / perAxis wide, for example 320×240 for a 640×480 target at
            // degree 3.
            quadWidth = width * perAxis;
            quadHeight = height * perAxis;

            // The outer loop walks x and the inner loop walks y, so quads are added column by
            // column.
            for (int i = 0; i < this.perAxis; i++)
            {
                for (int j = 0; j < this.perAxis; j++)
                {
                    Vector3 topLeft = new Vector3(i * quadWidth, j * quadHeight, 0.0f);
                    Color color = new Color(255, 255, 255, 255);
                    quadList.Add(new TexturedQuad(graphics, null, null, topLeft, new Vector2(topLeft.X,topLeft.Y), quadWidth, quadHeight, width, height, color));
                }
            }
        }
    }
}
