/*
 * Builds a motion-blur trail for one tile by adding translucent copies of it to the same tile
 * layer. Update places every copy at the source's position and transform, and runs each copy's
 * animation a fixed time further behind than the copy before it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace Rennovia 
{
    public class MotionTile
    {
        TileLayer tileLayer;
        Tile origTile;
        Tile[] tiles;
        int degree;
        int spread;

        public MotionTile(TileLayer tileLayerOwner, Tile sourceTile, int degreeOfBlur, int degreeSpread)
        {
            origTile = sourceTile;
            degree = degreeOfBlur;
            tileLayer = tileLayerOwner;
            spread = degreeSpread;

            tiles = new Tile[degreeOfBlur];
            for (int i = 0; i < degreeOfBlur; i++)
            {
                // Alpha is 255 - (180 + 10(i+1)): copy 0 gets 65, copy 1 gets 55, and each later
                // copy is 10 lower.
                byte colour = (byte)(255 - (180 + 10 * (i + 1)));
                tiles[i] = new Tile(sourceTile.Owner);
                tiles[i].CloneInfo(sourceTile);
                tiles[i].SetVertColour(-1, new Color(255, 255, 255, (int)colour));
                tileLayer.AddTile(tiles[i]);
            }
        }

        public void Update()
        {
            float t = origTile.CurrentAnimation.AnimCounter;
            int f = origTile.CurrentAnimation.CurFrame;
            for (int i = 0; i < degree; i++)
            {
                tiles[i].CurAnim = origTile.CurAnim;

                // t and f carry over between iterations, so copy i lags (i+1)*spread behind the
                // source. With a counter of 10 and a spread of 4, copies get t = 6, then 2, then
                // -2.
                t -= spread;

                if (t < 0)
                {
                    // Steps back one frame at a time, wrapping from 0 to the last frame and adding
                    // the copy's current frame length, until t is non-negative. Frame and counter
                    // are written only when t went below zero.
                    while (t < 0)
                    {
                        f--;
                        if (f < 0) f = origTile.CurrentAnimation.NumFrames - 1;
                        t += tiles[i].CurrentFrame.AnimLength;
                    }
                    tiles[i].CurrentAnimation.CurFrame = f;
                    tiles[i].CurrentAnimation.AnimCounter = t;
                }

                tiles[i].Pos = origTile.Pos;
                tiles[i].Transform = origTile.Transform;
            }
        }
    }//End class
}//End namespace
