using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;


namespace Parasitus
{
    /// <summary>
    /// HudBar
    /// 
    /// Handles sprites of two types,
    /// - Fixed to screen position, container & background bar
    /// - Variable, responsible for showing actual data
    /// </summary>
    public class HudBar
    {
        private Matrix transform;
        private Vector3 dev;

        private float barScale;         //scale (float, 1 unit length = 1 char of font 9px)

        private float maxValue;         //Maximum health value to reach ( = 37 * barScale pixels)
        private float currentValue;     //current health value. Approaches target health over time

        private bool horizontal;

        private Color colour;

        //Layer (only 1 is created for all bar items)
        private ObjectLayer objectLayer;
        private TileLayer tLayer;

        //Tiles
        private Tile frame;     //static
        private Tile bar;       //scaled

        /// <summary>
        /// Creates a new Hud bar
        /// </summary>
        /// <param name="objLayer">An appropriate ObjectLayer for this bar</param>
        /// <param name="tileLayer">The TileLayer which is to contain tiles for this bar</param>
        /// <param name="barColour">The colour of the bar</param>
        /// <param name="screenDev">The position of the bar, in screen pixel coords</param>
        /// <param name="scaleOfBar">Length scale of the bar</param>
        /// <param name="max">The value shown by a full bar</param>
        /// <param name="isHorizontal">Whether the bar runs horizontally</param>
        public HudBar(ObjectLayer objLayer, TileLayer tileLayer, Color barColour, Vector2 screenDev,
            float scaleOfBar, float max, bool isHorizontal)
        {
            objectLayer = objLayer;

            maxValue = max;
            barScale = scaleOfBar;
            horizontal = isHorizontal;
            colour = barColour;

            tLayer = tileLayer;
            dev = new Vector3(screenDev, 0);

            InitTiles();
        }

        /// <summary>
        /// Builds the bar and frame tiles from hud.png and adds both to the tile layer. It is
        /// called once from the constructor.
        /// </summary>
        protected void InitTiles()
        {
            Texture2D hudTexture = objectLayer.SceneManager.Media.CreateTexture2DFromFile("hud.png");

            Vector2 textureTileSize = Vector2.Zero;
            textureTileSize.X = 9; textureTileSize.Y = 9;

            if (horizontal)
            {
                // The bar sprite is one pixel long along the bar axis, so its scale on that axis
                // is its length in pixels.
                bar = new Tile(tLayer, //parent layer
                hudTexture, //bar texture
                new Rectangle(37, 0, 1, 3), //1-length bar sprite
                textureTileSize, //immaterial for tiles
                Vector3.Zero, //start position
                Vector2.One, //start scale
                Vector3.Zero, //start rotation
                false, false);
            }
            else
            {
                bar = new Tile(tLayer, //parent layer
                hudTexture, //bar texture
                new Rectangle(37, 0, 3, 1), //1-length bar sprite
                textureTileSize, //immaterial for tiles
                Vector3.Zero, //start position
                Vector2.One, //start scale
                Vector3.Zero, //start rotation
                false, false);
            }

            textureTileSize.X = 8; textureTileSize.Y = 8;

            if (horizontal)
            {
                frame = new Tile(tLayer, //parent layer
                    hudTexture, //bar texture
                    new Rectangle(0, 64, 40, 5), //container bar sprite
                    textureTileSize, //immaterial for tiles
                    Vector3.Zero, //start position
                    Vector2.One, //start scale
                    Vector3.Zero, //start rotation
                    false, false);
            }
            else
            {
                frame = new Tile(tLayer, //parent layer
                    hudTexture, //bar texture
                    new Rectangle(64, 0, 5, 38), //container bar sprite
                    textureTileSize, //immaterial for tiles
                    Vector3.Zero, //start position
                    Vector2.One, //start scale
                    Vector3.Zero, //start rotation
                    false, false);
            }

            bar.SetVertColour(-1, colour);
            if (horizontal)
            {
                // Only the frame is stretched here. CalculateBars sets the bar's length on each
                // update.
                frame.Scale *= new Vector2(barScale, 1f);
            }
            else
            {
                frame.Scale *= new Vector2(1f, barScale);
            }

            tLayer.AddTile(bar);
            tLayer.AddTile(frame);

        }

        /// <summary>
        /// Call this once per frame. The bar moves toward target gradually, not in one step.
        /// </summary>
        public void UpdateBar(float target)
        {
            CalculateBars(target);
            // Both tiles share one translation to the screen position given to the constructor.
            Matrix.CreateTranslation(ref dev, out transform);
            if (objectLayer.CinematicsOn)
            {
                // During cinematics the bar is moved far off screen rather than hidden, so the
                // state set by SetVisible is left untouched.
                transform = Matrix.CreateTranslation(new Vector3(100000f, 100000f, 1000000f));
            }
            bar.Transform = transform;
            frame.Transform = transform;

            bar.Update(0.0f);
            frame.Update(0.0f);
        }

        /// <summary>
        /// Moves currentValue a fixed 0.4 per unit of TimeDelta toward target. It can therefore
        /// step past target and settle within one step of it rather than exactly on it. A negative
        /// target counts as 0, and values above maxValue are capped. maxValue must be non-zero
        /// because it divides.
        /// </summary>
        protected virtual void CalculateBars(float target)
        {
            float pixelsPerFrame = objectLayer.TimeDelta * 0.4f;
            if (target < 0)
                target = 0;

            if (currentValue < target)
                currentValue += pixelsPerFrame;
            if (currentValue > target)
                currentValue -= pixelsPerFrame;
            if (currentValue > maxValue)
                currentValue = maxValue;


            // Worked: barScale 2, maxValue 100 and currentValue 50 give a full length of 74 and a
            // bar scale of 37.
            float fullBarLength = 37f * barScale;
            float scaleOfBar = (currentValue / maxValue) * fullBarLength;

            if (horizontal)
            {
                bar.Scale = new Vector2(scaleOfBar, 1f);
            }
            else
            {
                bar.Scale = new Vector2(1f, scaleOfBar);
            }
        }

        /// <summary>
        /// Sets visibility of all bar items for this HUD bar.
        /// </summary>
        public virtual void SetVisible(bool isVisible)
        {
            bar.Visible = isVisible;
            frame.Visible = isVisible;
        }
    }
}
