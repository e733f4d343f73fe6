/*
 * A hero built on BasicHero that runs, jumps, flips, aims up and fires a plasma rifle. The
 * constructor loads the sprite tile from XML, adjusts frame timings and offsets, builds collision
 * masks and reads movement tuning from text files. It then registers the inner animation set, the
 * weapon and, for non-AI players only, a HUD. Animation constants are even indices, and the index
 * plus one is used for rightward running. Per-frame overrides choose the stand, shoot-up and run
 * animations from aim and weapon state, while death and vehicle attachment stop control handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using Rennovia;

using System.Xml.Linq;

namespace Parasitus
{
    public class Trooper : BasicHero
    {
        public const int anim_Stand = 0;
        public const int anim_StandShootUp = 28;
        public const int anim_Run = 4, anim_RunShoot = 6, anim_RunShootUp = 8;
        public const int anim_Jump = 10, anim_JumpShoot = 12, anim_JumpShootUp = 14;
        public const int anim_Fall = 16, anim_FallShoot = 18;
        public const int anim_Flip = 20;
        public const int anim_WallJump = 22;
        public const int anim_Crawl = 32;
        public const int anim_Shoot = 26;
        public const int anim_DuckShootUp = 30;
        public const int anim_ShootDuck = 34;
        public const int anim_StandIncline = 36;
        public const int anim_StandInclineShootUp = 38;
        public const int anim_ShootIncline = 40;
        public const int anim_TakeDamage = 44;
        public const int anim_Die = 46;
        public const int anim_RideBike = 48;
        protected bool aimUp;
        public bool AimUp
        {
            get { return aimUp; }
            set { aimUp = value; }
        }
        protected override float iceResistance
        {
            get { return 10; }
        }
        /// <summary>
        /// True only for the three shooting animations, which CheckRun uses to avoid replacing a
        /// shot with a run animation.
        /// </summary>
        public bool IsAttackAnim
        {
            get
            {
                if (IsAnim(anim_StandShootUp)) return true;
                if (IsAnim(anim_Shoot)) return true;
                if (IsAnim(anim_JumpShoot)) return true;
                return false;
            }
        }
        protected override void CheckRun()
        {
            if (IsAttackAnim) return;
            base.CheckRun();
        }
        public Trooper(ObjectLayer objectLayer, int maximumHealth, PlayerDevice playerDevice, bool isArtificialIntelligence) :
            base(objectLayer, maximumHealth, playerDevice, isArtificialIntelligence)
        {
            // LoadTile runs first because the masks, frame fixes and animations set below all need
            // the tile to exist.
            LoadTile();
            
            SetVariables();
            // Health is forced to 1 whatever maximumHealth was passed to the base constructor.
            health = maxHealth = 1;

            blocking = new Block(this, 0);
            tile.Origin = new Vector3(44,44,0);
            SetMaskCat();
            
            SetInnerAnims(anim_Stand, anim_Run, anim_Jump, anim_Fall, anim_Crawl, anim_WallJump, anim_Flip, anim_TakeDamage);

            weapon = new PlasmaRifle(this);
            if (!isAI)
                hud = new HeroHud(this);
            
        }
        /// <summary>
        /// The stun argument is dropped, so a Trooper is never stunned by damage.
        /// </summary>
        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            
            return base.TakeDamage(giver, damage, false);
        }
        public override void KillSounds()
        {
            weapon.NewSceneCleanup();
        }
        public override void NewSceneCleanup()
        {
            weapon.NewSceneCleanup();
            
        }
        /// <summary>
        /// Inverse is set before the jump file is read, and base.SetVariables runs last, after
        /// runningSpeed is known; running.txt is loaded into a throwaway CounterVariable only to
        /// take its TargetSpeed.
        /// </summary>
        public override void SetVariables()
        {
            jumping.Inverse = true;

            string structuredHome = StringHelper.Home + @"Variables\Trooper\";
            jumping.SetVariablesFromFile(structuredHome + "jumping.txt");

            CounterVariable counter = new CounterVariable();
            counter.SetVariablesFromFile(structuredHome + "running.txt");
            runningSpeed = counter.TargetSpeed;

            base.SetVariables();
        }
        /// <summary>
        /// Order matters here: Import fills the animations that FixFrames indexes, and the tile is
        /// added to the layer only after it has been adjusted.
        /// </summary>
        protected virtual void LoadTile()
        {
            string home = StringHelper.Home + @"Characters\Hero\";

            if (playerDevice == PlayerDevice.Keyboard)
                home += "hero.xml";
            else
                home += "hero.xml";

            XElement root = RennoviaGlobal.GetRootNode(home);
            tile = new Tile(charLayer);
            tile.Import(root);

            CreateMasks();

            FixFrames();
            
            charLayer.AddTile(tile);

            AddEffects();

            LoadTrails(5, 4);
            
            // Non-AI heroes start on animation 1, the odd partner of anim_Stand.
            if (!IsAI)
                tile.SetAnimation(1);
        }
        /// <summary>
        /// Indices are fixed slots in the imported hero.xml, for example 47 is anim_Die plus one
        /// and 23 is anim_Flip plus one; a file with fewer animations would throw here.
        /// </summary>
        protected void FixFrames()
        {
            tile.Animations[47].LastFrame.AnimLength = 1000;
            // For all running, make sure to shorten the animation frame
            // to compensate for space.
            float div = .75f;
            tile.Animations[5].FrameLengthMultiplier(div);
            tile.Animations[7].FrameLengthMultiplier(div);
            tile.Animations[9].FrameLengthMultiplier(div);

            // Anims 5, 7 and 9 also need to change so that the character
            // keeps steady on the ground. Shifted 4 pixels to the left.

            var deviation = new Vector2(-4, 0);
            tile.Animations[5].AddDeviation(deviation);
            tile.Animations[7].AddDeviation(deviation);
            tile.Animations[9].AddDeviation(deviation);

            // All 'Jump' animations shifted.
            deviation = new Vector2(-7, 8);
            tile.Animations[11].AddDeviation(deviation);
            tile.Animations[17].AddDeviation(deviation);

            // Flip: remove the last frame and deviate it.
            FrameAnimation flip = tile.Animations[23];
            // Doubling the frame length slows the flip, so dropping the last frame still leaves it
            // longer than before.
            flip.FrameLengthMultiplier(2f);
            flip.Frames.Remove(flip.LastFrame);
            flip.AddDeviation(new Vector2(-4, 0)); 

            this.SetMirrorFrames(new Vector2(-6, 0), 0);
        }
        protected void CreateMasks()
        {
            standardMaskInfo = new RectMaskInfo(new Vector2(34, 54), new Vector2(12, 34));
            crawlMaskInfo = new RectMaskInfo(new Vector2(32, 64), new Vector2(12, 24));
            wallSlideMaskInfo = new RectMaskInfo(new Vector2(34, 0), new Vector2(12, 24));
            // Only the standard info builds the initial body mask; the crawl and wall-slide infos
            // are just kept in fields.
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);
        }
        protected bool AimUpPressed()
        {
            // With relative shoulder buttons, the shoulder on the facing side aims up, so facing
            // left needs LeftShoulder; otherwise only RightShoulder counts.
            if (relativeShoulderButtons)
            {
                return (FaceRight && controls["RightShoulder", true] || !FaceRight && controls["LeftShoulder", true]);
            }
            return controls["RightShoulder", true];
        }
        public override void AttachToVehicle(Vehicle vehicle)
        {
            if (vehicle is Bike)
            {
                tile.SetAnimation(anim_RideBike + 1);
            }
            base.AttachVehicle(vehicle, new Vector2(4,-36));
        }
        public override void Update()
        {
            base.Update();
            
            // Roll built up by HandleFlip is reset as soon as any non-flip animation is playing,
            // so the sprite never stays tilted.
            if (tile.Roll != 0 && !IsAnim(flipAnim))
            {
                tile.Roll = 0;
            }
        }
        public override void HandleControls()
        {
            if (AttachedToVehicle) return;
            base.HandleControls();
        }
        public override void CheckStand()
        {
            // Stand logic runs only with no active states and while neither hurt nor dead.
            if (states.Count == 0 && !takingDamage && !isDead)
            {
                states.Remove(5);
                // When not aiming up, a shot is allowed to play out: Stand is set only after the
                // Shoot animation reaches frame 2 or the weapon stops attacking, and after
                // StandShootUp has finished. When not aiming up during an active Shoot, the aim-up
                // check below also fails, so nothing changes that frame.
                if (!IsAnim(anim_Stand) && !aimUp || IsAnim(anim_StandShootUp) && !aimUp)
                {
                if (!IsAnim(anim_Shoot) || !weapon.IsAttacking)
                {
                    if (IsAnim(anim_Shoot) && tile.CurrentAnimation.CurFrame < 2) return;
                    if (IsAnim(anim_StandShootUp) && !tile.CurrentAnimation.Finished) return;
                    SetAnimation(anim_Stand);
                    return;
                }
                }
                if (!IsAnim(anim_StandShootUp) && aimUp)
                {
                    SetAnimation(anim_StandShootUp);
                }
               
            }
        }
        protected override void HandleFlip()
        {
            base.HandleFlip();

            // Roll grows by 30 degrees-units per unit of timeDelta, for example 0.5 per frame at a
            // timeDelta of 1/60, and spins the opposite way when facing left.
            float speed = 30 * timeDelta;
            tile.Roll += (FaceRight ? speed : -speed);
        }
        protected override void SetRunAnim(bool runRight)
        {
            // Parity gives the current direction: an odd index is a rightward animation. For
            // example CurAnim 5 with runRight true gives div 1 and curRight true, and since 5 is
            // in the 4 to 9 run range, SetAnimation is skipped whenever IsAnim reports 8 or
            // anim_Run.
            int div = tile.CurAnim % 2;
            bool curRight = div == 0 && !runRight || div == 1 && runRight;
            bool isShootUp = tile.CurAnim >= 4 && tile.CurAnim <= 9;
            
            if (curRight)
            {
                if (isShootUp)
                {
                    if (IsAnim(8) || IsAnim(anim_Run)) return;
                }
            }


            tile.SetAnimation(runRight ? anim_Run + 1 : anim_Run);
        }
        /// <summary>
        /// Base teardown runs first, then the death animation plays and deadTime marks when it
        /// began.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            tile.Roll = 0;
            SetAnimation(anim_Die);
            deadTime = TimeHelper.GetTotalTicks;

            states.Remove(3);
            states.Remove(1);
            controls.Enable = false;
            MaskIgnoreGravity = false;
        }
        /// <summary>
        /// The cast relies on the constructor having set weapon to a PlasmaRifle.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ((PlasmaRifle)weapon).Dispose();
        }
        /// <summary>
        /// Same shutdown as Destroy, but with no death animation: the tile leaves the layer at once
        /// and the Trooper is marked inactive.
        /// </summary>
        public override void CompletelyKill()
        {
            states.Remove(3);
            states.Remove(1);
            controls.Enable = false;
            MaskIgnoreGravity = false;
            ObjectLayer.TileLayer.RemoveTile(tile);
            isActive = false;
        }
    }
}
