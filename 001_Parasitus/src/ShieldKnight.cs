/*
 * Implements a shielded axe enemy that blocks hits on its faced side until its shield breaks; at
 * level 2 it also fires a moving sonic-boom particle effect. All instances share one statically
 * loaded base tile. Each instance clones that tile and adds two shield tiles, and Update copies
 * the body's animation frame and transform onto both every frame. The nested AI drives attacks:
 * SetAttack starts the projectile, and HandleAttack calls HandleSwipe each frame, which tests the
 * axe hit box from attack frame 3. TakeDamage counts blocked hits to break the shield, after which
 * the front shield tile falls and spins away on its own.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using Rennovia;

namespace Parasitus
{
    public class ShieldKnight : BipedalEnemy
    {
        #region Animations

        /// <summary>
        /// Each constant is an even animation index; LoadTile pairs it with the next odd index as
        /// its mirror, and index 1 is used for facing right.
        /// </summary>
        protected const int anim_stand = 0;
        protected const int anim_walk = 2;
        protected const int anim_hurt = 4;
        protected const int anim_attack = 6;

        #endregion

        #region Vars

        #region Axe Mask

        // Masses of the body and axe masks
        protected const int collisionCatMobile = 100;
        protected const int collisionCatWeapon = 100;

        /// <summary>
        /// Axe hit box, positioned and tested only by HandleSwipe during the swing.
        /// </summary>
        protected RectangleTerrain axeMask;

        #endregion

        #region Tiles

        /// <summary>
        /// Shared by every instance and loaded once; FreeStatics clears it so the next LoadTile
        /// re-imports.
        /// </summary>
        protected static Tile baseTile;
        protected float axeStrength;
        protected Tile rearShield;//drawn when shield is on back
        protected Tile frontShield;//drawn when shield is guarding front

        #endregion

        #region Shield Stuff

        /// <summary>
        /// Time since the last blocked hit; starting above 25 makes the very first block count
        /// against shieldHealth.
        /// </summary>
        protected float shieldDamageCounter = 50f;
        /// <summary>
        /// Blocked hits left before the shield breaks: 2 on Normal, otherwise 1.
        /// </summary>
        protected int shieldHealth = 1;

        #endregion

        #region Sonic Boom

        protected CustomParticleSystem sonicBoom;
        protected RectangleF sonicboomMask;

        #endregion

        #region Sound Effects

        protected Microsoft.Xna.Framework.Audio.Cue blockCue;

        #endregion

        #region Misc

        /// <summary>
        /// Set once the attack passes frame 2, after which HandleProjectile starts moving the boom.
        /// </summary>
        protected bool launchedProj;
        protected bool shieldDestroyed;

        protected override float iceResistance
        {
            get
            {
                return 1.0f;
            }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Construct a new shield knight enemy
        /// </summary>
        public ShieldKnight(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // LoadTile must come first because SetDifficultyParams textures the tile it creates;
            // both depend on level.
            LoadTile();
            SetDifficultyParams();
            deathAnim = takeDamageAnim = anim_hurt;

            // Health ignores maximumHealth: Hard gives 15, level 2 on other difficulties gives 10,
            // anything else 6.
            float healthMultiply = 6f;

            if (Parasitus.GameDifficulty == Difficulty.Hard)
                healthMultiply = 15f;
            else if (level == 2)
                healthMultiply = 10f;

            health = maxHealth = healthMultiply;

            useFire = true;

            if (Parasitus.GameDifficulty == Difficulty.Normal)
                shieldHealth = 2;

            this.blockCue = SoundEngine.GetCue("swordblock");

            ai = new ShieldKnightAI(
                this,
                StringHelper.Home + "Variables\\ShieldKnight\\PatrolAndAttackAI.txt");
        }

        /// <summary>
        /// For content management to free all shared assets
        /// </summary>
        public static void FreeStatics()
        {
            baseTile = null;
        }

        #endregion

        #region Management

        public override void SetActive()
        {
            frontShield.Visible = true;
            base.SetActive();
        }

        public override void SetInActive()
        {
            rearShield.Visible = false;
            frontShield.Visible = false;
            base.SetInActive();
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Load character tile and set properties. Sets tile and axe mask.
        /// </summary>
        protected void LoadTile()
        {
            string path = StringHelper.Home + "Characters\\\\Enemies\\\\axeknight.xml";
            node = RennoviaGlobal.GetRootNode(path);

            //if we have not loaded tile yet (static - only done once)
            if (baseTile == null)
            {
                // Import and timing tweaks run only on the first load, so later instances inherit
                // the adjusted frame lengths through CloneInfo.
                baseTile = new Tile(charLayer);
                baseTile.Import(node);

                //slow down walk animation
                baseTile.Animations[anim_walk].FrameLengthMultiplier(2f);

                baseTile.Animations[anim_attack].FrameLengthMultiplier(0.75f);
                // After attack frames are scaled to 0.75 of their length, frames 0 and 4 are held
                // four times longer than the rest.
                baseTile.Animations[anim_attack].Frames[0].AnimLength *= 4;
                baseTile.Animations[anim_attack].Frames[4].AnimLength *= 4;

                // Pairs each even animation with the odd one after it, so the animation count must
                // be even.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                {
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i + 1], baseTile.Animations[i]);
                }
                for (int i = 0; i < baseTile.Animations.Count; i++)
                {
                    // Odd (mirrored) animations are shifted 4 units in X.
                    if (i % 2 == 1)
                        baseTile.Animations[i].AddDeviation(new Vector2(4.0f, 0.0f));
                }
            }

            tile = new Tile(charLayer);
            // Each knight gets its own tile so animation state is not shared between instances.
            tile.CloneInfo(baseTile);

            #region body mask

            standardMaskInfo = new RectMaskInfo(new Vector2(44, 48), new Vector2(12, 48));
            crawlMaskInfo = new RectMaskInfo(new Vector2(40, 64), new Vector2(12, 24));
            bodyMask = new RectangularMask(
                this, standardMaskInfo.dev, standardMaskInfo.dimensions, collisionCatMobile);

            #endregion

            #region axe mask

            axeMask = new RectangleTerrain(collisionCatWeapon, new Vector2(48, 48));
            axeMask.IsActive = false;
            terrain.AddCollisionObject(axeMask);

            #endregion

            SetMaskCat();

            rearShield = new Tile(charLayer);
            // The shield tiles clone the body tile's animations and swap only the texture, so
            // frame indices match the body one for one.
            rearShield.CloneInfo(tile);
            string shield = "axeknightshield";
            if(level == 2)
                shield += "green";
            rearShield.SetAllTexture(SceneManager.Media.CreateTexture2DFromFile(shield));

            frontShield = new Tile(charLayer);
            frontShield.CloneInfo(rearShield);

            charLayer.AddTile(rearShield);
            // From here on, Update chooses which shield tile is shown each frame.
            rearShield.Visible = false;
            charLayer.AddTile(tile);
            charLayer.AddTile(frontShield);

            // Both shields are offset by the negated body-mask deviation and pivot about their
            // centres.
            frontShield.Pos = rearShield.Pos = -(bodyMask.Deviation);
            frontShield.Origin = new Vector3(frontShield.Dimensions / 2, 0);
            rearShield.Origin = new Vector3(rearShield.Dimensions / 2, 0);
        }

        protected override void SetDifficultyParams()
        {
            string texPath = "axeknight";

            // Only levels 1 and 2 set values; any other level leaves axeStrength at 0, creates no
            // sonic boom and uses the plain texture.
            switch (level)
            {
                case 1:
                    axeStrength = 4;
                    break;
                case 2:
                    texPath += "green";
                    axeStrength = 6;

                    #region Boom

                    string path = StringHelper.Home + "Effects\\\\sonicboom.xml";
                    XElement pNode = RennoviaGlobal.GetRootNode(path);

                    sonicBoom = new CustomParticleSystem(SceneManager, Vector3.Zero, camera, 2, name + "_sonicboom");
                    sonicBoom.Import(pNode);
                    // Emission stays off until StartProjectile turns it on for an attack.
                    sonicBoom.AutoAdding = false;

                    SceneManager.AddLayer(sonicBoom);
                    // An 8x48 hit box that HandleProjectile recentres on the particle position
                    // each frame.
                    sonicboomMask = new RectangleF(0, 0, 8, 48);

                    #endregion
                    break;
            }

            Microsoft.Xna.Framework.Graphics.Texture2D texture =
                SceneManager.Media.CreateTexture2DFromFile(texPath);
            tile.SetAllTexture(texture);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Cant be thrown back
        /// </summary>
        public override void ThrowBack()
        {
            //cant be thrown back
        }

        public override void Destroy()
        {
            base.Destroy();

            // sonicBoom only exists for level 2, hence the null check.
            if (sonicBoom != null)
                sonicBoom.AutoAdding = false;
        }

        public override void Die(Vector2 dev, Vector2 rand)
        {
            DeathFadeNoFire(rearShield, rand);
            DeathFadeNoFire(frontShield, rand);

            // The shields fade with the caller's rand, but the body dies from its centre with a
            // fixed (14, 20) spread instead of the passed dev and rand.
            base.Die(CentrePos, new Vector2(14, 20));
        }

        public override void Dispose()
        {
            base.Dispose();
            charLayer.RemoveTile(this.rearShield);
            charLayer.RemoveTile(this.frontShield);
        }

        protected override void CompletelyFaded()
        {
            charLayer.RemoveTile(rearShield);
            charLayer.RemoveTile(frontShield);

            base.CompletelyFaded();
        }

        /// <summary>
        /// Cant be damaged from behind
        /// </summary>
        public override void ForceTakeDamage(Character giver, float damage, bool stun)
        {
            // Damage is dropped while the sign of dirFromHero.X matches the facing (negative
            // facing left, positive facing right), unless the attack animation is playing.
            if ((dirFromHero.X < 0 && !FaceRight) || (dirFromHero.X > 0 && FaceRight))
            {
                if (!IsAnim(anim_attack))
                    return;
            }

            base.ForceTakeDamage(giver, damage, stun);
        }

        /// <summary>
        /// Remove spell when shieldknight dies or killed.
        /// </summary>
        public void DisableProjectile()
        {
            if (level < 2)
                return;
            sonicBoom.AutoAdding = false;
        }

        /// <summary>
        /// Only damaged when shield is destroyed. Slide back if an attack is coming, otherwise usual damage
        /// </summary>
        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            //dont do anything if inactive
            if (!isActive)
                return(false);

            // Blocking applies only while the shield is intact and, facing left, the giver's left
            // edge is left of the knight's right edge, or, facing right, the giver's right edge is
            // right of the knight's left edge.
            if(!shieldDestroyed)
            if ((giver.Rect.MainRect.X < rectMask.Rect.MainRect.X2 && !FaceRight) ||
                (giver.Rect.MainRect.X2 > rectMask.Rect.MainRect.X && FaceRight))
            {
                // Attack frame 3 is the only unguarded moment; at any other time the hit is
                // absorbed by the shield.
                if (!IsAnim(anim_attack) || tile.CurrentAnimation.CurFrame != 3)
                {
                    //slight movement based on impact
                    float amount = timeDelta * 5.0f;
                    // Nudges the knight back by timeDelta * 5 along WalkDir, against its facing.
                    Pos += WalkDir * (FaceRight ? -amount : amount);

                    //shield somewhat more durable for this difficulty
                    if (Parasitus.GameDifficulty != Difficulty.Hard)
                    {
                        // Blocks arriving within 25 units of timeDelta of the previous one reset
                        // the counter without costing health; on Hard shieldHealth is never
                        // reduced here, so blocks never break the shield.
                        if (shieldDamageCounter > 25f)
                            shieldHealth--;
                    }

                    shieldDamageCounter = 0.0f;
                    if (shieldHealth <= 0)
                    {
                        // Breaking the shield freezes the front tile on its facing animation,
                        // moves its pivot near one edge and removes the rear tile;
                        // HandleDestroyedShield then animates the fall.
                        shieldDestroyed = true;
                        frontShield.Visible = true;
                        frontShield.Animate = false;
                        frontShield.SetAnimation(FaceRight ? 1 : 0);
                        float devOrigin = FaceRight ? frontShield.Dimensions.X - 32 : 32;
                        frontShield.Origin = new Vector3(devOrigin, 64, 0);
                        charLayer.RemoveTile(rearShield);
                    }
                    else
                    {
                        //sound of block!
                        SoundEngine.PlayCue(ref blockCue);
                    }

                    // A blocked hit reports no damage to the caller.
                    return (false);
                }
            }

            bool s = base.TakeDamage(giver, damage, stun);
            // Taking real damage cuts the current attack short.
            if (s) FinishAttack();
            return s;
        }

        #region Attack timing

        /// <summary>
        /// Sets the axe mask for a proper slice - called per frame
        /// </summary>
        public void HandleSwipe()
        {
            // The mask is live from frame 3 onward; the last-frame test matters only for attacks
            // shorter than four frames.
            if (tile.CurrentAnimation.CurFrame < 3 && tile.CurrentAnimation.CurFrame != tile.CurrentAnimation.NumFrames - 1)
                return;

            // Facing right, the mask starts at the body's right edge; facing left, it ends at
            // PosX.
            axeMask.PosX = FaceRight ? rectMask.Rect.MainRect.X2 : PosX - axeMask.Dimensions.X;
            axeMask.PosY = this.PosY;
            axeMask.Update();

            TerrainObject mobChar = terrain.IsCollidingWithHero(axeMask);

            if (mobChar != null)
            {
                CheckAttack(mobChar, axeStrength);
            }
        }

        protected override void SetDeathAnimation()
        {
            base.SetDeathAnimation();
            SoundEngine.PlaySound("shieldknight");
            // Turns off sonic-boom emission as the knight dies.
            DisableProjectile();
        }

        #endregion

        #region Heat vision

        /// <summary>
        /// Starts projectile when attacking
        /// </summary>
        public void StartProjectile()
        {
            // Only level 2 has a sonic boom; the guard keeps lower levels away from the unset
            // system.
            if (level < 2)
                return;

            sonicBoom.AutoAdding = true;
            sonicBoom.Pos = CentrePos;
            launchedProj = false;
            // Keeps the stored gravity's magnitude and sets its sign from dirFromHero.X, so flips
            // never compound; e.g. a stored -120 becomes -120 when dirFromHero.X is negative and
            // 120 otherwise.
            float gravityX = Math.Abs(sonicBoom.Settings.Gravity.X);
            if (dirFromHero.X < 0)
                gravityX *= -1;
            sonicBoom.Settings.Gravity = new Vector3(gravityX, 0, 0);
                

        }

        public void HandleProjectile()
        {
            // Nothing moves until emission is on, and then not before the attack passes frame 2,
            // so the boom leaves with the swing.
            if (level < 2 || sonicBoom.AutoAdding == false)
                return;
            if (!launchedProj)
            {
                if (tile.CurrentAnimation.CurFrame > 2)
                    launchedProj = true;
                else return;
            }
            // Speed is a tenth of the gravity X per unit of timeDelta; a gravity X of 120 with
            // timeDelta 2 moves it 24 units.
            float moveAmount = timeDelta * sonicBoom.Settings.Gravity.X * 0.1f;

            sonicBoom.PosX += moveAmount;
            sonicboomMask.X = sonicBoom.PosX - sonicboomMask.Width / 2;
            sonicboomMask.Y = sonicBoom.PosY - sonicboomMask.Height / 2;

            BasicHero character = (BasicHero)terrain.IsCollidingWithHero(sonicboomMask);

            if (character != null)
            {
                float damage = 5f;

                // A successful block switches the boom off; an unblocked hit deals 5 with stun and
                // leaves the boom running.
                if (character.TryBlock(sonicBoom.Pos, damage))
                {
                    DisableProjectile();
                    return;
                }
                else
                {
                    character.TakeDamage(this, damage, true);
                    return;
                }
            }
        }

        protected override void SetTakeDamageAnim()
        {
            // Thrown-back hits use the fall-down animation, others the hurt one.
            SetAnimation(thrownBack ? fallDownAnim : takeDamageAnim);
        }

        protected void HandleDestroyedShield()
        {
            if (!shieldDestroyed)
                return;

            // Facing is read back from the animation frozen at break time, where index 1 means
            // facing right.
            bool faceRight = frontShield.CurAnim == 1;

            // Each unit of timeDelta drops the shield 2.25, drifts it 0.4 toward its facing and
            // rolls it 8.
            frontShield.PosY += timeDelta * 2.25f;
            float amount = timeDelta * 0.4f;
            frontShield.PosX += faceRight ? amount : -amount;
            amount = timeDelta * 8;
            frontShield.Roll += faceRight ? amount : -amount;
        }

        #endregion

        public override void Update()
        {
            // Shield fall and projectile advance before base.Update; the shields are synced
            // afterwards so they follow the body's updated frame.
            HandleDestroyedShield();

            HandleProjectile();

            base.Update();

            if (isActive && !shieldDestroyed)
            {
                rearShield.CurAnim = frontShield.CurAnim = this.tile.CurAnim;
                rearShield.CurrentAnimation.CurFrame = frontShield.CurrentAnimation.CurFrame = tile.CurrentAnimation.CurFrame;
                rearShield.Transform = frontShield.Transform = tile.Transform;
                // The rear shield shows only during the attack past frame 0, the front one at all
                // other times.
                rearShield.Visible = (IsAnim(anim_attack) && tile.CurrentAnimation.CurFrame > 0);
                frontShield.Visible = !rearShield.Visible;

                // Vertices are recomputed because the transform was just copied from the body.
                rearShield.ComputeVertices();
                frontShield.ComputeVertices();

                // Accumulates only while the shield is intact; TakeDamage compares it with 25.
                shieldDamageCounter += timeDelta;
            }
        }

        #endregion

        #region AI

        /// <summary>
        /// Overridden for attacking and stepping back. 
        /// </summary>
        public class ShieldKnightAI : PatrolAndAttackAI
        {
            protected bool hasPlayedSound;

            public ShieldKnightAI(ShieldKnight ownerCharacter, string variablePath) :
                base(ownerCharacter, 2, anim_attack, anim_stand, anim_stand, anim_walk, variablePath)
            {
                // Level 2, the level that fires the sonic boom, attacks from 64 units further
                // away.
                if (level == 2)
                    this.attackDistance += 64;

                //if shield is broken, never give up (we arent interested in shield anyway)
                this.neverGiveUp = true;
            }

            public override void ResetAI()
            {
                // A knight reset mid step-back re-enters that state through SetStepBack before the
                // base reset runs.
                if (state == PatrolStates.StepBack)
                    SetStepBack();
                base.ResetAI();
            }
            /// <summary>
            /// Overridden. If we are not on the frame where he sticks at face out point, then move.
            /// </summary>
            protected override void HandlePatrol()
            {
                // Walking movement happens only on frames 1 and 3 of the walk animation.
                if (tile.CurrentAnimation.CurFrame == 1 || tile.CurrentAnimation.CurFrame == 3)
                    base.HandlePatrol();
            }

            /// <summary>
            /// Overridden. If we are not on the frame where he sticks at face out point, then move.
            /// </summary>
            protected override void HandleStepBack()
            {
                // Step-back movement is skipped on frames 2 and 5.
                if (tile.CurrentAnimation.CurFrame != 5 && tile.CurrentAnimation.CurFrame != 2)
                    base.HandleStepBack();
            }

            /// <summary>
            /// Overridden, check when we can see swipe and do attack range checks.
            /// </summary>
            protected override void HandleAttack()
            {
                // The swipe sound plays once per attack; SetAttack clears the flag.
                if (tile.CurrentAnimation.CurFrame == 1 && !hasPlayedSound)
                {
                    hasPlayedSound = true;
                    SoundEngine.PlaySound("axeswipe");
                }

                ((ShieldKnight)character).HandleSwipe();
                base.HandleAttack();
            }

            protected override void SetAttack()
            {
                // Resets the sound flag, lets the base set up the attack, then starts the
                // projectile.
                hasPlayedSound = false;
                base.SetAttack();
                ((ShieldKnight)character).StartProjectile();						
            }

        }

        #endregion

    }
}
