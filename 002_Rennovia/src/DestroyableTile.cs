/*
 * Lets one terrain tile take hits and be destroyed. Each TakeHit that is accepted shakes the tile,
 * sprays dust and removes one point of health. When health reaches zero, Destroy starts a crumble
 * effect and runs the optional callback. Update must be called every frame: it runs the shake
 * until recoverTime has passed, and after destruction it fades the tile out. At 255 it removes the
 * tile and calls Dispose, which releases the two particle layers and the collision rectangle only
 * once.
 */
using Microsoft.Xna.Framework;
using System;

namespace Rennovia
{
    public class DestroyableTile
    {
        /// <summary>
        /// With maxHealth 3, the third accepted hit brings health to zero. recoverTime is the total
        /// TimeDelta that a shake lasts before the tile snaps back.
        /// </summary>
        protected const int maxHealth = 3;
        protected const int recoverTime = 50;

        public bool Disposed
        {
            get; private set;
        }

        protected RectangleTerrain rect;
        public RectangleF Rect
        {
            get { return rect.MainRect; }
        }

        protected Tile tile;
        protected CustomParticleSystem dust;

        protected CustomParticleSystem crumble;
        
        protected ObjectLayer owner;

        /// <summary>
        /// counter times the shake and, after destruction, the fade. It goes back to zero only when
        /// a shake ends, so any partly used shake time carries into the fade.
        /// </summary>
        protected float counter;
        protected bool takingHit;
        protected bool isDestroyed;
        
        protected int health;

        // Says particle only needs to be spawned once, if at all
        protected Vector3 centrePos;
        protected Vector3 dir;
        
        /// <summary>
        /// Saved at construction so the shake, which only moves PosX, can be undone exactly.
        /// </summary>
        protected Vector2 originalPos;

        protected OnDestroyTile destroyFunction;
        
        protected TileLayer tileLayer;
        
        public DestroyableTile(ObjectLayer objectLayer, Tile sourceTile, RectangleTerrain sourceRect, OnDestroyTile destroyFunc)
        {
            destroyFunction = destroyFunc;
            tile = sourceTile;
            rect = sourceRect;   
            owner = objectLayer;
            
            tileLayer = (TileLayer)tile.Owner;
           
            // Each tile gets its own dust and crumble layers, named after the tile. AutoAdding is
            // off, so they emit only when told to. Both layers are added to the scene manager
            // below and removed again in Dispose.
            System.Xml.Linq.XElement xelement = 
            RennoviaGlobal.GetRootNode(StringHelper.Home + "Effects\\\\dust.xml");
            dust = new CustomParticleSystem(owner.SceneManager, Vector3.Zero, owner.LayerCamera, 1, sourceTile.Name + "dust");
            dust.Import(xelement);
            dust.AutoAdding = false;
            dust.Depth = 3;
            dust.Pos = Vector2.Zero;
            
            xelement = RennoviaGlobal.GetRootNode(StringHelper.Home + "Effects\\\\crumble.xml");
            crumble = new CustomParticleSystem(owner.SceneManager, Vector3.Zero, owner.LayerCamera, 1, sourceTile.Name + "crumble");
            crumble.Import(xelement);
            crumble.AutoAdding = false;
            crumble.Depth = 3;
            
            originalPos = tile.Pos;

            health = maxHealth;
            
            owner.SceneManager.AddLayer(dust);
            owner.SceneManager.AddLayer(crumble);
            
            // Particle stuff
            
            // particle making:
            // use xna tool 50simpleparticle
            // save file, add model part of the tool proj
            // make emitter xml file
            centrePos = new Vector3(sourceRect.MainRect.Centre, 0);
        }

        public void Update()
        {           
            if (takingHit && !isDestroyed)
            {
                float amount = 1.0f;
                // The sine of a tick count that rises on every read makes the tile jitter left and
                // right, by up to TimeDelta each frame.
                amount = (float)Math.Sin(TimeHelper.GetRandTicks * 0.1f) * amount;
                
                counter += owner.TimeDelta;
                tile.PosX += amount * owner.TimeDelta;

                if (counter > recoverTime)
                {
                    // When the shake ends, the saved position is restored and counter is cleared,
                    // so the next hit starts a fresh shake.
                    tile.Pos = originalPos;
                    
                    counter = 0;
                    takingHit = false;
                }
            }

            if (isDestroyed)
            {
                counter += owner.TimeDelta;
            
                // After 150 the crumble stops emitting, while the tile keeps fading.
                if (counter > 150)
                {
                    crumble.AutoAdding = false;
                }
                
                // At 255 the alpha would reach zero, so the tile is removed and everything is
                // disposed. The early return skips the colour write.
                if (counter >= 255)
                {
                    tileLayer.RemoveTile(tile);
                    
                    Dispose(owner);
                    
                    return;
                }
                    
                // counter is below 255 here, so the cast stays in range. For example, counter 100
                // gives alpha 155.
                byte alpha = (byte)(255 - counter);
                tile.SetVertColour(-1, new Color(255, 255, 255, (int)alpha));
            }
        }

        public void TakeHit(Vector2 sourcePos)
        {
            // Hits that arrive during a shake are ignored, which limits damage to one point per
            // shake.
            if (takingHit)
            {
                return;
            }

            takingHit = true;

            health--;

            for (int i = 0, max = 5; i < max; i++)
            {
                // Each of the five dust particles gets dir, or its negation if the hit came from
                // right of the tile's centre.
                dust.AddParticle(centrePos, sourcePos.X > centrePos.X ? -dir : dir);
            }

            // takingHit was just set, and it is cleared only while the tile is not destroyed. So
            // once a hit destroys the tile, every later hit returns early.
            if (health <= 0)
            {
                Destroy();
            }
        }
        
        public void Destroy()
        {
            // The crumble is centred on the tile and starts emitting. Update turns it off again
            // once counter passes 150.
            crumble.AutoAdding = true;
            crumble.Pos = new Vector2(centrePos.X, centrePos.Y);

            isDestroyed = true;
            
            if (destroyFunction != null)
            {
                destroyFunction.Invoke();
            }
        }
        
        public void Dispose(ObjectLayer objLayer)
        {
            // This guard makes repeated calls harmless, so the layers and the collision rectangle
            // are removed only once.
            if (Disposed){
                return;
            }
            Disposed = true;
            
            objLayer.SceneManager.RemoveAndDisposeLayer(dust);
            owner.Terrain.RemoveCollisionObject(rect);
            owner.CurrentMap.CollisionObjects.Remove(rect);
            owner.SceneManager.RemoveAndDisposeLayer(crumble);
        }
    }
}
