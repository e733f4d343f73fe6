/*
 * Spawns a row of enemies of one type the first time the event updates while active. Update calls
 * AddSentry once and then clears isActive, so the spawn happens a single time per activation.
 * AddSentry builds each enemy with a per-type health argument and the stored level. It places the
 * copies side by side starting at spawnPoint, applies the optional pickup and the inactive flag,
 * registers each enemy with the owner and then resets its AI.
 */
using System;

using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    class AddEnemyEvent : Event
    {
        protected Vector2 spawnPoint;
        protected int maxHealth;
        protected int amount;
        protected int level;
        protected string pickup;
        protected bool startActive;
        protected EnemyType enemyType;

        protected Vector2 patrolLeftLimit;
        protected Vector2 patrolRightLimit;

        public AddEnemyEvent(ObjectLayer objectLayer, EnemyType enemy, Vector2 spawnPosition, 
            int enemyLevel, int enemyAmount, bool initActive, string eventName, string pickupItem)
            : base(objectLayer, eventName)
        {
            enemyType = enemy;
            spawnPoint = spawnPosition;
            level = enemyLevel;
            amount = enemyAmount;
            startActive = initActive;
            removeOnMapChange = false; //never remove - the enemies are also not removed
            pickup = pickupItem;        

        }

        protected void AddSentry()
        {
            // Either global config switch makes the spawn a no-op, but Update still deactivates
            // the event afterwards.
            if (GameConfig.bDisableEnemies || GameConfig.bDisableEvents)
                return;

            Random rand = new Random(TimeHelper.GetRandTicks);

            for (int i = 0; i < amount; i++)
            {
                BipedalEnemy enemy = null;
                switch (enemyType)
                {
                    case EnemyType.Rodan:
                        // The second argument differs per type (80, 10 or 1) and is passed to the
                        // enemy's health parameter; Bird, for one, overwrites it with 3 in its own
                        // constructor.
                        enemy = new Rodan(owner, 80, level);
                        break;
                    case EnemyType.Runner:
                        enemy = new Runner(owner, 1, level);
                        break;
                    case EnemyType.Frank:
                        enemy = new Frank(owner, 1, level);
                        break;
                    case EnemyType.Worm:
                        enemy = new Worm(owner, 1, level);
                        break;
                    case EnemyType.Zombie:
                        enemy = new Zombie(owner, 10, level);
                        break;
                    case EnemyType.CorpseZombie:
                        // CorpseZombie reuses the Zombie class and is marked as a corpse; it is
                        // also exempt from the body-mask offset applied below.
                        enemy = new Zombie(owner, 10, level);
                        ((Zombie)enemy).SetCorpse();
                        break;
                    case EnemyType.Behemoth:
                        enemy = new Behemoth(owner, 1, level);
                        break;
                    case EnemyType.Gargoyle:
                        enemy = new Gargoyle(owner, 10, level);
                        break;
                    case EnemyType.Shepherd:
                        enemy = new Shepherd(owner, 10, level);
                        break;
                    case EnemyType.ShieldKnight:
                        enemy = new ShieldKnight(owner, 10, level);
                        break;
                    case EnemyType.Leviathan:
                        enemy = new Leviathan(owner, 10, level);
                        break;
                    case EnemyType.Praxus:
                        enemy = new Praxus(owner, 10, level);
                        break;
                    case EnemyType.Doppelganger:
                        enemy = new Doppelganger(owner, 10, level);
                        break;
                    case EnemyType.Tank:
                        enemy = new Tank(owner, 10, level);
                        break;
                    case EnemyType.Cyclops:
                        enemy = new Cyclops(owner, 10, level);
                        break;
                    case EnemyType.Bird:
                        enemy = new Bird(owner, 10, level);
                        break;
                    case EnemyType.Ghoul:
                        enemy = new Ghoul(owner, 10, level);
                        break;
                    case EnemyType.Bateman:
                        enemy = new Bateman(owner, 10, level);
                        break;
                }

                //offset position
                Vector2 pos = spawnPoint;
                // Each copy is shifted right by its own collision width, so amount 3 with a
                // 24-wide rect starts the enemies at X+0, X+24 and X+48.
                pos.X += i * enemy.Rect.Dimensions.X;

                // A pickup name of "none", in any letter case, leaves the enemy's PickupName at
                // its default.
                if (!pickup.Equals("none", StringComparison.CurrentCultureIgnoreCase))
                    enemy.PickupName = pickup;

                // Enemies spawned inactive stay idle until something else calls SetActive, as
                // BlockadeEvent does for enemies inside its arena.
                if (!startActive)
                    enemy.SetInActive();

                // The enemy is registered with the owner before its final position is assigned.
                owner.AddCharacter(enemy);

                // Non-boss enemies other than corpse zombies get their body mask's Deviation added
                // to the position; bosses and corpse zombies are placed exactly at the offset
                // point.
                if (!enemy.IsBoss && enemyType != EnemyType.CorpseZombie)
                    pos += enemy.BodyMask.Deviation;

                enemy.Pos = pos;
                // The AI reset comes last, after the position and the active state are final.
                enemy.AI.ResetAI();
            }
        }

        public override void Update()
        {

            if (!isActive)
                return;

            AddSentry();
            // Clearing isActive turns the spawn into a single action until the event is set active
            // again.
            isActive = false;
        }
    }
}
