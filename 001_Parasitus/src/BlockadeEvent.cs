/*
 * Locks the players into an arena until its enemies are beaten. While the owner's blockade is off,
 * the first hero to enter boundRect enables it with the stored min and max. That also wakes every
 * BipedalEnemy in the strip above min.Y, and in two-player games it teleports the other hero
 * beside the one who entered. While the blockade is on, each Update looks for a live enemy inside
 * the arena; when none is left, it disables the blockade and deactivates the event.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class BlockadeEvent : TriggerEvent
    {
        protected string areaName;

        protected Vector2 min, max;
        protected RectangleF rect;
        protected RectangleF boundRect;
        public BlockadeEvent(ObjectLayer objectLayer, Vector2 position, Vector2 boundDimensions, Vector2 blockadeMin, Vector2 blockadeMax, string eventName)
            : base(objectLayer, position, boundDimensions, eventName)
        {

            min = blockadeMin;
            max = blockadeMax;
            removeOnMapChange = false;
            // The strip spans min.X to max.X and the 192 units above min.Y; min (100, 400) and max
            // (600, 400) give x 100–600 and y 208–400.
            rect = new RectangleF(min.X, min.Y - 192, max.X - min.X, 192);

            boundRect = new RectangleF(position.X, position.Y, boundDimensions.X, boundDimensions.Y);
        }

        public override void Update()
        {
            if (!isActive)
                return;

            if (!owner.BlockadeEnabled)
            {
                // Nothing triggers while a map switch is under way.
                if (owner.SwitchingMap)
                    return;
                foreach (Hero hero in owner.Heroes)
                {
                    if (RectangleF.IsCollision(boundRect, hero.Character.Rect.MainRect))
                    {
                        owner.EnableBlockade(min, max);

                        foreach (Character character in owner.Characters)
                        {
                            if (character is BipedalEnemy && RectangleF.IsCollision(rect, character.Rect.MainRect))
                            {
                                BipedalEnemy active = (BipedalEnemy)character;
                                active.SetActive();
                            }
                        }

                        if (owner.Is2Player)
                        {
                            BasicHero basicHero = (BasicHero)hero;
                            // The partner reappears 48 units to the right of the hero who
                            // triggered the blockade.
                            basicHero.OtherHero.TeleportSpawn(hero.Character.Pos + new Vector2(48, 0));
                        }
                        // Only one hero triggers the blockade per update.
                        break;
                    }
                }
            }
            else
            {
                //disable blockade if theres no enemies left
                foreach (Character c in owner.Characters)
                {
                    if (c is BipedalEnemy)
                    {
                        BipedalEnemy e = (BipedalEnemy)c;
                        if (e.IsDead)
                            continue;
                        // An enemy holds the blockade unless it is dead or lies entirely outside a
                        // box running from min.X to max.X and from max.Y-192 to max.Y.
                        if (e.PosX > max.X)
                            continue;
                        if (e.PosX + e.Rect.Dimensions.X < min.X)
                            continue;
                        if (e.PosY > max.Y)
                            continue;
                        if (e.PosY + e.Rect.Dimensions.Y < max.Y - 192)
                            continue;

                        // A single live enemy inside that box keeps the blockade up for this
                        // frame.
                        return;
                    }
                }
                owner.DisableBlockade();
                isActive = false;
            }
        }
    }
}
