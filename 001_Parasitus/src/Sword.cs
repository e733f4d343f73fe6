/*
 * Drives a sword weapon for a Ninja-type owner: it draws a sword tile that mirrors the owner's
 * animations, scans each frame's grey pixels to find the blade, and emits fire particles along it
 * according to the owner's charge level. StartAttack maps the combo step (attackState), the button
 * pressed and whether block is held to special moves, each gated by ObjectLayer.comboUnlocked and
 * by the presses recorded in alternateList. Update runs every frame in a fixed order: tile and
 * launcher shell, base logic, projectile release, final combo, grenade launch, slam, projectile
 * flight, sword particles, flip hits and hit-frame collision, with Finish last. The projectile and
 * its explosion share the activeProj and projExploded flags and the projRect hitbox between
 * ShootProjectile and CheckProjectile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;
using System.Xml.Linq;

namespace Parasitus
{
    /// <summary>
    /// Weapon whose combo moves, particles and hitboxes are driven by the owner's current animation
    /// and attackState.
    /// </summary>
    public class Sword : SyncedWeapon
    {
        #region Fields

        /// <summary>
        /// Launcher shell that is updated every frame and fired by Update when the reversed
        /// grenade-launcher wind-up has finished.
        /// </summary>
        protected LauncherShell shell;

        /// <summary>
        /// Holds one entry per combo step, indexed attackState - 1, so later steps can check
        /// earlier presses. The entry is written even when the move it asks for is then refused.
        /// </summary>
        protected ButtonPress[] alternateList; //ie Once the combo is commited to alternates, no more normal attacks allowed

        #region Should be in panel
        /// <summary>
        /// Blade data for one animation frame, built by scanning the sword texture.
        /// </summary>
        public struct FrameEdgeData
        {
            /// <summary>
            /// Grey, non-transparent pixels of the frame, in pixels from the frame's top-left
            /// corner.
            /// </summary>
            public List<Vector2> EdgePoints;
            //Prob don't need angle, just use Reverse variable
            public Vector2 EdgeDirection;
        }

        /// <summary>
        /// Indexed [animation][frame] in the same order as tile.Animations, so tile.CurAnim and
        /// CurFrame can look up the blade directly.
        /// </summary>
        protected List<FrameEdgeData>[] SwordEdges;
        /// <summary>
        /// Same layout as SwordEdges, but X is measured from the frame's right edge.
        /// </summary>
        protected List<FrameEdgeData>[] SwordEdgesReverse;
        #endregion

        /// <summary>
        /// Blade flame for charge level 1; it only emits when AddParticlesToSword calls
        /// AddParticle.
        /// </summary>
        protected Rennovia.CustomParticleSystem fireChargeOne;
        /// <summary>
        /// Blade flame for charge levels 2 and 3.
        /// </summary>
        protected Rennovia.CustomParticleSystem fireChargeTwo;
        /// <summary>
        /// Trail of the flying projectile. Its Pos is the projectile's position, and its Gravity.X
        /// holds the flight speed and direction.
        /// </summary>
        protected Rennovia.CustomParticleSystem fireChargeThreeProj;
        protected Rennovia.CustomParticleSystem fireChargeFour;

        /// <summary>
        /// Blast particles, shared by the projectile explosion and the slam.
        /// </summary>
        protected Rennovia.CustomParticleSystem explosionProj;

        /// <summary>
        /// Projectile hitbox, 4x4 in flight and 160x160 while exploding.
        /// </summary>
        protected Rennovia.RectangleF projRect;
        protected Rennovia.RectangleF enemyRect;
        /// <summary>
        /// Slam box, 32 by 80, placed in front of the owner by CheckSlam.
        /// </summary>
        protected Rennovia.RectangleF slamRect;
        /// <summary>
        /// Box of 64 by 64 centred on the owner, used to hit enemies while rolling.
        /// </summary>
        protected Rennovia.RectangleF flipRect;

        /// <summary>
        /// Time spent in the current explosion; particles are emitted until it reaches 50.
        /// </summary>
        protected float explosionCounter;

        /// <summary>
        /// True while the projectile is showing its explosion rather than flying.
        /// </summary>
        protected bool projExploded;
        /// <summary>
        /// True from firing until the projectile leaves the camera or its explosion ends; while
        /// set, no second projectile can be fired.
        /// </summary>
        protected bool activeProj;

        /// <summary>
        /// Time spent in the final combo; looping stops once it passes 100.
        /// </summary>
        protected float finalComboCounter;

        #endregion //Fields

        #region Properties
        /// <summary>
        /// Setting visibility forwards the value to the sword tile and to the charge, projectile
        /// and explosion particle systems, so these need to exist before it is set.
        /// </summary>
        public override bool Visible { get { return base.Visible; }
            set {
                tile.Visible = value;
                fireChargeOne.Visible = value;
                fireChargeTwo.Visible = value;
                fireChargeThreeProj.Visible = value;
                explosionProj.Visible = value; } }

        /// <summary>
        /// Keeps the attack from ending during the state-4 slide animation and during the reversed
        /// grenade-launcher wind-up, which Update must first turn into the forward launch.
        /// </summary>
        public override bool CanFinishAttack
        {
            get
            {
                if (attackState == 4 && curAttackAnim == 1)
                    return false;

                if (owner.IsAnim(Ninja.anim_GrenadeLauncher) && owner.Tile.CurrentAnimation.Reverse)
                    return false;

                return base.CanFinishAttack;
            }
        }

        /// <summary>
        /// Owner cast to Ninja, used for the Ninja-only move setters.
        /// </summary>
        protected Ninja coatOwner { get { return (Ninja)owner; } }

        /// <summary>
        /// With at most one combo unlocked, the combo ends at step 3 instead of the base final
        /// step.
        /// </summary>
        public override int FinalAttackState { get { if (ObjectLayer.comboUnlocked <= 1) return 3; else return base.FinalAttackState; } }

        #endregion //Properties

        /// <summary>
        /// LoadSwordTile runs first because it builds the tile and particle systems that later
        /// members use. The mask is a 64 by 48 collision rectangle that starts inactive and is
        /// registered with Terrain. Base strength is 1, which FindFinalStrength builds on.
        /// </summary>
        public Sword(BasicHero ownerCharacter)
            : base(ownerCharacter) 
        {
            LoadSwordTile();
            mask = new RectangleTerrain(100, new Vector2(64f, 48f));
            mask.IsActive = false;
            mask.Name = "Sword";

            //Need Length, Width
            projExploded = false;
            projRect = new RectangleF(0f, 0f, 4f, 4f);
            slamRect = new RectangleF(0f, 0f, 32f, 80f); //Temp
            flipRect = new RectangleF(0f, 0f, 64f, 64f);

            alternateList = new ButtonPress[4];

            shell = new LauncherShell(ownerCharacter);

            Terrain.AddCollisionObject(mask);
            strength = 1f;
        }

        #region Methods

        /// <summary>
        /// Builds the sword tile by cloning the owner's tile, so every animation and frame lines up
        /// with the body, and then replaces every frame's texture with the sword sheet. GamePad2
        /// gets the red sheet and purple fire. Frame widths, texture coordinates and offsets are
        /// fixed before ExtractSwordEdgePoints runs, so the blade data matches the adjusted frames.
        /// The particle systems are then loaded from XML and added as scene layers.
        /// </summary>
        public void LoadSwordTile()
        {
            tile = new Tile(owner.ObjectLayer.TileLayer);
            tile.Animate = false;

            owner.ObjectLayer.TileLayer.AddTile(tile);

            //Temp
            string file = "coatninjasword.png";
            if (owner.PlayerDevice == PlayerDevice.GamePad2)
                file = "coatninjaswordred.png";
            Texture2D texture = SceneManager.Media.CreateTexture2DFromFile(file);

            tile.CloneInfo(owner.Tile);

            foreach(FrameAnimation anim in tile.Animations)
                foreach(Frame frame in anim.Frames)
                    frame.Texture = texture;

            //Hmm, slightly bugged spinning uppercut
            tile.Animations[28].AddDeviation(new Vector2(0f, 1f));
            // Animations 28 and 29 are shifted down by one pixel.
            tile.Animations[29].AddDeviation(new Vector2(0f, 1f));

            //Fix Width and Texcoord of McGuffin frames.
            tile.Animations[3].Frames[1].Width = 63;
            // Frames 1 and 2 of animations 2 and 3 are narrowed to 63 pixels and start one pixel
            // further right on the sheet.
            tile.Animations[3].Frames[1].TextureCoordinate = new Vector2(65f, 64f);
            tile.Animations[3].Frames[1].Deviation = new Vector2(1f, 0f);

            tile.Animations[3].Frames[2].TextureCoordinate = new Vector2(129f, 64f);
            tile.Animations[3].Frames[2].Width = 63;
            tile.Animations[3].Frames[2].Deviation = new Vector2(1f, 0f);

            tile.Animations[2].Frames[1].Width = 63;
            tile.Animations[2].Frames[1].TextureCoordinate = new Vector2(65f, 64f);
            tile.Animations[2].Frames[1].Deviation = new Vector2(tile.Animations[2].Frames[1].Deviation.X - 1f, 0f);

            tile.Animations[2].Frames[2].TextureCoordinate = new Vector2(129f, 64f);
            tile.Animations[2].Frames[2].Width = 63;
            tile.Animations[2].Frames[2].Deviation = new Vector2(tile.Animations[2].Frames[2].Deviation.X - 1f, 0f);
            
            // Animation numbers for the four attack slots; curAttackAnim indexes this array, so
            // slot 1 is animation 20 and slot 3 is animation 24.
            attackAnims = new int[4] { 18,20,22,24 };

            // Has to follow the frame fixes above, because it reads each frame's texture
            // coordinate and size.
            ExtractSwordEdgePoints();

            //Particle Effect Set up
            {
                string effFileName = StringHelper.Home + "Effects\\swordCombo1.xml";

                // AutoAdding is turned off below, so this system only emits when AddParticle is
                // called explicitly.
                fireChargeOne = new CustomParticleSystem(SceneManager, Vector3.Zero, owner.ObjectLayer.LayerCamera, 2, "Sword_FireCharge");

                XElement root = RennoviaGlobal.GetRootNode(effFileName);
                fireChargeOne.Import(root);

                fireChargeOne.Reinitialize();
                fireChargeOne.Pos = Vector2.Zero;
                fireChargeOne.AutoAdding = false;
                fireChargeOne.Depth = 2;

                // Shortens particle life to an eighth of the file's value; for example, 800 ms
                // becomes 100 ms.
                fireChargeOne.Settings.Duration = new TimeSpan(fireChargeOne.Settings.Duration.Ticks / 8);

                if (owner.PlayerDevice == PlayerDevice.GamePad2)
                    fireChargeOne.Settings.TextureName = "firepurple.png";
                
                effFileName = StringHelper.Home + "Effects\\swordCombo2.xml";

                fireChargeTwo = new CustomParticleSystem(SceneManager, Vector3.Zero, owner.ObjectLayer.LayerCamera, 2, "Sword_FireCharge");
                root = RennoviaGlobal.GetRootNode(effFileName);
                fireChargeTwo.Import(root);

                fireChargeTwo.Reinitialize();
                fireChargeTwo.Pos = Vector2.Zero;
                fireChargeTwo.AutoAdding = false;
                fireChargeTwo.Depth = 2;

                // Halves the particle life for charge levels 2 and 3.
                fireChargeTwo.Settings.Duration = new TimeSpan(fireChargeTwo.Settings.Duration.Ticks / 2);

                if (owner.PlayerDevice == PlayerDevice.GamePad2)
                    fireChargeTwo.Settings.TextureName = "firepurple.png";

                #region Projectile Related
                
                effFileName = StringHelper.Home + "Effects\\explosionfire.xml";

                // The layer name includes the owner's name, so each owner's explosion layer has
                // its own name.
                explosionProj = new CustomParticleSystem(SceneManager, Vector3.Zero, owner.ObjectLayer.LayerCamera, 1, owner.Name + "sword_explosion");
                root = RennoviaGlobal.GetRootNode(effFileName);
                explosionProj.Import(root);

                explosionProj.Reinitialize();
                explosionProj.Pos = Vector2.Zero;
                explosionProj.AutoAdding = false;
                // Zero gravity lets the explosion particles keep their radial directions.
                explosionProj.Settings.Gravity = Vector3.Zero;
                explosionProj.Depth = 2;
                // The explosion layer is added here, and the other three are added at the end of
                // the block.
                SceneManager.AddLayer(explosionProj);

                if (owner.PlayerDevice == PlayerDevice.GamePad2)
                    explosionProj.Settings.TextureName = "firepurple.png";

                effFileName = StringHelper.Home + "Effects\\swordCombo3shot.xml";

                fireChargeThreeProj = new CustomParticleSystem(SceneManager, Vector3.Zero, owner.ObjectLayer.LayerCamera, 2, "Sword_FireCharge");
                root = RennoviaGlobal.GetRootNode(effFileName);
                fireChargeThreeProj.Import(root);

                fireChargeThreeProj.Reinitialize();
                fireChargeThreeProj.Pos = Vector2.Zero;
                // ShootProjectile switches AutoAdding on while the projectile flies, and
                // CheckProjectile switches it off again.
                fireChargeThreeProj.AutoAdding = false;

                if (owner.PlayerDevice == PlayerDevice.GamePad2)
                    fireChargeThreeProj.Settings.TextureName = "firepurple.png";

                fireChargeThreeProj.Depth = 2;
                #endregion
                
                SceneManager.AddLayer(fireChargeOne);
                SceneManager.AddLayer(fireChargeTwo);
                SceneManager.AddLayer(fireChargeThreeProj);
            }
        }

        //there must be a better way to do this :(
        protected void ExtractSwordEdgePoints()
        {
            //slow, but seems okay
            
            SwordEdges = new List<FrameEdgeData>[tile.Animations.Count];
            
            // For every animation and frame, scans the frame's rectangle in the texture's pixel
            // array, where index = y * texture width + x. Each pixel with equal R, G and B and
            // nonzero alpha counts as blade. For example, a frame at texture coordinate (65,64)
            // with such a pixel at (70,80) stores the point (5,16). A line fitted through the
            // points gives EdgeDirection.
            for (int curAnim = 0; curAnim < tile.Animations.Count; curAnim++)
            {
                SwordEdges[curAnim] = new List<FrameEdgeData>();
                for (int curFrame = 0; curFrame < tile.Animations[curAnim].NumFrames; curFrame++)
                {
                    FrameEdgeData data = new FrameEdgeData();
                    data.EdgePoints = new List<Vector2>();
                    //make shortener variables
                    uint frameYTop = (uint)tile.Animations[curAnim].Frames[curFrame].TextureCoordinate.Y;
                    // Bottom and right bounds are exclusive, so a frame of height 48 scans 48
                    // rows.
                    uint frameYBottom = frameYTop + (uint)tile.Animations[curAnim].Frames[curFrame].Height;
                    uint frameXLeft = (uint)tile.Animations[curAnim].Frames[curFrame].TextureCoordinate.X;
                    uint frameXRight = frameXLeft + (uint)tile.Animations[curAnim].Frames[curFrame].Width;

                    // Pixel data is fetched again for every frame.
                    Color[] textureData = tile.Owner.SceneManager.Media.GetTextureData(tile.Texture);

                    //iterate the rows of the textures with the rows of the frame
                    for (uint fY = frameYTop; fY < frameYBottom; fY++)
                    {
                        uint yMult = fY * (uint)tile.Texture.Width;
                        for (uint fX = frameXLeft; fX < frameXRight; fX++)
                        {
                            //is this enough indexing?
                            uint texIndex = yMult + fX;
                            if (textureData[texIndex].R == textureData[texIndex].G
                                && textureData[texIndex].R == textureData[texIndex].B
                                && textureData[texIndex].A > 0)
                            {
                                //found a grey pixel that is not transparent

                                data.EdgePoints.Add(new Vector2(fX - frameXLeft, fY - frameYTop));
                            }
                        }
                    }

                    // Slope of the blade, fitted through all the grey points found in this frame.
                    data.EdgeDirection = MathFunctions.FindSlopeOfPointSet(data.EdgePoints.ToArray());

                    // Logs each frame's slope to the console.
                    Console.WriteLine(String.Format("ExtractSwordEdgePoints  Anim: {0} Frame: {1}  Slope: ({2},{3})\n",curAnim,curFrame,
                        data.EdgeDirection.X,data.EdgeDirection.Y));
                    SwordEdges[curAnim].Add(data);
                }
            }
            
        }

        protected void ExtractSwordEdgePointsReverse()
        {
            //slow, but seems okay

            SwordEdgesReverse = new List<FrameEdgeData>[tile.Animations.Count];

            for (int curAnim = 0; curAnim < tile.Animations.Count; curAnim++)
            {
                SwordEdgesReverse[curAnim] = new List<FrameEdgeData>();
                for (int curFrame = 0; curFrame < tile.Animations[curAnim].NumFrames; curFrame++)
                {
                    FrameEdgeData data = new FrameEdgeData();
                    data.EdgePoints = new List<Vector2>();
                    //make shortener variables
                    int frameYTop = (int)tile.Animations[curAnim].Frames[curFrame].TextureCoordinate.Y;
                    int frameYBottom = frameYTop + tile.Animations[curAnim].Frames[curFrame].Height;
                    int frameXLeft = (int)tile.Animations[curAnim].Frames[curFrame].TextureCoordinate.X;
                    int frameXRight = frameXLeft + tile.Animations[curAnim].Frames[curFrame].Width;

                    Color[] textureData = tile.Owner.SceneManager.Media.GetTextureData(tile.Texture);

                    //iterate the rows of the textures with the rows of the frame
                    for (int fY = frameYBottom-1; fY > -1; fY--)
                    {
                        int yMult = fY * tile.Texture.Width;
                        for (int fX = frameXLeft; fX < frameXRight; fX++)
                        {
                            //is this enough indexing?
                            int texIndex = yMult + fX;
                            if (textureData[texIndex].R == textureData[texIndex].G
                                && textureData[texIndex].R == textureData[texIndex].B
                                && textureData[texIndex].A > 0)
                            {
                                //found a grey pixel that is not transparent

                                data.EdgePoints.Add(new Vector2(fX - frameXRight, fY - frameYTop));
                                
                            }
                        }
                    }

                    data.EdgeDirection = MathFunctions.FindSlopeOfPointSet(data.EdgePoints.ToArray());

                    Console.WriteLine(String.Format("ExtractSwordEdgePoints  Anim: {0} Frame: {1}  Slope: ({2},{3})\n", curAnim, curFrame,
                        data.EdgeDirection.X, data.EdgeDirection.Y));
                    SwordEdgesReverse[curAnim].Add(data);
                }
            }

        }

        /// <summary>
        /// Starts from the base strength, plus 1 when ChargeLevel is above 1. The checks are
        /// ordered, and the first matching move returns. A flip adds 1 and a shoryuken or spinning
        /// upper adds 2. The final combo ignores all of this and returns (4 - ChargeLevel) * 10, so
        /// 30 at charge 1 and 10 at charge 3. PoweredUp adds 2 only when no move matched; for
        /// example, strength 1, charge 2 and powered up gives 4.
        /// </summary>
        protected override float FindFinalStrength()
        {
            float ret = strength;
            if (owner.ChargeLevel > 1)
                ret += 1f;

            //if rolling
            if (owner.IsAnim(Ninja.anim_Flip))                
                return ret + 1f;

            //if slamming
            if (owner.IsAnim(Ninja.anim_FinalCombo))
                return (4 - owner.ChargeLevel) * 10;

            //if shoryu
            if (owner.IsAnim(Ninja.anim_Shoryuken))
                return ret + 2f;

            //if spinning upper
            if (AttackAnim == 3 && attackState == 2)
                return ret + 2f;

            if (((Ninja)owner).States.Contains(CharacterState.PoweredUp))
                ret += 2f;

            return ret;
        }

        protected void AddParticlesToSword()
        {
            // The shoulder barge never shows blade fire.
            if (owner.IsAnim(Ninja.anim_ShoulderBarge))
                return;

            int curAnim = tile.CurAnim;

            int curFrame = tile.CurrentAnimation.CurFrame;

            // The current tile animation and frame select the blade data computed at load time.
            Vector2 roteVec = SwordEdges[curAnim][curFrame].EdgeDirection;
            // Particles are launched at right angles to the blade at speed 30, so the flames
            // stream off its side.
            Vector2 perp = MathFunctions.Perpendicular(roteVec);

            perp *= 30f;
                
            int fireCounter = 0;
            
            int fireCounterLimit = 1;
            fireCounterLimit = 8;
            // Emits from every eighth blade point; 40 points give 5 particles.
            foreach (Vector2 vec in SwordEdges[curAnim][curFrame].EdgePoints)
            {
                fireCounter++;
                if ((fireCounter % fireCounterLimit) == 0)
                {
                    float x = vec.X;
                    if (!owner.FaceRight)
                        x = 64f - vec.X;
                    // World position is the owner's position plus the tile's offset plus the
                    // point's offset within the frame.
                    Vector3 Pos = new Vector3(owner.Pos.X + tile.Pos.X + x, owner.Pos.Y + tile.Pos.Y + vec.Y, 0f);
                    
                    // Charge level 1 uses the short flame, and 2 or 3 the longer one. Other levels
                    // emit nothing.
                    if(owner.ChargeLevel == 1)
                        fireChargeOne.AddParticle(Pos, new Vector3(perp.X, perp.Y, 0f));
                    if(owner.ChargeLevel == 2 || owner.ChargeLevel == 3)
                        fireChargeTwo.AddParticle(Pos, new Vector3(perp.X, perp.Y, 0f));
                }   
            }
        }

        /// <summary>
        /// Fires a single projectile from the owner's centre and turns on the trail. Gravity.X
        /// keeps its size but takes its sign from the facing direction, and CheckProjectile uses it
        /// as the flight speed.
        /// </summary>
        protected void ShootProjectile()
        {
            // Only one projectile can be out at a time.
            if (activeProj)
                return;

            activeProj = true;
            SetDefaultProjRect();
            fireChargeThreeProj.AutoAdding = true;
            fireChargeThreeProj.Pos = owner.CentrePos;
            fireChargeThreeProj.Settings.Gravity = new Vector3(Math.Abs(fireChargeThreeProj.Settings.Gravity.X) *
                (owner.FaceRight ? 1 : -1), fireChargeThreeProj.Settings.Gravity.Y ,0f);
        }

        /// <summary>
        /// The final step plays the final-attack sound, and every other step plays a randomly
        /// numbered grunt.
        /// </summary>
        protected void PlaySound()
        {
            if (attackState == 4)
            {
                SoundEngine.PlaySound("herofinalattack");
                return;
            }

            int whichGrunt = Gus.NextInt(1, 3);
            SoundEngine.PlaySound("herogrunt" + whichGrunt); 
        }
        
        #region Commands

        /// <summary>
        /// Decides the move for the current combo step from the button pressed and whether block is
        /// held. Each special move needs a minimum comboUnlocked value: flip 5, barge 3, grenade
        /// launcher 7, spinning upper 1, slide 2, shoryuken 6, final combo 8, dive jump 4. Moves
        /// that set their own animation return without reaching PlaySound and base.StartAttack. A
        /// plain Normal press at step 1 and the dive jump at step 4 fall through to both.
        /// </summary>
        protected override void StartAttack(ButtonPress press)
        {
            if (owner.IsDead)
                return;

            // Recorded before any checks, so a refused press still counts for later steps.
            alternateList[attackState - 1] = press;

            #region Attacking
            //Start
            if (attackState == 1 && press == ButtonPress.Alternate && owner.Controls["block", true])
            {
                if (ObjectLayer.comboUnlocked < 5)
                    return;

                // Block plus Alternate at step 1 starts the roll. hurtWithCurrentAnim is cleared
                // so the roll can hit again through CheckFlip.
                owner.SetFlip();
                hurtWithCurrentAnim = false;
                isAttacking = true;
                PlaySound();
                return;
            }
            //Start
            else if (attackState == 1)
            {
                if (press == ButtonPress.Alternate)
                {
                    if (ObjectLayer.comboUnlocked < 3)
                        return;

                    // Animation 2 is the standing pose, so the barge only starts from standing
                    // still. Otherwise the press does nothing.
                    if (owner.IsAnim(2)) //ie standing in place
                    {
                        coatOwner.SetShoulderBarge();
                        SetAttack(Ninja.anim_ShoulderBarge);
                    }
                    return;
                }
                else if (press == ButtonPress.Normal && owner.Controls["block", true])
                {
                    if (ObjectLayer.comboUnlocked < 7)
                        return;

                    SetAttack(Ninja.anim_GrenadeLauncher);
                    // The launcher animation first plays reversed as a wind-up, and Update starts
                    // the forward launch once it finishes.
                    owner.Tile.CurrentAnimation.Reverse = true;
                    owner.Tile.CurrentAnimation.Reset();
                    return;
                }
            }
            //Start
            else if (attackState == 2 && press == ButtonPress.Alternate)
            {
                if (ObjectLayer.comboUnlocked < 1)
                    return;

                int oldAttackAnim = curAttackAnim;
                // Slot 3 is the spinning upper. Update runs CheckSlam for it, and
                // FindFinalStrength and CheckCollision treat it specially.
                curAttackAnim = 3;

                // hurtWithCurrentAnim is cleared only when the animation actually changes.
                if (oldAttackAnim != curAttackAnim)
                    hurtWithCurrentAnim = false;

                owner.SetAnimation(attackAnims[curAttackAnim]);
                isAttacking = true;
                lastFrame = 0;

                SoundEngine.PlaySound("herofinalattack"); 

                // Syncs the sword tile to the newly set owner animation straight away.
                UpdateTile();
                return;
            }
            else if (attackState == 3 && press == ButtonPress.Alternate)
            {
                // The slide is refused if the second press was Alternate.
                if (ObjectLayer.comboUnlocked < 2 || alternateList[1] == ButtonPress.Alternate)
                    return;

                int oldAttackAnim = curAttackAnim;
                curAttackAnim = 1;

                if (oldAttackAnim != curAttackAnim)
                    hurtWithCurrentAnim = false;

                owner.SetAnimation(attackAnims[curAttackAnim]);
                isAttacking = true;
                lastFrame = 0;



                UpdateTile();

                // Slot 1 at step 3 also makes the owner slide.
                coatOwner.SetSlide();
                PlaySound(); 
                return;
            }
            else if(attackState == 4 && press == ButtonPress.Alternate)
            {
                if (ObjectLayer.comboUnlocked < 6 || alternateList[1] == ButtonPress.Alternate)
                    return;

                coatOwner.SetShoryuken();
                SetAttack(Ninja.anim_Shoryuken);
                return;
            }
            else if (attackState == 4 && press == ButtonPress.Normal && owner.Controls["block", true])
            {
                if (ObjectLayer.comboUnlocked < 8)
                    return;
                
                // The final combo needs the first three presses to all have been Normal, as in
                // Normal, Normal, Normal, then block plus Normal.
                bool initial = true;
                for (int i = 0; i < 3; i++)
                    if (alternateList[i] != ButtonPress.Normal)
                        initial = false;

                if(!initial)
                    return;

                SetAttack(Ninja.anim_FinalCombo);

                // Enemies stay frozen and the animation loops until Update ends the combo, which
                // happens some time after finalComboCounter passes 100.
                owner.ObjectLayer.FreezeEnemy = true;
                owner.Tile.CurrentAnimation.Loop = true;
                finalComboCounter = 0f;
                PlaySound(); 
                return;
            }
            else if (attackState == 4 && press == ButtonPress.Normal) //final
            {
                // The dive jump is refused if the third press was Alternate.
                if (ObjectLayer.comboUnlocked < 4 || alternateList[2] == ButtonPress.Alternate)
                    return;

                coatOwner.SetDiveJump();
            }
            #endregion Attacking

            PlaySound();
            base.StartAttack(press);
        }

        /// <summary>
        /// Ends the combo by resetting the step to 0, clearing the attacking flag and stopping the
        /// rumble.
        /// </summary>
        public override void Finish()
        {
            attackState = 0;  //lol, hardcodedness
            isAttacking = false;
            owner.SetRumble(0f);
        }

        /// <summary>
        /// Refuses a new press in several cases. At step 0 it refuses while an attack is running,
        /// and refuses Alternate unless the owner is standing or blocking. At any step it refuses
        /// while the barge or final combo plays. At step 2 it refuses before the last two frames,
        /// and at step 3 it refuses a Normal press in the air, while recovering or during a
        /// shoryuken. Otherwise a running attack can only be chained before its last frame, or on
        /// the last frame while more than 20 counter units remain.
        /// </summary>
        public override bool CanAttack(ButtonPress press)
        {
            if (attackState == 0)
            {
                if (IsAttacking || (press == ButtonPress.Alternate && !owner.IsAnim(2) && !owner.IsAnim(Ninja.anim_Block)))
                    return false;
            }

            //lazy thing...
            if (owner.IsAnim(Ninja.anim_ShoulderBarge) || owner.IsAnim(Ninja.anim_FinalCombo))
                return false;

            //needs cancelling
            if (attackState == 2)
            {
                // With 6 frames, a step-2 press is only accepted on frames 4 and 5.
                if (((curAttackAnim != attackAnims[1] && press == ButtonPress.Normal) || tile.CurrentAnimation.CurFrame < tile.CurrentAnimation.NumFrames - 2))
                    return false;
            }
            //pretty hardcodey.. #String
            if (attackState == 3)
            {
                if ((owner.isAirborne && press == ButtonPress.Normal) || (owner.States.Contains(CharacterState.Recovering) || owner.IsAnim(Ninja.anim_Shoryuken)))
                    return false;
            }

            // For example, with AnimLength 60 on the last frame, a counter of 45 fails 45 < 40, so
            // the press is refused while attacking.
            bool ret = tile.CurrentAnimation.CurFrame < tile.CurrentAnimation.NumFrames - 1;

            if(!ret)
                ret = tile.CurrentAnimation.AnimCounter < tile.CurrentFrame.AnimLength - 20;

            if (IsAttacking && !ret)
                return false;
            
            return base.CanAttack(press);
        }

        #endregion //Command

        #region Fancy things

        /// <summary>
        /// Marks a roll as an attack, so Update adds blade particles and hit-frame collision for
        /// it.
        /// </summary>
        public void EnableFlipAttacking()
        {
            if (owner.IsAnim(Ninja.anim_Flip))
                isAttacking = true;
        }

        #endregion

        /// <summary>
        /// Restores the 4x4 flight size, leaving the position unchanged.
        /// </summary>
        protected void SetDefaultProjRect()
        {
            projRect.Width = 4f;
            projRect.Height = 4f;
        }

        /// <summary>
        /// Advances the projectile through two phases. In flight it moves, leaves the camera, or
        /// hits terrain or an enemy. After a hit it shows its explosion until the explosion counter
        /// reaches 50. Both phases end by clearing activeProj so another shot can be fired.
        /// </summary>
        protected void CheckProjectile()
        {
            if (!activeProj)
                return;

            if (projExploded)
            {
                // Each update adds six particles in 60-degree steps, at speed 48 * 4 = 192.
                explosionCounter += timeDelta;
                if (explosionCounter < 50f)
                {
                    int mod = 6;
                    for (int i = 0; i < mod; i++)
                    {
                        Vector3 Dir = new Vector3(MathFunctions.RotateFromOrigin(new Vector2(48f, 0f), Vector2.Zero, 60 * i), 0f);
                        Dir *= 4f;
                        // projRect was moved 80 up and to the left of the trail position at
                        // impact, so adding 80 puts the burst at the impact point.
                        explosionProj.AddParticle(new Vector3(projRect.X + 80f, projRect.Y + 80f, 0f), Dir);
                    }
                }
                else
                {
                    projExploded = false;
                    activeProj = false;
                }
                
            }
            else
            {
                // Speed scales with the trail's Gravity.X; for example, 200 with a timeDelta of 1
                // moves 10 pixels.
                float xVel = timeDelta * fireChargeThreeProj.Settings.Gravity.X * 0.05f;
                fireChargeThreeProj.PosX += xVel;

                // The 4x4 hitbox is centred on the trail position.
                projRect.X = fireChargeThreeProj.PosX - 2f;
                projRect.Y = fireChargeThreeProj.PosY - 2f;

                //check for leaving camera
                projRect.Width = 128; //fatness check
                // The camera test uses a box 128 wide centred on the projectile, so it is only
                // dropped once it is more than 64 pixels past the camera edge.
                projRect.X -= 62;
                bool isInCamera = RectangleF.IsCollision(projRect, Camera.Rect);

                //put it back
                SetDefaultProjRect();
                // Restores the flight hitbox before the collision tests.
                projRect.X += 62;

                if (!isInCamera)
                {
                    activeProj = false;
                    fireChargeThreeProj.AutoAdding = false;
                    return;
                }

                // Terrain is tested first, and enemies only if no terrain was hit.
                TerrainObject tObj = Terrain.IsCollidingWithRest(projRect);
                
                bool collision = tObj != null;
                
                if (!collision)
                    collision = Terrain.IsCollidingWithEnemies(projRect).Count > 0;

                if (collision)
                {
                    projExploded = true;
                    SoundEngine.PlaySound("GrenadeLauncherExplosion"); 

                    // The blast box is 160 by 160 and centred on the projectile: X goes from pos -
                    // 80 to pos + 80.
                    projRect.Width = 160f;
                    projRect.Height = 160f;
                    projRect.X -= 78f;
                    projRect.Y -= 78f;

                    List<TerrainObject> enemies = Terrain.IsCollidingWithEnemies(projRect);
                    foreach (TerrainObject obj in enemies)
                    {
                        // Every enemy inside the blast is damaged, with the projectile position as
                        // the source.
                        SetDamage((BipedalCharacter)obj.OwnerCharacter, fireChargeThreeProj.Pos, false);
                    }

                    explosionCounter = 0f;
                    fireChargeThreeProj.AutoAdding = false;
                }
            }
        }

        /// <summary>
        /// The order of steps matters. The tile syncs first so frame checks read the current frame,
        /// and Finish runs last so hit frames are processed before the attack ends.
        /// </summary>
        public override void Update()
        {
            UpdateTile();

            shell.Update(ObjectLayer.TimeDelta);

            base.Update();

            //Release projectiles
            if (attackState == 4 && owner.ChargeLevel == 3 && IsAttacking
                && tile.CurrentAnimation.CurFrame == tile.CurrentAnimation.NumFrames - 3)
            {
                ShootProjectile();
            }

            if (owner.IsAnim(Ninja.anim_FinalCombo))
            {
                finalComboCounter += timeDelta;
                
                // A grunt plays on each update whose whole-number counter is a multiple of 10,
                // including 0.
                int counter = (int)finalComboCounter;

                //funny grunts during combo
                if(counter % 10 == 0)
                {
                    int whichGrunt = Gus.NextInt(1, 4);
                    SoundEngine.PlaySound("herogrunt" + whichGrunt); 
                }
                
                // Looping stops after 100 so the animation can finish and end the combo below.
                if(finalComboCounter > 100f)
                    owner.Tile.CurrentAnimation.Loop = false;

                // At the end of the final combo, enemies are unfrozen and every living non-hero
                // touching the sword mask takes forced damage of (4 - ChargeLevel) * 10. The combo
                // then finishes and the update returns early.
                if (owner.Tile.CurrentAnimation.Finished)
                {
                    owner.ObjectLayer.FreezeEnemy = false;
                    
                    foreach (TerrainObject obj in Terrain.CollisionObjects)
                    {
                        if (obj.AttachedToCharacter && obj.OwnerCharacter != null
                            && !obj.OwnerCharacter.IsHero)
                        {
                            BipedalCharacter chara = (BipedalCharacter)obj.OwnerCharacter;

                            if (!chara.IsDead && chara != null && chara.IsColliding(mask.MainRect))
                            {
                                chara.ForceTakeDamage(owner, FindFinalStrength(), true);
                                hurtWithCurrentAnim = true;
                            }
                        }
                    }
                    Finish();
                    return;
                }
            }
            
            // This fires once, when the reversed wind-up finishes. Clearing Reverse keeps it from
            // firing again as the forward animation plays.
            if (owner.IsAnim(Ninja.anim_GrenadeLauncher) && owner.Tile.CurrentAnimation.Finished
                && owner.Tile.CurrentAnimation.Reverse)
            {
                owner.Tile.CurrentAnimation.Reverse = false;
                owner.Tile.CurrentAnimation.Reset();
                owner.Blocking.PushBack(3f);
        
                Vector3 loc = new Vector3(owner.CentrePos, 0f);
                // The shell is launched 8 pixels above the owner's centre, in the facing
                // direction, after a pushback of 3.
                loc.Y -= 8;
                shell.Launch(loc, owner.FaceRight);
            }
        
            // The spinning upper slams from its fourth frame onward.
            if (attackState == 2 && curAttackAnim == 3 && tile.CurrentAnimation.CurFrame > 3)
            {
                CheckSlam();
            }

            CheckProjectile();

            // Sword offset from the owner, which depends on the facing direction.
            dev = new Vector2(owner.FaceRight ? 12 : 4, 0);
            
            bool isRolling = owner.IsAnim(Ninja.anim_Flip);
            if (isAttacking || owner.IsBlocking || isRolling)
            {
                AddParticlesToSword();
            }

            if (isRolling)
            {
                CheckFlip();
            }

            //only attacking from Update if not already checking for collision
            if (!IsAttacking || owner.IsAnim(Ninja.anim_FinalCombo))
                return;

            //aaaaa, can only cross out one if statement! lol, I know this looks shitty.
            if (!owner.IsAnim(Ninja.anim_GrenadeLauncher)
                && (owner.Tile.CurrentFrame == owner.Tile.LastFrame //All attacks have at least one hit frame
                || owner.Tile.CurrentAnimation.CurFrame != lastFrame)) //if new frame
            {
                lastFrame = owner.Tile.CurrentAnimation.CurFrame;  //(For hitting frames

                CheckCollision();
            }

            //Must be at end for some Finish()'s to properly disable hitframes
            if (CanFinishAttack)
                Finish();
        }

        /// <summary>
        /// Damages each living non-hero whose character collides with the 64-pixel box around the
        /// owner. An invulnerable enemy already hurt by this animation is skipped.
        /// </summary>
        protected void CheckFlip()
        {
            flipRect.X = owner.CentrePos.X - flipRect.Width / 2f;
            flipRect.Y = owner.CentrePos.Y - flipRect.Height / 2f;

            // Iterates backwards over Terrain.CollisionObjects.
            for (int i = Terrain.CollisionObjects.Count -1; i > -1; i--)
            {
                TerrainObject obj = Terrain.CollisionObjects[i];
                if (obj.AttachedToCharacter && obj.OwnerCharacter != null
                    && !obj.OwnerCharacter.IsHero)
                {
                    BipedalCharacter chara = (BipedalCharacter)obj.OwnerCharacter;

                    if (!chara.IsDead && !(chara.Invulnerable && hurtWithCurrentAnim))
                    {
                        if (chara != null)
                        {
                            if (chara.IsColliding(flipRect))
                            {
                                SetDamage(chara, new Vector2(0, 0));
                                hurtWithCurrentAnim = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each update adds two blast particles, 22 pixels below and 28 pixels ahead of the owner's
        /// centre, with a random spread of a multiple of 4 in X. They fly roughly straight up, off
        /// by a random multiple of 5 degrees, at speed 48 * 8 = 384. slamRect is then placed in
        /// front of the owner with its bottom on the owner's bottom edge.
        /// </summary>
        protected void CheckSlam()
        {
            for (int i = 0, max = 2; i < max; i++)
            {
                int randi = Gus.NextInt(-3, 3 + 1);

                Vector3 loc = new Vector3(MathFunctions.RotateFromOrigin(new Vector2(48, 0f), Vector2.Zero, -90 + 5 * randi), 0f);
                loc *= 8;
                Vector2 cen = owner.CentrePos;
                cen.Y += 22;
                cen.X += (owner.FaceRight ? 28 : -28);
                cen.X += (4 * Gus.NextInt(-2, 3));
                explosionProj.AddParticle(new Vector3(cen, 0f), loc);
            }


            // Facing right, the box starts at the right edge of the owner's main rectangle. Facing
            // left, it ends at PosX.
            slamRect.X = owner.FaceRight ? owner.Rect.MainRect.X2 : owner.PosX - slamRect.Width;
            slamRect.Y = owner.Rect.MainRect.Y2 - slamRect.Height;

            //Release projectiles
            if (owner.ChargeLevel == 3 && IsAttacking
                && tile.CurrentAnimation.CurFrame == tile.CurrentAnimation.NumFrames - 3)
            {
                ShootProjectile();
            }
        }

        /// <summary>
        /// Outside a roll, the first two frames are treated as wind-up, and the first four for
        /// attack slot 3. The final step is also skipped while the mask ignores gravity. A roll
        /// always reaches the base check.
        /// </summary>
        protected override void CheckCollision()
        {
            //little hacky
            if (!owner.IsAnim(Ninja.anim_Flip))
            {
                if (tile.CurrentAnimation.CurFrame < 2
                    || (AttackAnim == 3 && tile.CurrentAnimation.CurFrame < 4))
                {
                    return;
                }

                if (attackState == 4 && owner.MaskIgnoreGravity)
                    return;
            }
            base.CheckCollision();
        }
        #endregion //Methods
    }
}
