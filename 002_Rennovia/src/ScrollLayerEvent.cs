/*
 * Scrolls the tiles of a TileLayer sideways by a fixed speed on each Update and wraps tiles that
 * leave the view. FindPositions records the tiles' horizontal extent, which leftward wrapping
 * uses. Layers that are not TileLayers are not touched.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    /// <summary>
    /// An event that controls scrolling a layer (usually the bg layer) as the camera moves.
    /// </summary>
    public class ScrollLayerEvent : Event
    {
        protected Layer layer;
        protected float basePos;
        protected float speed;
        protected float distance; //distance is calculated by leftmost vector and rightmost vector
        protected Vector2 leftMost;
        protected Vector2 rightMost;

        protected bool movingRight { get { return (speed > 0.0f); } }


        public ScrollLayerEvent(ObjectLayer objectLayer, Layer scrollLayer, float scrollSpeed, string eventName)
            :base(objectLayer, eventName)
        {
            layer = scrollLayer;
            speed = scrollSpeed;
            FindPositions();
        }

        /// <summary>
        /// Must be called if a layer is added dynamically in the middle of the game
        /// </summary>
        public void FindPositions()
        {
             // Each tile counts as reaching one scaled width on each side of PosX. For example,
             // PosX 100, Width 32 and Scale.X 2 span 36 to 164.
             leftMost = new Vector2(float.MaxValue, 0.0f);
             rightMost = new Vector2(float.MinValue, 0.0f);

            if (layer is TileLayer)
            {
                TileLayer t = (TileLayer)layer;

                float width;
                foreach (Tile tile in t.Tiles)
                {
                    width = (tile.Width * tile.Scale.X);
                    if (leftMost.X > tile.PosX - width)
                        leftMost.X = tile.PosX - width;
                    if (rightMost.X < tile.PosX + width)
                        rightMost.X = tile.PosX + width;
                }
            }
            distance = rightMost.X - leftMost.X;
        }

        public override void Update()
        {
            if (layer is TileLayer)
            {
                TileLayer t = (TileLayer)layer;

                float w;//tile width
                foreach (Tile tile in t.Tiles)
                {
                   w = (tile.Width * tile.Scale.X);

                    // A speed of zero or below scrolls left. Here reposit simplifies to
                    // rightMost.X, so with rightMost.X 164 a wrapped tile moves 164 units right.
                    if(movingRight == false)
                    {
                        float leftBound = 0.0f - w;
                        if (tile.PosX + layer.Deviation.X <= leftBound)
                        {
                            float reposit = rightMost.X - leftBound - w;
                            tile.PosX += reposit;
                        }
                    }
                    else
                    {
                        // A tile at or past the camera's bottom-right X is moved back by PersWidth
                        // plus its unscaled width.
                        if (tile.PosX >= camera.BottomRightPos.X)
                             tile.PosX -= camera.PersWidth + tile.Width;
                    }

                    // Every tile moves by speed after any wrap.
                    tile.PosX += speed;
                }
            }
        }
    }
}
