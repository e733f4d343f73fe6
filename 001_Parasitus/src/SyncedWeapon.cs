/*
 * A weapon whose drawn tile copies the owner's tile position, transform, animation and current
 * frame, so the weapon stays in step with the owner's attack pose. Hits are found with a rectangle
 * mask placed around the owner: enemies inside it take damage through Weapon.SetDamage, and
 * destroyable tiles inside it are struck. This class never assigns tile or mask itself, so
 * Visible, UpdateTile and CheckCollision depend on both being set before they run.
 */
using Microsoft.Xna.Framework;
using Rennovia;
using Microsoft.Xna.Framework.Graphics;

namespace Parasitus
{
    public class SyncedWeapon : Weapon
    {
        protected Tile tile; // 3d representation of weapon characters attack

        protected RectangleTerrain mask; // Collision mask
        /// <summary>
        /// Extra offset added to the mask after it is placed relative to the owner.
        /// </summary>
        protected Vector2 dev;

        public Tile Tile { get { return tile; } }

        public override bool Visible
        {
            get { return tile.Visible; }
            set { tile.Visible = value; }
        }

        public SyncedWeapon(BipedalCharacter ownerCharacter)
            : base(ownerCharacter)
        {
        }

        protected virtual void UpdateTile()
        {
            tile.Pos = owner.Tile.Pos;
            // The transform, animation and frame are copied after the position, so the tile
            // matches the owner's current frame exactly.
            tile.Transform = owner.Tile.Transform;
            tile.CurAnim = owner.Tile.CurAnim;
            tile.CurrentFrame.Deviation = owner.Tile.CurrentFrame.Deviation;
            tile.CurrentAnimation.CurFrame = owner.Tile.CurrentAnimation.CurFrame;

            // These aren't being updated externally
            tile.Update(0);
        }

        protected override void StartAttack(ButtonPress press)
        {
            base.StartAttack( press );
            // The tile is synced after the base class has picked the new attack animation, so the
            // weapon shows that animation straight away.
            UpdateTile();
        }

        protected override void CheckCollision()
        {
            // The mask is shifted left by half its width and up by a quarter of its height from
            // the owner. Example: a 40 by 80 mask gives an offset of (20, 20).
            mask.Pos = owner.Pos - new Vector2(mask.Dimensions.X / 2, mask.Dimensions.Y / 4);
            mask.Pos += dev;
            mask.Update();

            // Enemy collision
            foreach ( TerrainObject tc in Terrain.CollisionObjects )
            {
                // Only character-attached collision objects whose owner is not a hero count as
                // enemies.
                if (tc.AttachedToCharacter && tc.OwnerCharacter != null && tc.OwnerCharacter.IsHero == false)
                {
                    BipedalCharacter enemy = tc.OwnerCharacter as BipedalCharacter;

                    // An invulnerable enemy is skipped only once the current animation has already
                    // hurt something.
                    if (enemy.IsDead || (enemy.Invulnerable && hurtWithCurrentAnim)) continue;

                    if (enemy != null && enemy.IsColliding(mask.MainRect))
                    {
                        SetDamage(enemy, Vector2.Zero);
                        // The flag marks that this animation has landed a hit, which SetDamage and
                        // the check above both read.
                        hurtWithCurrentAnim = true;
                    }
                }
            }

            // Destroyable tile collision
            foreach (DestroyableTile tile in ObjectLayer.DestroyableTiles)
            {
                if (RectangleF.IsCollision(mask.MainRect, tile.Rect))
                {
                    // The hit is reported from the owner's centre.
                    tile.TakeHit(owner.CentrePos);
                }
            }
        }
    }
}
