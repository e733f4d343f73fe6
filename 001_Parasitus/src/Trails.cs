/*
 * Produces afterimages of a source tile by cycling through a fixed pool of cloned tiles. Each time
 * sep time units pass, the next pool tile is shown as a half-transparent copy of the source's
 * position, transform, animation and frame. Between copies, Update fades the pool tile that will
 * be reused next from alpha 128 toward 0. Start begins the cycle, Disable hides the whole pool,
 * and Dispose removes the clones from the object layer's tile layer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Parasitus
{
    public class Trails
    {
        protected List<Rennovia.Tile> tiles;
        protected Rennovia.Tile source;
        protected int sep;
        protected int currentTile;
        protected float counter;
        protected bool isActive;

        protected Rennovia.ObjectLayer owner;

        public Trails(Rennovia.ObjectLayer objectLayer, Rennovia.Tile sourceTile, int numTrails, int separation)
        {
            isActive = false;
            sep = separation;
            owner = objectLayer;

            source = sourceTile;
            tiles = new List<Rennovia.Tile>();

            for (int i = 0; i < numTrails; i++)
            {
                Rennovia.Tile t = new Rennovia.Tile(sourceTile.Owner);
                t.CloneInfo(sourceTile);
                tiles.Add(t);

                t.Visible = false;
                t.SetVertColour(-1, new Color(255, 255, 255, 128));
                // Animation is turned off, so each clone keeps the frame copied to it in
                // SetCurrentTile.
                t.Animate = false;
            }

            // The clones are added to the tile layer in reverse order, so the last clone is added
            // first.
            for (int i = numTrails - 1; i > -1; i--)
            {
                objectLayer.TileLayer.AddTile(tiles[i]);
            }
        }


        public void Start()
        {
            SetCurrentTile(0);
            isActive = true;
        }


        public void Dispose()
        {
            for (int i = 0; i < tiles.Count; i++)
            {
                owner.TileLayer.RemoveTile(tiles[i]);
            }
        }


        public void Disable()
        {
            isActive = false;
            foreach (Rennovia.Tile t in tiles)
            {
                t.Visible = false;
            }
        }


        protected void SetCurrentTile(int index)
        {
            // Writes the tile at currentTile, then advances currentTile with wraparound. With
            // three tiles, the order is 0, 1, 2, 0.
            tiles[currentTile].Visible = true;

            tiles[currentTile].Pos = source.Pos;
            tiles[currentTile].Transform = source.Transform;
            tiles[currentTile].CurAnim = source.CurAnim;
            tiles[currentTile].CurrentAnimation.CurFrame = source.CurrentAnimation.CurFrame;

            tiles[currentTile].SetVertColour(-1, new Color(255, 255, 255, 128));

            currentTile++;

            if (currentTile >= tiles.Count)
            {
                currentTile = 0;
            }

            counter = 0;
        }


        public void Update()
        {
            if (!isActive)
            {
                return;
            }

            // currentTile now points at the oldest copy. Example with sep 20: at counter 10, alpha
            // is 128 - 0.5*128 = 64, and it approaches 0 as counter nears sep.
            byte a = (byte)(128 - (counter / sep) * 128);

            tiles[currentTile].SetAlpha(a);

            tiles[currentTile].ComputeVertices();

            counter += owner.TimeDelta;

            // When the interval is over, the faded tile is reused as a fresh copy of the source
            // and the counter restarts.
            if (counter > sep)
            {
                SetCurrentTile(0);
            }
        }
    }
}
