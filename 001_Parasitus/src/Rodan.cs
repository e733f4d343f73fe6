/*
 * Defines the boss enemy Rodan and a small holder for values that scale with difficulty. The
 * constructor sets health from the game difficulty (50, 70 or 90) and loads a shared animation
 * tile once. It also creates a fire particle layer used by two Hexplosion effects, attaches
 * RodanAI and switches to boss music. Rodan plays no damage animation, takes no knock-back,
 * refuses damage while its AI reports invincibility and flashes red while invulnerable. On Destroy
 * it freezes in a fall pose; Die then moves it each update while the explosions play, and once it
 * has completely faded the game changes to the Factory stage.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class RodanDiffVariable
    {
        public float slashStrength;
        public float runSpeed;

        public RodanDiffVariable(int diff)
        {
            SetVariables(diff);
        }

        public void SetVariables(int diff)
        {
            // slashStrength grows by one per step of diff: diff 0 gives 5 and diff 2 gives 7. The
            // run speed is fixed.
            slashStrength = 5 + diff;
            runSpeed = 0.75f;
        }
    }

    public class Rodan : BipedalEnemy
    {
        /// <summary>
        /// Animation indices in rodan.xml: each left-facing one is followed by its right-facing one; 12 is the death fall
        /// </summary>
        public enum Anim
        {
            Walk = 0,
            Run = 2,
            RunRight = 3,
            Elem = 4,
            RightElem = 5,
            Slash = 6,
            RightSlash = 7,
            DrawSword = 8,
            DrawSwordRight = 9,
            Uppercut = 10,
            RightUpper = 11,
            ElemAttack = 14,
            RightElemAttack = 15,
            SummonUniverse = 16,
            SummonUniverseRight = 17
        }

        protected Cue burningCue;
        /// <summary>
        /// Shared by all Rodan instances and built only when null; FreeStatics clears it so the
        /// next Rodan reloads the XML.
        /// </summary>
        protected static Tile baseTile;

        protected FireParticleSystem fire;

        protected float deathCounter;

        protected Hexplosion[] hexplosions;

        protected override float iceResistance
        {
            get
            {
                return 60.0f;
            }
        }

        public Rodan(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // The maximumHealth argument is overridden here: Easy 50, Normal 70, Hard 90.
            float ohealth =  Parasitus.GameDifficulty == Difficulty.Normal ? 70 : Parasitus.GameDifficulty == Difficulty.Easy ? 50 : 90;
            health = maxHealth = ohealth;

            level = enemyLevel;

            hexplosions = new Hexplosion[2];

            LoadTile();

            isUnflinching = true;

            fire = new FireParticleSystem(SceneManager, Vector3.Zero, camera, 3, "RodanDeathFire");
            SceneManager.AddLayer(fire);
            // Halves the particle duration taken from the loaded settings.
            fire.Settings.Duration = new TimeSpan(fire.Settings.Duration.Ticks / 2);
            fire.AutoAdding = false;

            ai = new RodanAI(this, "");

            for (int i = 0; i < hexplosions.Length; i++)
            {
                // Both explosions share the fire layer; the last argument is 0 for the first and
                // 20 for the second.
                hexplosions[i] = new Hexplosion(fire, this, new Vector2(8, 12), 20 * i);
            }

            SetVariables();

            SetBossAnxietyBGM();
        }

        public override void Dispose()
        {
            // The fire layer is removed and disposed here because the constructor added it to the
            // scene manager.
            SceneManager.RemoveAndDisposeLayer(fire);

            base.Dispose();
        }

        protected override void CompletelyFaded()
        {
            // The stage change is requested before the base handling runs.
            GameScreen.ChangeStage("Factory");

            base.CompletelyFaded();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void SetVariables()
        {
            jumping.Inverse = true;

            string path = StringHelper.Home + "Variables\\Rodan\\";

            jumping.SetVariablesFromFile(path + "jumping.txt");

            base.SetVariables();
        }

        protected override void SetFreeze()
        {
            base.SetFreeze();
        }

        /// <summary>
        /// Left empty so no damage animation is set when Rodan is hit.
        /// </summary>
        protected override void SetTakeDamageAnim()
        {

        }

        protected void LoadTile()
        {
            String filePath = StringHelper.Home + "Characters\\\\Enemies\\\\rodan.xml";

            if (baseTile == null)
            {
                node = RennoviaGlobal.GetRootNode(filePath);
                baseTile = new Tile(charLayer);

                baseTile.Import(node);

                // Lengthens only the first frame of animation 7 (RightSlash), by a factor of five.
                baseTile.Animations[7].Frames[0].AnimLength *= 5;

                // Pairs each even-indexed animation with the one after it; this assumes an even
                // animation count, since an odd count would index past the end.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                {
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i], baseTile.Animations[i + 1]);
                }

                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                {
                    // Only even-indexed animations are shifted 8 to the left; animation 16
                    // (SummonUniverse) then gets an added deviation of 48 to the right.
                    baseTile.Animations[i].AddDeviation(new Vector2(-8, 0));
                }

                baseTile.Animations[16].AddDeviation(new Vector2(48, 0));
            }

            tile = new Tile(charLayer);
            // Each instance gets its own tile built from the shared base.
            tile.CloneInfo(baseTile);

            standardMaskInfo = new RectMaskInfo(new Vector2(32, 50), new Vector2(12, 38));
            crawlMaskInfo = new RectMaskInfo(new Vector2(40, 64), new Vector2(12, 24));

            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);

            SetMaskCat();

            // CurAnim is set to 1 before SetAnimation(0) chooses the starting animation.
            tile.CurAnim = 1;

            charLayer.AddTile(tile);

            SetAnimation(0);
        }

        public static void FreeStatics()
        {
            baseTile = null;
        }

        protected override void HandleInvulnerability()
        {
            if (!invulnerable)
            {
                return;
            }

            invinCounter++;

            // The tint follows |cos(counter × 50°)| × 255: counter 1 gives 163, counter 2 gives 44
            // and counter 9 gives 0, so green and blue flicker while red stays at 255.
            byte sinus = (byte)(Math.Abs(Math.Cos(MathHelper.ToRadians(invinCounter * 50)) * 255));

            if (invinCounter >= invinTime)
            {
                // When the time is up, full colour is restored and the counter is reset.
                invulnerable = false;
                sinus = 255;
                invinCounter = 0;
            }

            // Alpha is taken from vertex 0 so the flash leaves transparency unchanged.
            tile.SetVertColour(-1, new Color(255, (int)sinus, (int)sinus, (int)tile.VertColors[0].A));
        }

        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // Blocked damage returns false without calling the base.
            if (((RodanAI)ai).Invincible)
            {
                return false;
            }

            return base.TakeDamage(giver, damage, stun);
        }

        /// <summary>
        /// Empty so Rodan is never knocked back.
        /// </summary>
        public override void ThrowBack()
        {

        }

        protected override void RecoverFromDamage()
        {
            // Only clears the damage flag; the base recovery does not run.
            takingDamage = false;
        }

        public override void Destroy()
        {
            base.Destroy();

            // Pending states are cleared before the fall pose is set.
            states.Clear();

            // Frame 0 of animation 12 is updated once and then frozen, so a single pose is held
            // during the fall.
            tile.CurrentAnimation.CurFrame = 0;
            SetAnimation(12);
            tile.Update(0);
            tile.Animate = false;

            // The fall starts at a speed of -3, which Die raises toward 4; gravity and the terrain
            // object are switched off so that only Die moves the body.
            jumpSpeed = -3.0f;
            IgnoreGravity = true;
            rectMask.TerrainObject.IsActive = false;
            ((RodanAI)ai).DisableEffects();

            SoundEngine.PauseBGM();
        }

        public override void Die(Vector2 dev, Vector2 rand)
        {
            // Speed rises by 0.05 per time unit and is capped at 4; starting from -3, it takes 140
            // time units to reach the cap.
            jumpSpeed += timeDelta * 0.05f;

            if (jumpSpeed > 4.0f)
            {
                jumpSpeed = 4.0f;
            }

            PosY += timeDelta * jumpSpeed;

            float movement = timeDelta;

            // Drifts horizontally one unit per time unit in the facing direction.
            PosX = PosX + (FaceRight ? movement : -movement);

            for (int i = 0; i < hexplosions.Length; i++)
            {
                hexplosions[i].Update(timeDelta);
            }

            deathCounter += timeDelta;

            // An explosion sound plays each time more than 20 time units accumulate, and the
            // counter then restarts at 0.
            if (deathCounter > 20)
            {
                deathCounter = 0;
                SoundEngine.PlaySound("GrenadeLauncherExplosion");
            }

            base.Die(dev, rand);
        }
    }
}
