/*
 * Defines the Praxus enemy and its teleporting caster AI. Each Praxus clones a template tile that
 * is loaded once from XML and shared. CanUpdateAI returns false until the hero comes within 128
 * units on both axes, and Praxus ignores damage while teleporting. PraxusAI cycles through three
 * states from Update. Switch shrinks the sprite, moves it to a random floor spot inside the camera
 * and grows it back. Charge builds flame or lightning particles for chargeTime. Attack fires the
 * matching projectile and then starts a new Switch.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    internal class Praxus : BipedalEnemy
    {
        /// <summary>
        /// Template shared by every Praxus; it is built on the first LoadTile and cleared by
        /// FreeStatics, so the next construction reloads it from XML.
        /// </summary>
        protected static Tile baseTile = null;
        /// <summary>
        /// Latches true on first contact and is never reset here, so from then on only freezing,
        /// falling, standing up or death block CanUpdateAI.
        /// </summary>
        protected bool seenEnemy;

        protected override float iceResistance { get { return 0f; } }

        public Praxus(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            LoadTile();

            SetDifficultyParams();
            // Creating the AI also loads its particle layers and projectile and attempts a first
            // teleport.
            ai = new PraxusAI(this);
            SetDifficultyParams();

            useFire = true;
            seenEnemy = false;
        }

        public override void Dispose()
        {
            base.Dispose();
            ai.Dispose();
        }

        protected override void RecoverFromDamage()
        {
            takingDamage = false;
        }
        public override void Update()
        {
            base.Update();

            CheckSeenEnemy();
        }

        public static void FreeStatics()
        {
            baseTile = null;
        }

        public override bool CanUpdateAI()
        {
            return !isFrozen && !fallenDown && !standingUp && !isDead && seenEnemy;
        }
        protected virtual void CheckSeenEnemy()
        {
            // Both axes must be under 128 at once; a hero offset of (100, -150) does not yet count
            // as seen.
            if (!seenEnemy && Math.Abs(DirFromHero.X) < 128f && Math.Abs(dirFromHero.Y) < 128f)
                seenEnemy = true;
        }
        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // No damage is taken mid-teleport; otherwise damage goes through with stun forced off,
            // whatever the caller passed.
            if (ai.State == PraxusAI.PraxusStates.Switch)
                return false;
            return base.TakeDamage(giver, damage, false);
        }

        protected override void HandleDeath()
        {
            // Runs on every call while dead, so Die is called repeatedly with the centre position
            // and an (18, 32) spread.
            if (!isDead)
                return;
            Die(CentrePos, new Vector2(18f, 32f));
        }
        protected override void SetDeathAnimation()
        {
            // The AI stops its emitters and disposes its projectile when the death animation
            // starts.
            base.SetDeathAnimation();
            ((PraxusAI)ai).DestroyParticles();
        }
        protected override void SetDifficultyParams()
        {
            // Health is 30 on normal, 20 on Easy and 50 on Hard; both health and maxHealth are set
            // to it.
            float healthVal = 30f;

            if (Parasitus.GameDifficulty == Difficulty.Easy)
                healthVal = 20f;
            if (Parasitus.GameDifficulty == Difficulty.Hard)
                healthVal = 50f;

            health = maxHealth = healthVal;
        }
        protected void LoadTile()
        {
            if (baseTile == null)
            {
                string xmlPath = StringHelper.Home + "Characters\\\\Enemies\\\\praxus.xml";
                node = RennoviaGlobal.GetRootNode(xmlPath);
                baseTile = new Tile(charLayer);
                baseTile.Import(node);
                // Animations come in pairs: each odd index becomes the mirror of the even one
                // before it, so the count must be even or Animations[i + 1] runs out of range.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i + 1], baseTile.Animations[i]);
                // Every mirrored (odd) animation is shifted 14 units in X; this is done once on
                // the template, so each clone inherits it.
                for (int i = 0; i < baseTile.Animations.Count; i++)
                {
                    if (i % 2 != 0)
                        baseTile.Animations[i].AddDeviation(new Vector2(14f, 0f));
                }
            }
            // Each instance gets its own tile copied from the template, so HandleSwitch can scale
            // it separately.
            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);
            // Standing and crawling use different rectangles, and the body mask starts from the
            // standing one.
            standardMaskInfo = new RectMaskInfo(new Vector2(36f, 36f), new Vector2(12f, 64f));
            crawlMaskInfo = new RectMaskInfo(new Vector2(40f, 64f), new Vector2(12f, 24f));
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);
            SetMaskCat();
            charLayer.AddTile(tile);
        }
    }

    /// <summary>
    /// Update calls projectile.Update every frame and then the handler for the current state; the
    /// state changes only through SetSwitch, SetCharge and SetAttack.
    /// </summary>
    public class PraxusAI : EnemyAI
    {
        public class PraxusStates : IAIStates
        {
            public const int Charge = 0;
            public const int Switch = 1;
            public const int Attack = 2;

        }
        public class PraxusAttacks
        {
            /// <summary>
            /// nextAttack holds one of these values, drawn with Gus.NextInt(0, 2).
            /// </summary>
            public const int Lightning = 0;
            public const int Flame = 1;
        }

        /// <summary>
        /// Time accumulated in the current state; it is reset whenever a state begins.
        /// </summary>
        protected float counter;
        /// <summary>
        /// Read from the variables file; Charge lasts this long, and the Attack timings are
        /// fractions of it.
        /// </summary>
        protected float chargeTime;

        /// <summary>
        /// Teleport destination chosen by SetSwitch; it is applied once the sprite has shrunk below
        /// zero width.
        /// </summary>
        protected Vector2 nextPos;
        /// <summary>
        /// True while the sprite narrows during Switch, false while it widens again.
        /// </summary>
        protected bool shrinking;

        /// <summary>
        /// Limits the projectile to one launch per Attack state.
        /// </summary>
        protected bool launched;

        protected int nextAttack;
        protected PraxusAttacks attack;

        private CustomParticleSystem lightningParticles;
        private CustomParticleSystem flameParticles;
        private CustomParticleSystem sparks;

        private RodanProjectile projectile;

        public PraxusAI(BipedalEnemy ownerCharacter)
            : base(ownerCharacter, StringHelper.Home + "Variables\\Praxus\\PraxusAI.txt")
        {
            LoadParticles();
            SetSwitch();
        }

        public override void ResetAI()
        {
            // Enters Charge and then tries a teleport; if no valid spot is found, Praxus stays in
            // Charge.
            SetCharge();
            SetSwitch();
        }
        protected void LoadParticles()
        {
            string rootPath = StringHelper.Home + "Effects\\\\praxuselectric.xml";
            XElement node = RennoviaGlobal.GetRootNode(rootPath);
            lightningParticles = new CustomParticleSystem(character.SceneManager,
                Vector3.Zero, objectLayer.LayerCamera, 2, character.Name + "Lightning");
            lightningParticles.Import(node);

            sparks = new CustomParticleSystem(character.SceneManager, Vector3.Zero,
                objectLayer.LayerCamera, 2, character.Name + "Sparks");
            sparks.Import(node);
            // Sparks reuse the lightning settings but last a quarter as long.
            sparks.Settings.Duration = new TimeSpan(sparks.Settings.Duration.Ticks / 4);

            rootPath = StringHelper.Home + "Effects\\\\praxusfire.xml";
            node = RennoviaGlobal.GetRootNode(rootPath);
            flameParticles = new CustomParticleSystem(character.SceneManager,
                Vector3.Zero, objectLayer.LayerCamera, 2, character.Name + "Fire");
            flameParticles.Import(node);

            // All emitters start off; SetCharge turns on only the one for the chosen attack.
            DisableParticles();

            character.SceneManager.AddLayer(lightningParticles);
            character.SceneManager.AddLayer(flameParticles);
            character.SceneManager.AddLayer(sparks);

            projectile = new RodanProjectile(character);
        }
        public override void Dispose()
        {
            base.Dispose();
            projectile.Dispose();
            sceneManager.RemoveAndDisposeLayer(flameParticles);
            sceneManager.RemoveAndDisposeLayer(lightningParticles);
            sceneManager.RemoveAndDisposeLayer(sparks);
        }

        public override void SetVariables()
        {
            List<string> list = StringHelper.GetVariables(varPath);
            // Only the first line is used, as a whole number; Convert.ToInt32 throws
            // FormatException on text that is not numeric.
            chargeTime = Convert.ToInt32(list[0]);
        }
        protected void SetAttack()
        {
            // Uses animation 5 when DirFromHero.X is positive and 4 otherwise.
            character.Tile.SetAnimation(character.DirFromHero.X > 0f ? 5 : 4);
            base.state = PraxusStates.Attack;
            launched = false;
            counter = 0f;
        }

        protected void SetCharge()
        {
            this.counter = 0f;

            character.SetAnimation(0);
            base.state = PraxusStates.Charge;

            SoundEngine.PlaySound("praxuslaugh");

            // A repeat of the previous attack is redrawn once, which makes repeats less likely but
            // still possible.
            int prevAttack = nextAttack;

            nextAttack = Gus.NextInt(0, 2);

            if (nextAttack == prevAttack)
                nextAttack = Gus.NextInt(0, 2);

            switch (nextAttack)
            {
                case PraxusAttacks.Flame:
                    flameParticles.AutoAdding = true;
                    break;
                case PraxusAttacks.Lightning:
                    lightningParticles.AutoAdding = true;
                    // For lightning, the projectile also prepares its LightningDevs, which
                    // HandleCharge uses as spark positions.
                    projectile.SetupLightningDev();
                    break;
            }
            
            SetParticlePos();
        }

        protected void SetParticlePos()
        {
            switch (nextAttack)
            {
                case PraxusAttacks.Flame:
                    // The flame emitter sits 24 units from the centre along Y, the lightning
                    // emitter 16, and the sparks follow the lightning emitter.
                    flameParticles.Pos = this.character.CentrePos;
                    flameParticles.PosY += 24f;
                    return;
                case PraxusAttacks.Lightning:
                    lightningParticles.Pos = this.character.CentrePos;
                    lightningParticles.PosY += 16f;
                    sparks.Pos = lightningParticles.Pos;
                    return;
            }
        }
        public void DisableParticles()
        {
            flameParticles.AutoAdding = false;
            lightningParticles.AutoAdding = false;
            sparks.AutoAdding = false;
        }
        public void DestroyParticles()
        {
            DisableParticles();
            projectile.Dispose();
        }
        protected void SetSwitch()
        {
            // The destination is the current X plus a random multiple of 64, at the current Y; a
            // zero offset is redrawn once, so it can still come out zero.
            nextPos = new Vector2(Gus.NextInt(-4, 5) * 64, PosY);
            if (nextPos.X == 0)
                nextPos.X = Gus.NextInt(-4, 5) * 64;
            nextPos.X += PosX;

            // The candidate box is 4 units shorter than Praxus, so floor directly beneath it does
            // not count as overlapping terrain in the next test.
            RectangleF rect = new RectangleF(nextPos.X,
                nextPos.Y, character.Rect.Dimensions.X, character.Rect.Dimensions.Y - 4f);

            // A failed test leaves the state unchanged; from Attack, HandleAttack calls SetSwitch
            // again on each later update until a spot passes.
            if (!RectangleF.IsCollision(rect, objectLayer.LayerCamera.Rect))
                return;

            if (terrain.IsCollidingWithRest(rect) != null)
                return;

            // A box 2 units taller than Praxus must hit terrain, which means there is floor just
            // below the spot; with height 64, the 60-high box must be clear and the 66-high box
            // must collide.
            rect.Height = character.Rect.Dimensions.Y + 2f;

            if (terrain.IsCollidingWithRest(rect) == null)
                return;

            counter = 0f;
            base.state = PraxusStates.Switch;

            shrinking = true;
            // Gravity stays off for the whole teleport and is restored in HandleSwitch once full
            // width returns.
            character.BodyMask.TerrainObject.IgnoreGravity = true;
        }

        protected void HandleAttack()
        {
            this.counter += timeDelta;

            // SetAttack resets the counter, so with chargeTime 90 the projectile fires after 30
            // and a teleport is tried from 60 onwards.
            if (this.counter > chargeTime / 3f && !launched)
            {
                launched = true;
                projectile.Launch(nextAttack == PraxusAttacks.Lightning ?
                    RodanProjectile.ProjType.Lightning : RodanProjectile.ProjType.Fire, Vector2.Zero);
            }

            if (this.counter > chargeTime / 1.5f)
            {
                SetSwitch();
            }
        }
        protected void HandleCharge()
        {
            if (nextAttack == PraxusAttacks.Lightning)
            {
                // For lightning, one spark is emitted at each LightningDevs point on every update
                // of the charge.
                for (int i = 0; i < projectile.LightningDevs.GetLength(0); i++)
                {
                    for (int j = 0; j < projectile.LightningDevs.GetLength(1); j++)
                    {
                        Vector3 pos = new Vector3(projectile.LightningDevs[i, j].X,
                            projectile.LightningDevs[i, j].Y, 0f);
                        sparks.AddParticle(pos, Vector3.Zero);
                    }
                }
            }

            SetParticlePos();

            counter += timeDelta;
            // Once chargeTime has passed, all emitters stop before the attack animation starts.
            if (counter > chargeTime)
            {
                DisableParticles();
                SetAttack();
            }
        }
        protected void HandleSwitch()
        {
            // The step scales with frame time and is negative while shrinking.
            float delta = (float)timeDelta * 0.05f;
            if (shrinking)
                delta *= -1;

            // Moving X by half the width change keeps the sprite centred as it narrows or widens;
            // width 48 and delta -0.05 move X right by 1.2 while scale X drops by 0.05.
            PosX -= (delta * tile.Dimensions.X) * 0.5f;

            tile.Scale += new Vector2(delta, 0);

            // Widening past full width ends the teleport: scale clamps to 1, gravity returns and a
            // new charge begins. Narrowing below zero flips to widening and moves Praxus to
            // nextPos.
            if (tile.Scale.X > 1f)
            {
                tile.Scale = new Vector2(1f);
                character.BodyMask.TerrainObject.IgnoreGravity = false;
                SetCharge();
            }
            else if (tile.Scale.X < 0f && shrinking)
            {
                shrinking = false;
                Pos = nextPos;
            }
        }

        public override void Update()
        {
            // The projectile is updated whatever the state, so a launched shot keeps moving
            // through Switch and Charge.
            projectile.Update();
            switch (base.state)
            {
                case PraxusStates.Charge:
                    HandleCharge();
                    break;
                case PraxusStates.Switch:
                    HandleSwitch();
                    break;
                case PraxusStates.Attack:
                    HandleAttack();
                    break;
            }
        }
    }
}
