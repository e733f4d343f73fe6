/*
 * Defines an enemy that waits until a hero comes within range, runs at him and swipes when close,
 * or, once it has taken any damage, plays a kamikaze animation and explodes. Runner owns the tile,
 * masks and attack boxes. Its nested KamikazeAI is a state machine over RunnerAI states that
 * drives movement and animation each update and calls back into the Runner for strike collision
 * and the explosion. Every runner clones one static base tile, which is loaded on first use and
 * dropped by FreeStatics.
 */
using System;
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// Stands until it sees a hero, then runs at him and strikes; once wounded it blows itself up on him.
    /// </summary>
    public class Runner : BipedalEnemy
    {
        // runner.xml holds a left/right pair of animations for each RunnerAI state, in the enum's order.
        public const int anim_Stand = (int)RunnerAI.stat * 2;
        public const int anim_Run = (int)RunnerAI.run * 2;
        public const int anim_Fire = (int)RunnerAI.fire * 2;
        public const int anim_Die = (int)RunnerAI.die * 2;
        public const int anim_Kamikaze = (int)RunnerAI.kamikaze * 2;

        /// <summary>
        /// Shared by every Runner: loaded and mirrored once, then cloned for each instance.
        /// </summary>
        protected static Tile baseTile;

        protected float strikeStrength;
        protected float blastStrength;
        protected RectangleF mask;

        protected override float iceResistance
        {
            get { return 30.0f; }
        }

        public Runner(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            LoadTile();

            takeDamageAnim = anim_Stand;
            deathAnim = anim_Die;
            mask = new RectangleF(0, 0, 20, 32);

            SetDifficultyParams();

            // The AI is created last because its constructor sets the stand animation, which needs
            // the tile that LoadTile has just made.
            ai = new KamikazeAI(this);
        }

        protected override void SetDifficultyParams()
        {
            // Health 2, strike 4 and blast 10 by default, and 6, 6 and 15 at level 3. Hard
            // difficulty doubles only health, so a level 3 runner on Hard has 12.
            float ohealth = 2;
            strikeStrength = 4;
            blastStrength = 10;

            if (level == 3)
            {
                ohealth = 6;
                strikeStrength = 6;
                blastStrength = 15;
            }
            if (Parasitus.GameDifficulty == Difficulty.Hard)
                ohealth *= 2;

            health = maxHealth = ohealth;
        }

        protected void LoadTile()
        {
            if (baseTile == null)
            {
                node = RennoviaGlobal.GetRootNode(StringHelper.Home + "Characters\\\\Enemies\\\\runner.xml");
                baseTile = new Tile(charLayer);
                baseTile.Import(node);

                // Each odd, right-facing animation is set up as the mirror of the even one before
                // it, so the file must hold animations in pairs; an odd count would index past the
                // end.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i + 1], baseTile.Animations[i]);
            }

            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);

            standardMaskInfo = new RectMaskInfo(new Vector2(20, 16), new Vector2(24, 48));
            crawlMaskInfo = standardMaskInfo;
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);

            SetMaskCat();

            charLayer.AddTile(tile);
        }

        public static new void FreeStatics()
        {
            baseTile = null;
        }

        public void CheckAttackCollision()
        {
            // Hits are only tested on the last frame of the current animation, so the swipe lands
            // at the end of its motion.
            if (tile.CurrentAnimation.CurFrame != tile.CurrentAnimation.NumFrames - 1)
                return;

            // The 20x32 box sits just outside the leading edge: it starts at the right edge when
            // facing right and ends at the left edge when facing left, and it is centred
            // vertically on the body.
            mask.X = FaceRight ? Rect.MainRect.X2 : Rect.MainRect.X - mask.Width;
            mask.Y = CentrePos.Y - mask.Height / 2;

            Character victim = terrain.IsCollidingWithHero(mask);
            if (victim != null)
                CheckAttack(victim.BodyMask.TerrainObject, strikeStrength);
        }

        public void Explode()
        {
            // A 96x96 box centred on the runner, reaching 48 units each way.
            RectangleF blast = new RectangleF(CentrePos.X - 48, CentrePos.Y - 48, 96, 96);
            Character victim = terrain.IsCollidingWithHero(blast);
            if (victim != null)
                CheckAttack(victim.BodyMask.TerrainObject, blastStrength);

            SoundEngine.PlaySound("GrenadeLauncherExplosion");
            LaunchBlood(2.0f, CentrePos);
            Destroy();
        }

        public class KamikazeAI : EnemyAI
        {
            protected const int sight = 320;
            protected const int attackDistance = 24;
            protected const float runSpeed = 2.5f;

            protected Runner runner
            {
                get { return (Runner)character; }
            }

            public KamikazeAI(Runner owner)
                : base(owner, "")
            {
                SetStand();
            }

            public override void SetVariables()
            {
            }

            public override void SetActive()
            {
                SetRun();
            }

            public override void ResetAI()
            {
                if (character.IsDead)
                    return;

                // A reset restarts the current animation; run and fire both resume as run, so an
                // interrupted swipe is abandoned.
                if (state == (int)RunnerAI.kamikaze)
                    SetKamikaze();
                else if (state == (int)RunnerAI.stat)
                    SetStand();
                else
                    SetRun();
            }

            public override void Update()
            {
                switch (state)
                {
                    case (int)RunnerAI.stat:
                        HandleStand();
                        break;
                    case (int)RunnerAI.run:
                        HandleRun();
                        break;
                    case (int)RunnerAI.fire:
                        HandleFire();
                        break;
                    case (int)RunnerAI.kamikaze:
                        HandleKamikaze();
                        break;
                }
            }

            protected void FaceHero(int leftAnim)
            {
                // dirFromHero.X > 0 picks the odd, right-facing half of the pair.
                tile.SetAnimation(dirFromHero.X > 0 ? leftAnim + 1 : leftAnim);
            }

            protected void SetStand()
            {
                state = (int)RunnerAI.stat;
                character.SetAnimation(anim_Stand);
            }

            protected void HandleStand()
            {
                // Wakes only while some hero is alive, within 320 units, and less than 64 units
                // above or below.
                if (!objectLayer.HerosDead && distFromHero < sight && Math.Abs(dirFromHero.Y) < 64)
                    SetRun();
            }

            protected void SetRun()
            {
                state = (int)RunnerAI.run;
                FaceHero(anim_Run);
            }

            protected void HandleRun()
            {
                if (objectLayer.HerosDead)
                {
                    SetStand();
                    return;
                }

                if (!character.isFacingHero)
                    FaceHero(anim_Run);

                CheckWalkLedge();
                // CheckWalkLedge sets walkCheck. The runner moves only when that allows it or
                // while it is airborne, at speed 2.5 scaled by timeDelta, with the sign taken from
                // its facing.
                if (walkCheck || character.isAirborne)
                    Pos += WalkDir * (FaceRight ? runSpeed : -runSpeed) * timeDelta;

                if (character.HorizontalDistanceFromHero < attackDistance && Math.Abs(dirFromHero.Y) < 64)
                {
                    // Any damage at all, even one point, turns the next close approach into a
                    // kamikaze instead of a swipe.
                    if (character.Health < character.MaxHealth)
                        SetKamikaze();
                    else
                        SetFire();
                }
            }

            protected void SetFire()
            {
                state = (int)RunnerAI.fire;
                FaceHero(anim_Fire);
                SoundEngine.PlaySound("swipe");
            }

            protected void HandleFire()
            {
                // Called on every update of the swipe; CheckAttackCollision ignores all but the
                // last frame.
                runner.CheckAttackCollision();

                if (tile.CurrentAnimation.Finished)
                {
                    character.FinishAttack();
                    SetRun();
                }
            }

            protected void SetKamikaze()
            {
                state = (int)RunnerAI.kamikaze;
                FaceHero(anim_Kamikaze);
            }

            protected void HandleKamikaze()
            {
                if (tile.CurrentAnimation.Finished)
                {
                    // Setting die first leaves Update with no matching case, so the AI does
                    // nothing further while Explode destroys the runner.
                    state = (int)RunnerAI.die;
                    runner.Explode();
                }
            }
        }
    }
}
