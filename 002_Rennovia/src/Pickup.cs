/*
 * Base for collectible items. The constructor cuts a tile from a region of hud.png, builds a
 * movable collision rectangle that is subject to gravity, and registers both with the object
 * layer. Update keeps the tile on the rectangle's world transform. On the first frame the
 * rectangle touches the hero, it removes both objects, runs the subclass's OnCollect and plays a
 * sound. After that, Update returns at once.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public abstract class Pickup
    {
        protected Tile tile;
        protected ObjectLayer owner;
        protected RectangleTerrain rect;
        protected bool collected;
        protected abstract void OnCollect(BipedalCharacter hero);

        public Pickup(Vector2 origPos, ObjectLayer objectLayer, Vector2 uv, Vector2 dimensions)
        {
            owner = objectLayer;
            var texture = objectLayer.SceneManager.Media.CreateTexture2DFromFile("hud.png");

            tile = new Tile(
                owner,
                texture,
                new Rectangle((int)uv.X, (int)uv.Y, (int)dimensions.X, (int)dimensions.Y), 
                Vector2.Zero, 
                new Vector3(dimensions / 2, 0), 
                Vector2.One, 
                Vector3.Zero, 
                false, 
                false);

            rect = new RectangleTerrain(100, dimensions);

            rect.Interactable = false;
            rect.IgnoreGravity = false;
            rect.IsStatic = false;

            rect.Pos = origPos;

            objectLayer.TileLayer.AddTile(tile);
            objectLayer.Terrain.AddCollisionObject(rect);
            collected = false;
        }

        public void Dispose()
        {
            owner.TileLayer.RemoveTile(tile);
            owner.Terrain.RemoveCollisionObject(rect);

            
        }

        protected void HandleTile()
        {
            tile.Transform = rect.World;
        }

        public void Update()
        {
            if (collected)
                return;

            HandleTile();

            // The result is cast to BipedalCharacter, so a non-null object of another type throws;
            // null means no contact.
            BipedalCharacter hero = (BipedalCharacter)owner.Terrain.IsCollidingWithHero(rect.MainRect);
            if (hero != null)
            {
                Collect(hero);
                collected = true;
            }
        }

        protected void Collect(BipedalCharacter hero)
        {
            // Marked first, so Update ignores the pickup from here on.
            collected = true;
            Dispose();
            OnCollect(hero);
            SoundEngine.PlaySound("powerup");
        }

    
    }
}
