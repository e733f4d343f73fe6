/*
 * Damages whatever overlaps a fixed rectangle. Each Update asks the owning layer's Terrain for a
 * hero hit and, failing that, for colliding enemies.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Rennovia
{
    public class Hazard
    {
        public RectangleF Rect { get; private set; }
        protected Vector2 pos;
        protected Vector2 dim;
        protected int dam;
        protected ObjectLayer owner;
        public Hazard(ObjectLayer objectLayer, Vector2 position, Vector2 dimensions, int damage)
        {
            this.owner = objectLayer;
            this.pos = position;
            this.dim = dimensions;
            this.dam = damage;
            // The rectangle is built once and pos and dim are not read again, so the hazard never
            // moves.
            this.Rect = new RectangleF(pos.X, pos.Y, dim.X, dim.Y);
        }
        public void Update()
        {
            // A hero hit returns early, so enemies in the same area take no damage on that update.
            Character hero = owner.Terrain.IsCollidingWithHero(this.Rect);
            if (hero != null)
            {
                hero.TakeDamage(null, dam, true);
                return;
            }
            List<TerrainObject> enemies = owner.Terrain.IsCollidingWithEnemies(this.Rect);
            if (enemies != null && enemies.Count > 0)
            {
                for (int i = 0; i < enemies.Count; i++)
                {
                    // Inactive enemies are skipped, and each active one takes the full damage
                    // through its owning character.
                    if (enemies[i].IsActive)
                    {
                        enemies[i].OwnerCharacter.TakeDamage(null, dam, true);
                    }
                }
            }
        }
    }
}
