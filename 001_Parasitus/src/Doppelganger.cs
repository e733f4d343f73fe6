/*
 * Runs a boss enemy that picks its health from the game difficulty and hands its behaviour to a
 * DoppelGangerAI created in the constructor. Its animations are imported once into a static base
 * tile and cloned for each instance. Frame timings, offsets and collision masks are then adjusted
 * on the clone. On death it spins and drifts toward the AI's vortex, and once within 4 units a
 * countdown starts. The stage change is requested when the fade completes, and also by that
 * countdown if no change has been requested yet.
 */
using System;
using Microsoft.Xna.Framework;
using Rennovia;
using Microsoft.Xna.Framework.GamerServices;
 
namespace Parasitus
{
    class Doppelganger : BipedalEnemy 
    {
        #region Fields

        /// <summary>
        /// Animations come in pairs: each constant is the even index of a pair, and the odd index
        /// after it holds the mirrored partner set up in LoadTile.
        /// </summary>
        public const int anim_Stand = 0;
        public const int anim_StandShootUp = 22;
        public const int anim_Run = 2;
        public const int anim_Duck = 4;
        public const int anim_Jump = 8;
        public const int anim_Fall = 10;
        public const int anim_LongFall = 12;
        public const int anim_WallJump = 14;
        public const int anim_TakeDamage = 16;
        public const int anim_Flip = 18;
        public const int anim_Die = 20;

        public const int anim_Charge = 22;
        public const int anim_Uppercut = 24;
        public const int anim_Drop = 26;
        public const int anim_GetUp = 28;
        public const int anim_ShootUp = 30;
        public const int anim_Shoot = 32;

        /// <summary>
        /// Time, in timeDelta units, that HandleDeath waits after reaching the vortex before
        /// requesting the stage change itself.
        /// </summary>
        protected const float deathEndSafeguardTime = 400;

        /// <summary>
        /// Shared by all instances so the animation file is imported once; FreeStatics clears it so
        /// the next LoadTile imports it again.
        /// </summary>
        protected static Tile baseTile;
        protected bool seenEnemy;
        /// <summary>
        /// Set once the dying boss comes within 4 units of its vortex target; switches HandleDeath
        /// from drifting to counting down.
        /// </summary>
        protected bool atVortex;

        protected override float iceResistance { get { return 0; } }

        protected Vector2 deathPos;

        protected float chargeSpeed;
        protected float maxCharge = 3;
        protected float chargeAccel = 0.15f;

        /// <summary>
        /// Roll angle built up while dying, increasing by 10 per unit of timeDelta.
        /// </summary>
        protected float rot;

        protected float deathStageEndTimer;
        /// <summary>
        /// Set by BossDeadChangeStage so the countdown in HandleDeath does not request a second
        /// change.
        /// </summary>
        protected bool stageEndCalled;

        #endregion

        #region Constructor

        public Doppelganger(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // LoadTile runs before the AI is created, so the tile and body mask are already
            // assigned when DoppelGangerAI receives this character.
            LoadTile();
            ai = new DoppelGangerAI(this);
            // Overrides the maximumHealth given to the base: 55 on normal, 40 on Easy, 75 on Hard,
            // set as both current and maximum health.
            float healthum = 55;
            if (Parasitus.GameDifficulty == Difficulty.Easy)
            {
                healthum = 40;
            }
            if (Parasitus.GameDifficulty == Difficulty.Hard)
            {
                healthum = 75;
            }
            health = maxHealth = healthum;
            // The take-damage animation doubles as the death animation; HandleDeath supplies the
            // spin and drift.
            deathAnim = anim_TakeDamage;
            takeDamageAnim = anim_TakeDamage;
            fallDownAnim = anim_Die;
            standUpAnim = anim_GetUp;
            invinTime = 150;
            SetBossAnxietyBGM();
        }

        #endregion

        #region Methods

        #region Static

        public static void FreeStatics()
        {
            baseTile = null;
        }

        public override void Dispose()
        {
            base.Dispose();
            ai.Dispose();
        }

        protected override void CompletelyFaded()
        {
            ((DoppelGangerAI)ai).Vortex.AutoAdding = false;
            base.CompletelyFaded();
            BossDeadChangeStage();
        }

        /// <summary>
        /// Trial mode goes back to the main menu, otherwise to the Tower stage; stageEndCalled is
        /// set either way.
        /// </summary>
        private void BossDeadChangeStage()
        {
            if (Guide.IsTrialMode)
            {
                GameScreen.ChangeStage("gotomainmenu");
            }
            else
            {
                GameScreen.ChangeStage("Tower");
            }
            stageEndCalled = true;
        }

        #endregion

        protected void LoadTile()
        {
            if (baseTile == null)
            {
                string filePath = StringHelper.Home + "Characters\\Hero\\";
                filePath += "coat.xml";
                node = RennoviaGlobal.GetRootNode(filePath);
                baseTile = new Tile(charLayer);
                baseTile.Import(node);
                // Steps by two, pairing each even animation with the next odd one as its mirror;
                // this needs an even animation count, or Animations[i + 1] is out of range.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                {
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i], baseTile.Animations[i + 1]);
                }
                for (int i = 0; i < baseTile.Animations.Count; i++)
                {
                    // Only the even member of each pair gets the 14-unit horizontal offset.
                    if (i % 2 == 0)
                    {
                        baseTile.Animations[i].AddDeviation(new Vector2(14, 0f));
                    }
                }
            }
            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);
            tile.Origin = new Vector3(44, 64, 0);
            FixFrames();
            // Runs before SetMaskCat, so bodyMask is already assigned when SetMaskCat runs.
            CreateMasks();
            SetMaskCat();
            charLayer.AddTile(tile);
        }

        public override void Destroy()
        {
            SoundEngine.PauseBGM();
            base.Destroy();
        }

        protected override void HandleDeath()
        {
            if (!isDead)
            {
                return;
            }

            rot += timeDelta * 10;
            tile.Roll = rot;

            // Drift phase: the target is the vortex position shifted 16 down in Y. Example: vortex
            // (100, 200) and Pos (100, 100) give offset (0, 84), length 84, so the boss moves (0,
            // timeDelta) this frame.
            if (!atVortex)
            {
                Vector2 target = ((DoppelGangerAI)ai).Vortex.Pos;
                target.Y -= 16;
                target -= Pos;
                // Within 4 units the drift ends: the countdown starts at 400 and the AI finishes
                // its death, though the move below still runs this frame.
                if (target.Length() < 4)
                {
                    deathStageEndTimer = deathEndSafeguardTime;
                    atVortex = true;
                    ((DoppelGangerAI)ai).FinishDeath();
                }
                target.Normalize();
                Pos += target * timeDelta;
                float magnitude = 2;
                // Adds up to 2 units per axis along a sine/cosine path driven by the tick count,
                // so the approach wobbles.
                Pos += new Vector2((float)Math.Sin(TimeHelper.GetRandTicks * 1.5f) * magnitude, (float)Math.Cos(TimeHelper.GetRandTicks * 1.5f) * magnitude);
            }
            else
            {
                // When the countdown reaches zero and no change has been requested, the stage
                // changes from here; base.HandleDeath runs every frame in this phase.
                if (deathStageEndTimer > 0)
                {
                    deathStageEndTimer -= timeDelta;
                }
                else if (!stageEndCalled)
                {
                    BossDeadChangeStage();
                }

                base.HandleDeath();
            }
        }

        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // While the AI reports invincibility the hit is refused and false returned, without
            // calling the base handling.
            if (((DoppelGangerAI)ai).Invincible)
            {
                return false;
            }
            ((DoppelGangerAI)ai).DisableAttackParticles();
            return base.TakeDamage(giver, damage, stun);
        }

        public override void Update()
        {
            ((DoppelGangerAI)ai).UpdateParticles();
            base.Update();
        }

        protected override void SetDeathAnimation()
        {
            base.SetDeathAnimation();
            // Records where death began and starts the AI's death sequence; with gravity ignored
            // and the terrain mask off, only HandleDeath moves the body.
            deathPos = Pos;
            ((DoppelGangerAI)ai).SetDeath();
            IgnoreGravity = true;
            bodyMask.TerrainObject.IsActive = false;
        }

        protected void FixFrames()
        {
            // Odd indices are the mirrored partners, e.g. 21 pairs with anim_Die (20) and 3 with
            // anim_Run (2); the last dying frame is held for 1000.
            tile.Animations[21].LastFrame.AnimLength = 1000;

            float thunum = 0.75f;
            tile.Animations[3].FrameLengthMultiplier(thunum); // running
            tile.Animations[19].FrameLengthMultiplier(1000);
            tile.Animations[19].AddDeviation(new Vector2(0, 0f));
            tile.Animations[9].AddDeviation(new Vector2(0, 4));
            tile.Animations[11].AddDeviation(new Vector2(0, 4));
            tile.Animations[15].AddDeviation(new Vector2(0, -32));
            // 33 pairs with anim_Shoot (32); its frames run at a quarter of their length.
            tile.Animations[33].FrameLengthMultiplier(0.25f);

            SetMirrorFrames(new Vector2(-6, 0), 0);
        }

        protected void CreateMasks()
        {
            standardMaskInfo = new RectMaskInfo(new Vector2(34, 46), new Vector2(12, 42));
            crawlMaskInfo = new RectMaskInfo(new Vector2(32, 64), new Vector2(12, 24));
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);
        }

        public override void CheckAttack(TerrainObject coll, float strength)
        {
            // Assumes the struck object belongs to a BasicHero; the block check gets a tenth of
            // the strength, e.g. 20 becomes 2, and an unblocked hit deals the full 20 with stun.
            if (!((BasicHero)coll.OwnerCharacter).TryBlock(CentrePos, strength * 0.1f))
            {
                coll.OwnerCharacter.TakeDamage(this, strength, true);
            }
        }

        #endregion
    }
}
