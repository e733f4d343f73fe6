/*
 * Runs a boss enemy built from one imported segmented actor. Construction loads the actor, head
 * limb, death-fire particle layer and AI, fixes health and starts boss music. Each Update sets a
 * one-way desperation flag at half health before the base update runs. Once dead, HandleDeath
 * lowers the shared fade value through Die and ticks four staggered Hexplosion effects that draw
 * on deathFire. CompletelyFaded changes stage to "Castle" only after deathCounter passes 500.
 * Dispose removes the death-fire layer that LoadActor added to the scene.
 */
using System;
using System.Linq;
using Rennovia;
using Microsoft.Xna.Framework;

namespace Parasitus
{
    public class Behemoth : SegmentedEnemy
    {
        #region members
        public const float deathCounterLimit = 200;
        public const int anim_Wait = 0;
        public const int anim_Walk = 4;
        public const int anim_Die = 1;
        public const int anim_ShootBeam = 2;
        public const int anim_Jump = 3;
        /// <summary>
        /// Accumulates timeDelta while dead; HandleDeath uses it to time explosion sounds, and
        /// CompletelyFaded waits for it to reach 500.
        /// </summary>
        protected float deathCounter;

        protected Limb head;
        protected FireParticleSystem deathFire;

        protected bool desperation = false;
        protected bool allFaded = false;

        protected Hexplosion[] hexplosions;

        public float collStrength = 5f;


        #region variables already known
        protected override float iceResistance
        {
            get { return 1; }
        }
        
        #endregion

        #endregion

        #region properties

        public Limb Head { get { return head; } }

        /// <summary>
        /// True while the head limb plays animation 1, the copy of frame 0 with a shifted texture
        /// that LoadActor builds.
        /// </summary>
        public bool mouthOpen
        {
            get { return head.CurAnim == 1; }
        }

        public bool Desperation { get { return desperation; } }

        #endregion

        #region constructors

        public Behemoth(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // LoadActor has to run first: it creates actor, ai and deathFire, and the hexplosions
            // below are given deathFire.
            LoadActor();

            // Health is fixed at 55 here, whatever maximumHealth was passed in.
            health = maxHealth = 55;
            desperation = false;
            isUnflinching = true;
            allFaded = false;

            hexplosions = new Hexplosion[4];
            for (int c = 0; c < 4; c++)
            {
                // All four share one offset; the last argument, c * 20, gives them 0, 20, 40 and
                // 60 so they are staggered.
                hexplosions[c] = new Hexplosion(deathFire, this, new Vector2(80, 49), c * 20);
            }

            SetVariables();

            SetBossAnxietyBGM();
        }

        #endregion

        #region methods

        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // A hidden actor takes no damage and reports false.
            if (!actor.Visible)
                return false;

            return base.TakeDamage(giver, damage, stun);
        }

        public override void ThrowBack()
        {
            // for now he doesn't get thrown back by the beam
            return;
        }

        public override void Destroy()
        {
            SoundEngine.PauseBGM();
            SoundEngine.PlaySound("CyborgSong");

            actor.TimeMultiplier = 2;

            (ai as BehemothAI1).DisableParticles();
            // The AI's particles are switched off before the base teardown, and the death
            // animation is slowed to a quarter only after it.
            base.Destroy();
            actor.Anims[anim_Die].TimeMultiplier = 0.25f;
        }

        public override void Dispose()
        {
            base.Dispose();
            SceneManager.RemoveAndDisposeLayer(deathFire);
        }

        protected override void CompletelyFaded()
        {
            // allFaded is set even on the early return, so HandleDeath stops explosion sounds and
            // hexplosion updates as soon as fading completes, while the stage change still waits
            // for deathCounter.
            allFaded = true;

            if (deathCounter < 500)
            {
                return;
            }

            GameScreen.ChangeStage("Castle");
            
            base.CompletelyFaded();
        }

        protected override bool EndFall()
        {
            // The thud and screen shake happen only when state 3 is among the current states and
            // the jump animation is showing.
            if (states.Contains(3) && actor.CurrentAnimIndex == anim_Jump)
            {
                SoundEngine.PlaySound("thud");
                this.ObjectLayer.ShakeScreen(false);
            }

            bool fell = base.EndFall();
            if (!fell)
                return false;

            return true;
        }
        public override void SetVariables()
        {
            base.SetVariables();
            // Runs after base.SetVariables, so the values from jumping.txt are the last ones
            // written to jumping.
            jumping.SetVariablesFromFile(StringHelper.Home + "Variables\\Behemoth\\jumping.txt");
        }

        protected void LoadActor()
        {
            actor = new TweenActor(SceneManager, Vector3.Zero, camera, 1, "Behemoth");
            string path = StringHelper.Home + "Characters\\\\Enemies\\\\Behemoth.xml";
            node = RennoviaGlobal.GetRootNode(path);
            actor.Import(node);
            actor.TimeMultiplier = 2;
            actor.FaceLeftDev = new Vector3(96, 0, 0);
            actor.FaceRight = false;
            actor.Anims[anim_Wait].Loop = true;
            actor.Anims[anim_Walk].TimeMultiplier = 5;
            actor.Anims[anim_Jump].TimeMultiplier = 2.5f;
            // The body mask ignores gravity and several terrain flags and has a mass of 10000.
            bodyMask = new RectangularMask(this, new Vector2(88, 88), new Vector2(96, 80), 100);
            BodyMask.TerrainObject.IgnoreGravity = true;
            bodyMask.TerrainObject.IgnoreNotClimbable = true;
            bodyMask.TerrainObject.IgnoreNotSolid = true;
            BodyMask.TerrainObject.Mass = 10000;
            deathAnim = anim_Die;
            head = actor.FindLimb("Head");
            // Builds head animation 1 as one copy of frame 0 with its texture coordinate moved 64
            // to the right; mouthOpen tests for this animation.
            head.AddAnimation(new FrameAnimation(0, false));
            head.Animations[1].AddFrame(new Frame(head.Animations[0].Frames[0]));
            head.Animations[1].Frames[0].TextureCoordinate += new Vector2(64, 0);

            ai = new BehemothAI1(this);

            deathFire = new FireParticleSystem(SceneManager, Vector3.Zero, camera, 3, name + "DeathFire"); 
            deathFire.Settings.MaxEndSize *= 2;
            deathFire.Settings.MaxStartSize *= 2;
            // Halves the particle duration in ticks, e.g. 2 s becomes 1 s, on top of the doubled
            // start and end sizes.
            deathFire.Settings.Duration = new TimeSpan(deathFire.Settings.Duration.Ticks / 2);
            deathFire.Depth = 3;

            actor.Depth = 1;
            // Auto-adding is off, so this system is not left to add particles by itself.
            deathFire.AutoAdding = false;
            SceneManager.AddLayer(deathFire);

            SceneManager.AddLayer(actor);
        }

        public override bool CanUpdateAI()
        {
            return base.CanUpdateAI();
        }

        public override void Update()
        {
            float halfHealth = maxHealth / 2;

            // The flag only ever goes from false to true; regaining health does not clear it.
            if (!desperation && health <= halfHealth)
            {
                desperation = true;
            }

            base.Update();
        }

        protected override void HandleDeath()
        {
            if (!isDead)
                return;

            // The explosion sound plays on any frame whose whole part of deathCounter is a
            // multiple of 20. For example 40.3 gives 0, so with a small timeDelta it can play on
            // several frames in a row.
            deathCounter += timeDelta;
            int c = (int)deathCounter;
            c %= 20;
            Vector2 rand = new Vector2(12, 1);
            if (c == 0 && !allFaded)
            {
                SoundEngine.PlaySound("GrenadeLauncherExplosion");
            }

            // Fades from the centre-bottom point with a jitter range of (12, 1).
            Die(new Vector2(this.CentrePos.X, rectMask.BottomLeftPos.Y), rand);

            if (!allFaded)
            {
                for (int c1 = 0; c1 < hexplosions.Length; c1++)
                    hexplosions[c1].Update(timeDelta * 4);
            }
        }

        public override void Die(Vector2 dev, Vector2 rand)
        {

            // The first call after death clears states, takes the body out of terrain collision
            // and restarts the fade phases. Later calls skip this because states stays empty.
            if (states.Count > 0)
            {
                states.Clear();
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
                hasFaded = false;
            }

            // fade falls by 3.5 per unit of timeDelta and is held at 0.
            float fadeGradient = 3.5f * timeDelta;
            fade -= fadeGradient;

            if (fade < 0)
                fade = 0;

            foreach (Limb limb in actor.Limbs)
            {
                DeathFade(limb, rand);
            }
        }
        #endregion
    }
}
