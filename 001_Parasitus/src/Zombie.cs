/*
 * Defines the zombie enemy and its patrol-and-attack AI. A zombie either acts normally or lies as
 * a corpse: SetCorpse makes it an inactive body that ignores gravity, damage or SetActive wakes
 * it, and HandleCorpse lets it drop to the ground and stand up before the AI runs again. Its
 * animation tile is imported once into a shared static tile, with four single-frame corpse poses
 * appended. Each instance clones that tile and then sets health, swipe strength and texture by
 * level and difficulty. The nested ZombieAI limits patrol and step-back handling to certain
 * frames, checks the swipe hit on frame 3 and plays the zombie sounds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class Zombie : BipedalEnemy
    {
        /// <summary>
        /// Each value is an even index that LoadTile pairs with the next odd index for mirroring;
        /// SetCorpse picks its pose from anim_Corpse upward.
        /// </summary>
        public const int anim_Walk = 0;
        public const int anim_StaggerBack = 2;
        public const int anim_Temp = 4;
        public const int anim_Swipe = 6;
        public const int anim_Decapitate = 8;
        public const int anim_FallDown = 10;
        public const int anim_StandUp = 12;
        public const int anim_StepBack = 14;
        public const int anim_Corpse = 16;

        protected int swipeStrength;

        /// <summary>
        /// True while the zombie is a corpse; it blocks AI updates and AI resets and makes Update
        /// run HandleCorpse.
        /// </summary>
        protected bool isCorpse;

        protected static Tile baseTile;

        /// <summary>
        /// A 20×32 swipe hit area, moved in front of the zombie on each hit check.
        /// </summary>
        protected RectangleF mask;

        protected override float iceResistance
        {
            get
            {
                return 60.0f;
            }
        }

        public override bool totallyDestroyed
        {
            get
            {
                return base.totallyDestroyed;
            }
        }

        public Zombie(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // These values are replaced by SetDifficultyParams at the end of the constructor.
            patrolLimit = 96.0f;
            takeDamageAnim = anim_StaggerBack;
            deathAnim = anim_Decapitate;
            maxHealth = 10;
            swipeStrength = 5;
            health = 10;

            // LoadTile must run before SetDifficultyParams, which retextures this instance's tile
            // animations.
            LoadTile();

            ai = new ZombieAI(this);

            mask = new RectangleF(0, 0, 20, 32);

            fallDownAnim = anim_FallDown;
            standUpAnim = anim_StandUp;

            SetDifficultyParams();
        }

        protected override void SetDifficultyParams()
        {
            float ohealth = 3;

            // Levels 1 and 2 give 3 health and strength 4, and level 3 gives 20 and 6; any other
            // level keeps 3 health and the strength of 5 set in the constructor.
            switch (level)
            {
                case 1:
                    ohealth = 3;
                    swipeStrength = 4;
                    break;
                case 2:
                    ohealth = 3;
                    swipeStrength = 4;
                    break;
                case 3:
                    ohealth = 20;
                    swipeStrength = 6;
                    break;
            }
            // Hard doubles health, so a level 3 zombie gets 40.
            if (Parasitus.GameDifficulty == Difficulty.Hard)
            {
                ohealth *= 2;
            }

            health = maxHealth = ohealth;

            string texture = "zombie";

            // Levels 1 and 2 use "Zombie", level 3 uses "ZombieStrong" and any other level uses
            // "zombie".
            switch(level)
            {
                case 1:
                    texture = "Zombie";
                    break;
                case 2:
                    texture = "Zombie";
                    break;
                case 3:
                    texture = "ZombieStrong";
                    break;
            }
            Texture2D t = SceneManager.Media.CreateTexture2DFromFile(texture);
            // Every frame of every animation on this tile gets the chosen texture.
            foreach (FrameAnimation a in tile.Animations)
            {
                foreach (Frame f in a.Frames)
                {
                    f.Texture = t;
                }
            }
        }

        protected override void HandleDeath()
        {
            if (!isDead)
                return;

            // Die is called once the death animation finishes, at the mask's bottom below the
            // centre; blood is launched on every call while the frame is below 5.
            if (tile.CurrentAnimation.Finished)
                Die(new Vector2(CentrePos.X, rectMask.BottomLeftPos.Y), new Vector2(12.0f, 1));
            if (tile.CurrentAnimation.CurFrame < 5)
                LaunchBlood(0.25f, CentrePos);
        }

        public void CheckAttackCollision()
        {
            // Damage is checked only on frame 3 of the swipe.
            if (tile.CurrentAnimation.CurFrame == 3)
            {
                // Facing right, the area starts at the standard mask width (40) past Pos.X; facing
                // left, it starts 20 to the left of Pos.X and ends at Pos.X.
                Vector2 deviation = Pos + new Vector2(FaceRight ? standardMaskInfo.dimensions.X : -mask.Width, 0);

                mask.X = deviation.X;
                mask.Y = deviation.Y;

                Character victim = terrain.IsCollidingWithHero(mask);

                if (victim == null)
                {
                    return;
                }

                CheckAttack(victim.BodyMask.TerrainObject, swipeStrength);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override void Update()
        {
            if (isCorpse)
            {
                HandleCorpse();
            }

            base.Update();
        }

        public override bool CanUpdateAI()
        {
            return base.CanUpdateAI() && !isCorpse;
        }

        public override void SetVariables()
        {
            jumping.Inverse = true;

            string path = StringHelper.Home + "Variables\\Zombie\\";

            jumping.SetVariablesFromFile(path + "jumping.txt");

            base.SetVariables();
        }

        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // Hitting an inactive corpse wakes it, and the damage still goes through the base.
            if (isCorpse && !isActive)
            {
                SetActive();
            }

            return base.TakeDamage(giver, damage, stun);
        }

        protected void LoadTile()
        {
            // Import, timing changes, mirroring and corpse poses happen only while the shared tile
            // is null.
            if (baseTile == null)
            {
                String filePath = StringHelper.Home + "Characters\\\\Enemies\\\\zombie.xml";

                node = RennoviaGlobal.GetRootNode(filePath);
                baseTile = new Tile(charLayer);

                baseTile.Import(node);

                baseTile.Animations[8].Frames[4].AnimLength = 750; //it waits to decapitate a bit

                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                {
                    // The arguments are the odd-indexed animation first, then the even one before
                    // it.
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i + 1], baseTile.Animations[i]);
                }

                for (int i = 0; i < baseTile.Animations.Count; i++)
                {
                    // Even-indexed animations are offset by (16, 24) and odd ones by (12, 24).
                    if (i % 2 == 0)
                    {
                        baseTile.Animations[i].AddDeviation(new Vector2(16, 24));
                    }
                    else
                    {
                        baseTile.Animations[i].AddDeviation(new Vector2(12, 24));
                    }
                }

                //risen animations:

                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        // The flip is decided once, when the shared tile is built, so every zombie
                        // shares the same four poses.
                        bool flip = Convert.ToBoolean(Gus.NextInt(0, 2));
                        FrameAnimation fa = new FrameAnimation(0, false);

                        // Source positions are (384 + 16i, 384 + 64j), giving (384, 384), (400,
                        // 384), (384, 448) and (400, 448) on the base tile's current frame
                        // texture.
                        fa.AddFrame(new Frame(baseTile.CurrentFrame.Texture, new Vector2(384 + anim_Corpse*i, 384 + 64 * j), new Vector2(12, 52), Vector2.Zero, anim_FallDown, flip, false));
                        fa.AddDeviation(new Vector2(40, 42));

                        baseTile.AddAnimation(fa);
                    }
                }
            }

            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);

            standardMaskInfo = new RectMaskInfo(new Vector2(40, 42), new Vector2(12, 46));
            crawlMaskInfo = new RectMaskInfo(new Vector2(40, 42), new Vector2(12, 46));

            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);

            SetMaskCat();

            charLayer.AddTile(tile);
        }

        public void SetCorpse()
        {
            isActive = false;

            MaskIgnoreGravity = true;

            tile.Visible = true;
            tile.Origin = new Vector3(tile.Dimensions.X/2, 0, 0);

            // Chooses among consecutive animations starting at anim_Corpse, offset by NextInt(0,
            // 4).
            tile.SetAnimation(anim_Corpse + Gus.NextInt(0, 4));

            isCorpse = true;

            // A corpse uses the crawl mask; HandleCorpse swaps back to the standard one.
            rectMask.SetMaskInfo(crawlMaskInfo, false);
        }

        public override void SetActive()
        {
            if (isActive)
            {
                return;
            }

            // Non-corpses use the base activation; a corpse only becomes visible and active, and
            // HandleCorpse does the rest.
            if (!isCorpse)
            {
                base.SetActive();
                return;
            }

            tile.Visible = true;
            IsActive = true;
        }

        public void HandleCorpse()
        {
            if (!isCorpse)
            {
                return;
            }

            if (!isActive)
            {
                // While the corpse is inactive, the tile is placed from the mask's deviation and
                // world transform so it follows the mask.
                bodyMask.Update();
                tile.Pos = -bodyMask.Deviation;
                tile.Transform = bodyMask.TerrainObject.World;

                return;
            }

            //become unghosted
            MaskIgnoreGravity = false;

            // Once an awakened corpse is on the ground, it stops being a corpse, its roll is
            // reset, the standard mask is restored and it stands up.
            if (OnGround)
            {
                isCorpse = false;
                tile.Roll = 0;
                takingDamage = true; ; //get up delay

                rectMask.SetMaskInfo(standardMaskInfo, true);
                SetStandUp();
            }
        }

        protected override void SetDeathAnimation()
        {
            base.SetDeathAnimation();

            SoundEngine.PlaySound("zombiesplatter");
        }

        public static void FreeStatics()
        {
            baseTile = null;
        }

        public override void ThrowBack()
        {
            base.ThrowBack();
        }

        protected override void CompletelyFaded()
        {
            base.CompletelyFaded();
        }

        public class ZombieAI : PatrolAndAttackAI
        {
            protected Zombie zombie
            {
                get
                {
                    // The cast requires that this AI belongs to a Zombie, as the constructor's
                    // parameter type ensures.
                    return (Zombie)character;
                }
            }

            public ZombieAI(Zombie owner)
                : base(owner, anim_Walk, anim_Swipe, anim_FallDown, anim_Walk, anim_StepBack, StringHelper.Home + "Variables\\Zombie\\PatrolAndAttackAI.txt")
            {
            }

            public override void ResetAI()
            {
                // A corpse keeps its AI state untouched.
                if (zombie.isCorpse)
                {
                    return;
                }

                base.ResetAI();
            }

            protected override void HandleAttack()
            {
                // The hit check runs before the base attack handling on every attack update.
                zombie.CheckAttackCollision();
                base.HandleAttack();
            }

            protected override void HandlePatrol()
            {
                // Base patrol handling is skipped on frames 0 and 3 of the current animation.
                if (tile.CurrentAnimation.CurFrame != 0 && tile.CurrentAnimation.CurFrame != 3)
                {
                    base.HandlePatrol();
                }
            }

            protected override void HandleStepBack()
            {
                // Base step-back handling is skipped on frames 2 and 5.
                if (tile.CurrentAnimation.CurFrame != 5 && tile.CurrentAnimation.CurFrame != 2)
                {
                    base.HandleStepBack();
                }
            }

            protected override void SetStepBack()
            {
                base.SetStepBack();

                SoundEngine.PlaySound("zombiewhisper");
            }

            protected override void SetPatrol()
            {
                base.SetPatrol();

                // A random start frame and counter mean zombies entering patrol together do not
                // walk in step.
                tile.CurrentAnimation.CurFrame = Gus.NextInt(0, tile.CurrentAnimation.NumFrames);
                tile.CurrentAnimation.AnimCounter = Gus.NextInt(0, tile.CurrentFrame.AnimLength);

                SoundEngine.PlaySound("zombiewhisper");
            }

            protected override void SetAttack()
            {
                // Once the heroes are dead, neither the swipe sound nor base.SetAttack runs.
                if (objectLayer.HerosDead)
                {
                    return;
                }

                SoundEngine.PlaySound("swipe");

                base.SetAttack();
            }

            public override void Update()
            {
                // The animation counter is advanced by timeDelta before the base update.
                tile.CurrentAnimation.AnimCounter += timeDelta;

                base.Update();
            }
        }
    }
}
