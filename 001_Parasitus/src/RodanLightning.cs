/*
 * Plays a three-frame lightning strike for a BipedalEnemy owner. Launch places three 512-pixel
 * bitmaps at the owner's feet and shows the first. Each Update fades the visible bitmaps, reveals
 * the next one in turn, and then damages a hero overlapping a narrow collision quad. Update must
 * be called each frame after Launch and does nothing while inactive.
 */
using System;
using Rennovia;
using Microsoft.Xna.Framework;

namespace Parasitus
{
    public class Lightning
    {
        protected const int lightningStrength = 5;
        protected Tile[] tiles;
        protected TileLayer tileLayer;
        /// <summary>
        /// Per-tile brightness: 255 at launch, fading to 0.
        /// </summary>
        float[] counter;
        protected BipedalEnemy owner;

        bool isActive;
        public bool IsActive { get { return isActive; } set { isActive = false; } }

        protected Quad quad;

        public Lightning(TileLayer sourceLayer, BipedalEnemy ownerRodan)
        {
            owner = ownerRodan;
            tiles = new Tile[3];
            tileLayer = sourceLayer;
            counter = new float[tiles.Length];

            for (int c = 0; c < tiles.Length; c++)
            {
                var tileTexture = owner.SceneManager.Media.CreateTexture2DFromFile("lightning" + (c + 1) + ".png");

                tiles[c] = new Tile(owner.ObjectLayer.AdditiveLayer, tileTexture, new Rectangle(0, 0, 512, 512), Vector2.Zero, new Vector3(256, 512, 0), Vector2.One, Vector3.Zero, false, false);
                tiles[c].Visible = false;
                tileLayer.AddTile(tiles[c]);
            }

            //COLLISION

            quad = new Quad(owner.SceneManager, owner.ObjectLayer.LayerCamera, Vector3.Zero, 24, 512, new Color(000, 100, 000, 100));
            owner.ObjectLayer.PrimitiveLayer.AddObject(quad);
        }

        public void Dispose()
        {
        }
        /// <summary>
        /// All tiles share one position: the owner's centre X shifted by dev.X and back by half a
        /// tile width. Their top is 508 pixels above the bottom of the owner's rectangle, so each
        /// 512-pixel bitmap ends just below it. Each tile is randomly mirrored.
        /// </summary>
        public void Launch(Vector2 dev)
        {
            System.Random gen = new Random(TimeHelper.GetRandTicks);
            
            for (int c = 0; c < tiles.Length; c++)
            {
                tiles[c].Visible = false;
                tiles[c].Pos = new Vector2(owner.CentrePos.X, owner.Rect.MainRect.Y2);
                tiles[c].Pos += new Vector2(dev.X - tiles[0].Width/2, 0);
                tiles[c].PosY = owner.Rect.MainRect.Y2 - 508;
                tiles[c].MirrorHorizontal = System.Convert.ToBoolean(gen.Next(0,2));

                tiles[c].SetVertColour(-1, Color.White);
                counter[c] = 255;
                
            }
            tiles[0].Visible = true;
            isActive = true;

            SoundEngine.PlaySound("praxuslightning");
        }

        public void Update()
        {
            if (isActive == false) return;
            // Tiles are revealed strictly in order, so the first hidden tile ends the pass. Each
            // visible tile is tinted with its counter, which then drops by 12.25. After 11 updates
            // a tile is at 120.25, below 125, which reveals the next. When the third tile reaches
            // 0, after 21 of its updates, all tiles are hidden and the strike ends.
            for (int c = 0; c < tiles.Length; c++)
            {
                //Check if off
                if (tiles[c].Visible == false)
                {
                    break;
                }
                //Else, update it
                if (counter[c] < 0) counter[c] = 0;
                byte comp = (byte)counter[(c)];

                Color col = new Color(comp, comp, comp);
                tiles[c].SetVertColour(-1, col);

                counter[c] -= 12.25f;
                if (counter[c] < 0) counter[c] = 0;
                

                int next = c + 1; //Next lightning index
                if (next > 2) //If this is last bitmap
                {
                    //Check to clean up
                    if (counter[c] <= 0) //Then cleanup time
                    {
                        //deactivate all
                        for (int d = 0; d < tiles.Length; d++)
                        {
                            tiles[d].Visible = false;
                        }

                        isActive = false;
                        return;
                    }
                }
                else
                {
                    if (tiles[next].Visible == false)
                    {
                        //Check when to make it visible
                        if (counter[c] < 125)
                        {
                            tiles[next].Visible = true;
                        }
                    }
                }
                
                

            }

            CheckCollision();
        }

        /// <summary>
        /// The 24-pixel-wide quad is offset 244 (256 - 12) from the tile's left edge, which centres
        /// it on the 512-pixel bolt. Static objects and objects attached to a non-hero character
        /// are skipped. The first overlap ends the scan, and only a character-attached object takes
        /// 5 damage. This runs on every active update, so a hero standing in the bolt can be hit on
        /// each one.
        /// </summary>
        protected void CheckCollision()
        {
            quad.Pos = new Vector3(tiles[0].Pos, 0);
            quad.PosX += 244;
            
            foreach (TerrainObject obj in owner.ObjectLayer.Terrain.CollisionObjects)
            {
                if (obj.IsStatic == true) continue;
                if (obj.AttachedToCharacter == true && (obj.OwnerCharacter is BasicHero == false)) continue;
                if (RectangleF.IsCollision(this.quad.Rect, ((RectangleTerrain)obj).MainRect) == true)
                {
                    if (obj.AttachedToCharacter)
                    {
                        obj.OwnerCharacter.TakeDamage(null, 5, false);
                    }
                    return;
                }
            }
        }
    }
}
