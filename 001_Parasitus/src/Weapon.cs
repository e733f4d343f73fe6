/*
 * Base melee weapon for a hero, tracking an attack chain and a combo meter. Attack calls
 * CanAttack, which advances attackState up to FinalAttackState. StartAttack then picks the
 * animation for that step, and SetAttack plays it on the owner. Collision code calls SetDamage,
 * and only a hit that lands updates score, charge and the combo bar through HandleScoreCombo.
 * Update drains the bar every frame, and an empty bar resets the combo to level 0. A bar that
 * reaches its ceiling powers up one level, which raises the owner's score multiplier. Finish
 * resets the chain.
 */
using System;
using System.Linq;
using Rennovia;
using Microsoft.Xna.Framework;

namespace Parasitus
{
    public class Weapon
    {
        protected float recoverRate;
        protected bool isAttacking;

        /// <summary>
        /// Current fill of the combo meter. It lies between the level's floor and ceiling, and
        /// drains towards 0.
        /// </summary>
        protected float comboBar; // Bar filling up
        /// <summary>
        /// Step in the attack chain: 0 when idle, then 1 up to FinalAttackState.
        /// </summary>
        protected int attackState;
        protected int curAttackAnim;
        protected int lastFrame;    // Keep track of last frame running for collision
        /// <summary>
        /// Animation for each chain step, indexed by attackState minus one. It is not assigned in
        /// this class.
        /// </summary>
        protected int[] attackAnims;
        protected float strength;

        protected float comboDownRate;
        protected float comboUpRate;
        protected int comboCounter;
        /// <summary>
        /// Combo level that ComboTable values are read for. The score multiplier is this level plus
        /// one.
        /// </summary>
        protected int comboChargedCounter;
        protected float comboLevelMax;

        protected BasicHero owner;
        /// <summary>
        /// Whether the current attack animation has already dealt damage. It is cleared only when a
        /// different animation starts.
        /// </summary>
        protected bool hurtWithCurrentAnim;

        public virtual int FinalAttackState { get { return 4; } }
        public int AttackState { get { return attackState; } }
        public int AttackAnim { get { return curAttackAnim; } }

        public virtual bool CanFinishAttack
        {
            get
            {
                // A non-final step can finish once the owner's animation ends. The finishing step
                // also needs the owner on the ground.
                return (attackState != FinalAttackState && owner.Tile.CurrentAnimation.Finished) ||
                        (attackState == FinalAttackState && !owner.isAirborne && owner.Tile.CurrentAnimation.Finished);
            }
        }

        public bool InFinishingAttack { get { return attackState == FinalAttackState; } }

        public virtual bool Visible
        {
            get { return false; }
            set { }
        }

        public virtual void NewSceneCleanup()
        {
        }

        public virtual int GetWeaponIndex
        {
            get { return 0; } // weapon 0 is primary
        }

        public BipedalCharacter OwnerCharacter { get { return owner; } }
        public SceneManager SceneManager { get { return owner.SceneManager; } }
        public ObjectLayer ObjectLayer { get { return owner.ObjectLayer; } }
        public Camera Camera { get { return owner.ObjectLayer.LayerCamera; } }
        public Terrain Terrain { get { return owner.Terrain; } }
        protected float timeDelta { get { return owner.ObjectLayer.TimeDelta; } }
        public float ComboBar { get { return comboBar; } }
        public int ComboCounter { get { return comboCounter; } }
        public float ComboMax { get { return comboLevelMax; } }

        public bool IsAttacking { get { return isAttacking; } }

        public Weapon(BipedalCharacter ownerCharacter)
        {
            // The explicit cast throws if the character is not a BasicHero.
            owner = (BasicHero)ownerCharacter;
            // comboChargedCounter is still 0 here, so the level 0 values are loaded.
            SetComboParamsFromLevel();
        }

        public void SetComboParamsFromLevel()
        {
            ComboLevelInfo levelInfo = ComboTable.GetLevelInfo(comboChargedCounter);
            comboDownRate = levelInfo.fDownRate;
            comboUpRate = levelInfo.fUpRate;
            comboLevelMax = levelInfo.fCeiling;
            // Every level change resets the bar to the new level's floor. A power-up therefore
            // starts the next level at its floor, not at the overflow.
            comboBar = levelInfo.fFloor;
        }

        public virtual void Update()
        {
            comboBar -= comboDownRate * timeDelta;

            // Rest combo counter
            if (comboBar < 0.0f)
            {
                comboCounter = 0;
                comboChargedCounter = 0;
                comboBar = 0.0f;
                
                SetComboParamsFromLevel();

                // An emptied bar also drops the score multiplier back to 1.
                owner.ScoreMultiplier = 1;
            }
        }

        public void AddToCombo(float barRate)
        {
            comboCounter++;

            // Example: a hit that removed 10 health at an up rate of 2 adds 20 to the bar.
            comboBar += barRate * comboUpRate;

            if (comboBar >= comboLevelMax)
            {
                // Reaching the ceiling moves up a level, which resets the bar to the new floor.
                PowerUp();
            }

            ObjectLayer.AddToComboDialog(barRate * comboUpRate);
        }

        public virtual void PowerUp()
        {
            comboChargedCounter++;

            // Example: after a second power-up the level is 2, so scores are tripled.
            owner.ScoreMultiplier = comboChargedCounter + 1;

            SetComboParamsFromLevel();
        }

        public virtual void Finish()
        {
            isAttacking = false;
            attackState = 0;
        }

        /// <summary>
        /// Test button press against owners input commands,
        /// see if we can attack.
        /// </summary>
        public void Attack(ButtonPress press)
        {
            if (!CanAttack(press))
            {
                // CanAttack has side effects, so a successful check has already moved the chain
                // forward by the time StartAttack runs.
                return;
            }

            // Can attack, check which button press took place and try and match with an attack.
            StartAttack(press);
        }

        protected virtual void StartAttack(ButtonPress press)
        {
            // CanAttack has already incremented attackState, so step 1 uses entry 0.
            SetAttack(attackAnims[attackState - 1]);
        }

        protected void SetAttack(int anim)
        {
            int oldAnim = curAttackAnim;
            curAttackAnim = anim;

            if (oldAnim != curAttackAnim)
            {
                // Playing the same animation again keeps the flag, so that animation cannot count
                // as a fresh first hit.
                hurtWithCurrentAnim = false;
            }

            owner.SetAnimation(anim);
            isAttacking = true;
            lastFrame = 0;
        }

        public virtual bool CanAttack(ButtonPress press)
        {
            // Check we can attack
            if (attackState >= FinalAttackState)
            {
                return false;
            }

            if (owner.States.Contains(CharacterState.CRAWLING))
            {
                // Attacking from a crawl first brings the owner out of it.
                owner.ResetFromCrawl();
            }

            attackState++;

            return true;
        }

        protected virtual void CheckCollision()
        {

        }

        protected virtual float FindFinalStrength()
        {
            return strength;
        }

        public virtual void SetDamage(BipedalCharacter enemy, Vector2 collPoint)
        {
            SetDamage(enemy, collPoint, true);
        }

        public virtual void SetDamage(BipedalCharacter enemy, Vector2 collPoint, bool addCharge)
        {
            // Enemies that are down take no hits and give no score.
            if (enemy.IsDown) return;

            float enemyHealth = enemy.Health;
            float finalStrength = FindFinalStrength();
            bool damageDelt = false;

            if (!enemy.IsTakingDamage)
            {
                // attackState 4 marks the finishing blow.
                damageDelt = enemy.TakeDamage(owner, finalStrength, attackState == 4);
            }
            else
            {
                // Edge cases where multiple frames hit multiple enemies
                if (!hurtWithCurrentAnim && attackState != 1)
                {
                    // While the enemy is already reeling, an extra hit goes through only if this
                    // animation has not hit yet and this is not the first step. It is refused
                    // while InvinCounter is above 50, unless this is the finishing step or the
                    // owner is in animation 38.
                    if (enemy.InvinCounter > 50.0f && attackState != 4 && !owner.IsAnim(38))
                    {
                        damageDelt = false;
                    }
                    else
                    {
                        damageDelt = true;
                        enemy.ForceTakeDamage(owner, finalStrength, attackState == 4);
                    }
                }
            }

            // Score and combo change only when damage was actually dealt.
            if (!damageDelt)
            {
                return;
            }

            // Post Damage Events
            HandleScoreCombo(enemy, finalStrength, enemyHealth, addCharge);
        }

        public void HandleScoreCombo(BipedalCharacter enemy, float finalStrength, float origEnemyHealth, bool addCharge)
        {
            // Award a bonus if we dealt a fatal hurt
            if (enemy.IsDead)
            {
                owner.AddDeadEnemy();
            }

            // The bar grows by the health actually removed. Example: health falling from 30 to 18
            // gives 12.
            float barRate = origEnemyHealth - enemy.Health;

            owner.AddScore((int)finalStrength);

            if (addCharge)
            {
                owner.AddComboCharge(finalStrength);
            }

            AddToCombo(barRate);
        }

        protected virtual float BarRate()
        {
            return attackState;
        }
    }
}
