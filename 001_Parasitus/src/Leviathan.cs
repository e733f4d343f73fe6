/*
 * Runs a flying boss made of two imported actors, a body and wings. After each base update, Update
 * copies the torso limb's world transform to the wings so the two move together. Health depends on
 * game difficulty. The LeviathanAI created in LoadActor drives movement, strikes and four
 * LeviathanMinion summons placed at the camera corners. On death, SetDeathAnimation destroys the
 * minions and picks a drift direction. HandleDeath then drifts, wobbles and re-aims, while Die and
 * DeathFade darken every limb of both actors to black, fade them out and spray fire. A full fade
 * changes stage to "Mountain".
 */
using System;
using System.Linq;
using Rennovia;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace Parasitus
{
    public class Leviathan : SegmentedEnemy
    {
        #region members

        public const float deathCounterLimit = 200;
        public const int anim_Wait = 0;
        public const int anim_ThunderCall = 1;
        public const int anim_Strike = 2;
        public const int anim_SummonMinions = 3;
        public const int anim_Charge = 4;

        protected float deathCounter;
        /// <summary>
        /// Death fire layer, fed by hand from DeathFade while useFire is set, and removed in
        /// Dispose.
        /// </summary>
        protected FireParticleSystem fire;
        protected TweenActor wings;
        protected Limb torso;
        protected float collStrength = 5f;

        protected LeviathanMinion[] minions;

        #region minion
        /// <summary>
        /// nextTarget is a unit drift direction used only while dead; counter times how long it has
        /// been followed.
        /// </summary>
        protected Vector2 nextTarget;
        protected float counter;

        #endregion

        protected override float iceResistance
        {
            get { return 1; }
        }
        #endregion

        #region properties

        /// <summary>
        /// True if any of the minions is active; the AI does not summon again while this holds.
        /// </summary>
        public bool ActiveMinions
        {
            get
            {
                for (int c = 0; c < minions.Length; c++)
                {
                    if (minions[c].IsActive)
                        return true;
                }
                return false;
            }
        }

        public TweenActor Wings { get { return wings; } }

        #endregion

        #region constructors

        public Leviathan(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            LoadActor();

            // set health
            float health = 80;
            if (Parasitus.GameDifficulty == Difficulty.Hard)
                health = 100;
            else if (Parasitus.GameDifficulty == Difficulty.Easy)
                health = 50;

            maxHealth = this.health = health;

            SetVariables();

            // Gravity is off both here and on the body mask set in LoadActor.
            IgnoreGravity = true;
            isUnflinching = true;

            // dispose
            useFire = true;
            // The fire duration below is cut to a third of its ticks.
            fire = new FireParticleSystem(SceneManager, Vector3.Zero, camera, 1, "DeathFire");
            fire.Settings.Duration = new TimeSpan(fire.Settings.Duration.Ticks / 3);
            fire.AutoAdding = false;
            SceneManager.AddLayer(fire);

            SetBossAnxietyBGM();
        }

        #endregion

        #region methods

        public override void ThrowBack()
        {
            return;
        }

        public override void Dispose()
        {
            base.Dispose();
            SceneManager.RemoveAndDisposeLayer(fire);
            ai.Dispose();
        }

        protected void FindNextTarget()
        {
            // Starts from dirFromHero, adds a random offset of up to 80 on each axis, then
            // normalizes. If dirFromHero is short compared with 80, the random part decides the
            // heading.
            nextTarget = dirFromHero;
            int bound = 80;
            nextTarget += new Vector2(Gus.NextInt(-bound, bound), Gus.NextInt(-bound, bound));
            nextTarget.Normalize();
            counter = 0;
        }

        protected override void CompletelyFaded()
        {
            GameScreen.ChangeStage("Mountain");
            
            base.CompletelyFaded();
        }

        protected override void HandleDeath()
        {
            if (!isDead)
                return;

            // Drifts 3 units per unit of timeDelta along the current target.
            float speed = timeDelta * 3;
            Pos += speed * nextTarget;

            float freq = 0.01f;
            float ampl = 0.3f;
            // Adds a sine and cosine wobble of at most 0.3 on each axis.
            Pos += new Vector2((float)Math.Sin(TimeHelper.GetRandTicks * freq) * ampl, (float)Math.Cos(TimeHelper.GetRandTicks * freq) * ampl);


            counter += timeDelta;
            int c = (int)counter;
            c %= 10;
            // Despite its name, this holds the centre-bottom point; it is passed as dev, which Die
            // here does not read.
            Vector2 rand = new Vector2(this.CentrePos.X, rectMask.BottomLeftPos.Y);
            // Plays the explosion on frames where the whole part of counter is a multiple of 10.
            if (c == 0)
            {
                SoundEngine.PlaySound("GrenadeLauncherExplosion");
            }
            
            // Re-aims after 50 units; FindNextTarget resets counter, which also restarts the sound
            // timing.
            if (counter > 50)
            {
                FindNextTarget();
            }

            // The (32, 40) argument is the jitter range that DeathFade uses for fire particle
            // positions.
            Die(rand, new Vector2(32, 40));
        }

        public override void Destroy()
        {
            base.Destroy();
            SoundEngine.PauseBGM();
        }

        public override void Die(Vector2 dev, Vector2 rand)
        {

            // This happens on the first call only, as in the base death flow: clear states, leave
            // terrain collision and restart fading.
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
                hasFaded = false;
            }

            // Fades at 1.5 per unit of timeDelta, and darkens both the body and the wing limbs.
            float fadeGradient = 1.5f * timeDelta;
            fade -= fadeGradient;

            if (fade < 0)
                fade = 0;

            foreach (Limb limb in actor.Limbs)
            {
                DeathFade(limb, rand);
            }

            foreach (Limb limb in wings.Limbs)
            {
                DeathFade(limb, rand);
            }
        }

        protected override void SetDeathAnimation()
        {
            base.SetDeathAnimation();
            // Speeds both actors up to 5, picks the first drift target and removes every minion.
            actor.TimeMultiplier = 5;
            wings.TimeMultiplier = 5;
            FindNextTarget();

            foreach (LeviathanMinion minion in minions)
                minion.Destroy();
        }

        protected override void DeathFade(Tile tile, Vector2 rand)
        {
            // Picks a random offset within ±rand on each axis for this limb's fire particle.
            Vector2 devTemp = new Vector2(Gus.NextInt((int)-rand.X, (int)rand.X), Gus.NextInt((int)-rand.Y, (int)rand.Y));

            // The byte cast drops the fraction, e.g. a fade of 2.9 becomes 2.
            byte f = (byte)fade;
            // In phase one, fade is shown as a grey vertex colour. At 2.5 or less the tile turns
            // black, fade restarts at 255 and phase two uses it as alpha, calling CompletelyFaded
            // when it truncates to 0. fade is shared by all limbs, so the limb that crosses the
            // threshold resets it for the limbs after it.
            if (hasFaded)
            {
                tile.SetVertColour(-1, new Color(0, 0, 0, (int)f));
                if (f == 0)
                    CompletelyFaded();
            }
            else
            {
                tile.SetVertColour(-1, new Color(f, f, f));
                if (fade - 2.5 <= 0)
                {
                    tile.SetVertColour(-1, Color.Black);
                    fade = 255;
                    hasFaded = true;
                }
            }

            //fire
            float speed = 32;
            // Each velocity component is a random integer step times 32.
            Vector3 v = new Vector3(Gus.NextInt(-4, 5) * speed, Gus.NextInt(-4, 5) * speed, 0);

            if (useFire)
                fire.AddParticle(new Vector3(CentrePos + devTemp, 0), v);
        }

        protected void LoadActor()
        {
            wings = new TweenActor(SceneManager, Vector3.Zero, camera, 0, "Leviathan_Wings");
            string path = StringHelper.Home + "Characters\\\\Enemies\\\\LeviathanWings.xml";
            node = RennoviaGlobal.GetRootNode(path);
            wings.Import(node);
            wings.TimeMultiplier = 3;
            wings.Anims[0].Loop = true;

            actor = new TweenActor(SceneManager, Vector3.Zero, camera, 1, "Leviathan");
            path = StringHelper.Home + "Characters\\\\Enemies\\\\Leviathan.xml";
            node = RennoviaGlobal.GetRootNode(path);
            actor.Import(node);
            actor.TimeMultiplier = 3;
            actor.Anims[0].Loop = true;
            actor.FaceLeftDev = new Vector3(24, 0, 0);
            actor.FaceRight = false;

            bodyMask = new RectangularMask(this, new Vector2(152, 88), new Vector2(24, 64), 100);
            BodyMask.TerrainObject.IgnoreGravity = true;
            BodyMask.TerrainObject.Mass = 10000;

            // ai is created only after both actors exist, because the LeviathanAI constructor
            // freezes and greys both of them.
            ai = new LeviathanAI(this);

            torso = actor.FindLimb("torso");

            SceneManager.AddLayer(wings);
            SceneManager.AddLayer(actor);
            IgnoreGravity = true;
            bodyMask.TerrainObject.IgnoreNotSolid = true;
            // The body mask's terrain object is switched off, so it stays out of terrain handling.
            bodyMask.TerrainObject.IsActive = false;

            // Four minions are built once and reused; ActivateMinions places them and
            // SetDeathAnimation destroys them.
            minions = new LeviathanMinion[4];
            for (int i = 0; i < minions.Length; i++)
                minions[i] = new LeviathanMinion(this);
        }

        protected override void RecoverFromDamage()
        {
            // Does not call the base; it only clears takingDamage and keeps mask gravity off.
            takingDamage = false;

            // stop him from falling off platforms
            MaskIgnoreGravity = true;
        }

        public override void Update()
        {
            // Minions update before the boss so they run even while the boss is dead.
            for (int i = 0; i < minions.Length; i++)
                minions[i].Update();

            base.Update();

            wings.FaceRight = true;
            // Runs after base.Update so the wings take the torso's transform after it has moved
            // this frame.
            wings.Transform = torso.World;
        }

        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // State 5 is the statue state: a hit wakes the boss instead of hurting it.
            if (ai.State == 5)
            {
                (ai as LeviathanAI).Awake();
                return false;
            }

            return base.TakeDamage(giver, damage, stun);
        }

        public void ActivateMinions()
        {
            // Places one minion at each corner of the camera view. The top two sit 48 below the
            // top, and the right one 32 inside the width. The bottom two sit 24 above the bottom
            // edge.
            minions[0].Activate(new Vector2(camera.TopLeftTarget.X, camera.TopLeftTarget.Y + 48));
            minions[1].Activate(new Vector2(camera.TopLeftTarget.X + camera.PersWidth - 32, camera.TopLeftTarget.Y + 48));
            minions[2].Activate(new Vector2(camera.BottomRightTarget.X, camera.BottomRightTarget.Y - 24));
            minions[3].Activate(new Vector2(camera.TopLeftTarget.X, camera.BottomRightTarget.Y - 24));
        }
        #endregion
    }
}
