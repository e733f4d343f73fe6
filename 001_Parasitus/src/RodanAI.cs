/*
 * Runs a sword-wielding boss as a frame-by-frame state machine. Update is called each frame: it
 * moves any live sonic-boom projectile, updates the collapsing lightning, and then runs the
 * handler for the current state. Each SetX method sets the animation, the state number and the
 * shared counter's Speed and Limit, and the matching handler advances that counter until it moves
 * to another state. DrawSword (state 1) is the hub that picks the next attack from the hero's
 * offset and distance. Once health drops below half, a one-time SummonUniverse sequence turns on
 * the second phase, which unlocks the sonic boom and the run-time uppercut.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Rennovia;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Parasitus
{
    /// <summary>
    /// State numbers used throughout: 0 waiting, 1 drawing the sword and deciding, 2 elemental
    /// strike, 3 uppercut, 4 run, 5 smoke teleport, 6 slash, 7 summon universe, 8 sonic boom.
    /// </summary>
    public class RodanAI : EnemyAI
    {
        /// <summary>
        /// Hit rectangles: their sizes are set in the constructor, and CheckSwordCollision
        /// repositions swordMask on every call.
        /// </summary>
        protected Rennovia.RectangleF swordMask, uppercutMask;
        protected CustomParticleSystem smokeScreen, fireCharge, orbCharge, finalFlash;
        protected WhiteFade whiteFade;
        protected ParticleGroup universe;
        protected BlockSparkParticleSystem sparkCharge;
        protected CollapsingLightning collapsingLightning;
        
        protected Tile swordGlow;
        /// <summary>
        /// Shared timer for every state: Speed counts up and Limit is the threshold, so each SetX
        /// method must reset both before its handler runs.
        /// </summary>
        protected CounterVariable counter = new CounterVariable();
        protected float uppercutCounter;
        /// <summary>
        /// Holds the state number of the last attack chosen; DrawSword checks it for 3 (uppercut)
        /// to follow an uppercut with an elemental strike.
        /// </summary>
        protected int lastMove;
        protected RodanDiffVariable rodanDiffVariable;

        protected CustomParticleSystem sonicBoom;
        protected Rennovia.RectangleF sonicboomMask;

        /// <summary>
        /// Alpha cap for the visible boss; the fade-ins stop at this value instead of full opacity.
        /// </summary>
        protected const byte stealthTransparency = 190;
        /// <summary>
        /// drawCharge shows charge particles and holds the projectile still; launchedProj lets an
        /// attack animation skip one frame before acting; awake is set once the hero comes near;
        /// secondPhase is set once by SummonUniverse; slashSound limits the swipe sound to one play
        /// per slash.
        /// </summary>
        protected bool drawCharge, launchedProj, awake, secondPhase, slashSound;
        protected Vector2 smokePos;

        protected Microsoft.Xna.Framework.Audio.Cue electricCue;
        public Microsoft.Xna.Framework.Audio.Cue ElectricCue
        {
            get { return electricCue; }
        }
        /// <summary>
        /// True while waiting, while not yet awake, during the smoke teleport (5) and during the
        /// universe summon (7).
        /// </summary>
        public bool Invincible
        {
            get
            {
                return (state == 5 || awake == false || state == 0 || state == 7);
            }

        }
        public RodanDiffVariable DiffVariable
        {
            get { return this.rodanDiffVariable; }
        }
        /// <summary>
        /// Starts in state 0 with a 300-unit wake-up fade. All particle systems and the sword glow
        /// are built before the hit masks and the sound cue.
        /// </summary>
        public RodanAI(BipedalEnemy ownerCharacter, string variablePath)
            : base(ownerCharacter, variablePath)
        {
            state = 0;
            counter.Limit = 300;
            rodanDiffVariable = new RodanDiffVariable(1);
            awake = false;
            launchedProj = false;
            InitEffects();
            whiteFade = new WhiteFade(objectLayer, camera, 500);


            // The sword hit box is 32 wide and 16 taller than the body rectangle;
            // CheckSwordCollision only sets its position.
            swordMask = new RectangleF(0, 0, 32, rectMask.MainRect.Height + 16);
            uppercutMask = new RectangleF(0, 0, 32, 16);
            string homePath = StringHelper.Home + "Effects\\\\" + "sonicboom.xml";
            XElement root = RennoviaGlobal.GetRootNode(homePath);
            // The sonic boom gets its own particle system and starts with AutoAdding off, so it
            // emits only after StartProjectile.
            sonicBoom = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2,
             name + "_sonicboom");
            sonicBoom.Import(root);
            sonicBoom.AutoAdding = false;
            sceneManager.AddLayer(sonicBoom);
            sonicboomMask = new RectangleF(0, 0, 8, 64);
            // The cue is played and paused right away, so SetElementalStrike can later Resume it
            // and DisableEffects can pause it again.
            electricCue = SoundEngine.GetCue("electric");
            electricCue.Play();
            electricCue.Pause();
        }
        /// <summary>
        /// Removes the sonic-boom layer from the scene and disposes the electric cue.
        /// </summary>
        public override void Dispose()
        {
            sceneManager.RemoveAndDisposeLayer(sonicBoom);
            electricCue.Dispose();
        }
        /// <summary>
        /// Turns off particle emission for the projectile and for each lightning bolt, and silences
        /// the electric cue, without changing the AI state.
        /// </summary>
        public override void DisableEffects()
        {
            if (sonicBoom != null)
                sonicBoom.AutoAdding = false;
            for (int i = 0; i < collapsingLightning.Lightnings.Length; i++)
            {
                collapsingLightning.Lightnings[i].Particle.AutoAdding = false;
            }
            electricCue.Pause();
        }
        /// <summary>
        /// Returns the tile to the walk animation, mirrored horizontally.
        /// </summary>
        public override void ResetAI()
        {
            character.SetAnimation((int)Rodan.Anim.Walk);
            character.Tile.CurrentFrame.MirrorHorizontal = true;
        }
        public override void SetVariables()
        {

        }
        /// <summary>
        /// Builds the visual effects. Each particle system is created, its settings are imported or
        /// changed, Reinitialize is called where settings were edited, AutoAdding is turned off,
        /// and the system is added to the scene. Each one emits only when the state code turns it
        /// on.
        /// </summary>
        protected void InitEffects()
        {

            // The glow overlay clones the boss tile onto the additive layer. Its frames are given
            // the glowing sword texture further down, and Update keeps it in step with the tile.
            swordGlow = new Tile(objectLayer.AdditiveLayer);
            swordGlow.CloneInfo(tile);
            swordGlow.Visible = false;

            sparkCharge = new BlockSparkParticleSystem(sceneManager, Vector3.Zero, camera, 2,
                name + "_SparkCharge");

            fireCharge = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2,
                name + "_FireCharge");

            orbCharge = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2,
                name + "_OrbCharge");
            smokeScreen = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2,
                name + "_SmokeScreen");
            finalFlash = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2,
                name + "_FinalFlash");
            universe = new ParticleGroup(objectLayer);

            string homePath = StringHelper.Home + "Effects\\" + "rodancharge.xml";
            XElement root = RennoviaGlobal.GetRootNode(homePath);
            root = RennoviaGlobal.FirstElement(root.Descendants("ParticleSystem"));
            // Fire and orb charge both load the same charge settings; the orb then differs only by
            // its purple texture.
            fireCharge.Import(root);        
            orbCharge.Import(root);

            homePath = StringHelper.Home + "Effects\\" + "rodansmokescreen.xml";
            root = RennoviaGlobal.GetRootNode(homePath);
            root = RennoviaGlobal.FirstElement(root.Descendants("ParticleSystem"));
            smokeScreen.Import(root);

            homePath = StringHelper.Home + "Effects\\" + "finalcharge.xml";
            root = RennoviaGlobal.GetRootNode(homePath);
            root = RennoviaGlobal.FirstElement(root.Descendants("ParticleSystem"));
            finalFlash.Import(root);
            finalFlash.Depth = 2;
            finalFlash.AutoAdding = false;

            // The final screen is a particle group, imported whole and kept off until the second
            // white fade fills the screen.
            homePath = StringHelper.Home + "Effects\\" + "finalscreen.xml";
            root = RennoviaGlobal.GetRootNode(homePath);
            universe.Import(root);
            universe.LowestDepth = -1;
            universe.AllAutoAdding = false;

            orbCharge.Settings.TextureName = "firepurple.png";

            // Settings are edited after import and before Reinitialize, so the extra 200 particles
            // and the half-second lifetime take effect.
            sparkCharge.Settings.MaxParticles += 200;
            sparkCharge.Settings.Duration = TimeSpan.FromSeconds(0.5);
            fireCharge.Reinitialize();
            orbCharge.Reinitialize();
            sparkCharge.Reinitialize();
            fireCharge.Depth = orbCharge.Depth = sparkCharge.Depth = 1;
            fireCharge.AutoAdding = orbCharge.AutoAdding = sparkCharge.AutoAdding =
                smokeScreen.AutoAdding = false;
            smokeScreen.Depth = 2;
            sceneManager.AddLayer(orbCharge);
            sceneManager.AddLayer(fireCharge);
            sceneManager.AddLayer(sparkCharge);
            sceneManager.AddLayer(smokeScreen);
            sceneManager.AddLayer(finalFlash);

            // Every frame of every animation in the glow clone gets the sword-glow texture, so it
            // lines up with the boss tile frame for frame.
            Texture2D glowSword = sceneManager.Media.CreateTexture2DFromFile("rodansword.png");
            foreach (FrameAnimation fa in swordGlow.Animations)
            {
                foreach (Frame frm in fa.Frames)
                {
                    frm.Texture = glowSword;
                }
            }
            objectLayer.AdditiveLayer.AddTile(swordGlow);
            collapsingLightning = new CollapsingLightning((Rodan)character);
        }
        /// <summary>
        /// The projectile and the lightning are updated before the state dispatch, so they keep
        /// moving whatever state the boss is in.
        /// </summary>
        public override void Update()
        {
            HandleProjectile();
            collapsingLightning.Update();
            switch (state)
            {
                case 0:
                    Wait();
                    break;
                case 1:
                    DrawSword();
                    break;
                case 4:
                    Run();
                    break;
                case 6:
                    Slash();
                    break;
                case 3:
                    Uppercut();
                    break;
                case 2:
                    ElementalStrike();
                    break;
                case 5:
                    SmokeTeleport();
                    break;
                case 7:
                    SummonUniverse();
                    break;
                case 8:
                    SonicBoom();
                    break;
            }
            // The glow copies the tile's position, transform, animation and frame. Its colour is
            // set to a grey equal to the tile's alpha, so on the additive layer it fades together
            // with the boss: alpha 190 gives grey 190, alpha 0 makes it disappear.
            swordGlow.Pos = tile.Pos;
            swordGlow.Transform = tile.Transform;
            swordGlow.CurAnim = tile.CurAnim;
            swordGlow.CurrentAnimation.CurFrame = tile.CurrentAnimation.CurFrame;
            Color col = new Color(tile.VertColors[0].A, tile.VertColors[0].A, tile.VertColors[0].A);
            swordGlow.SetVertColour(-1, col);
        }
        /// <summary>
        /// Stops emission and clears launchedProj. The projectile's position is left as it was.
        /// </summary>
        public void DisableProjectile()
        {
            sonicBoom.AutoAdding = false;
            launchedProj = false;
        }
        /// <summary>
        /// Moves the live sonic boom and applies damage. It does nothing while the projectile is
        /// off or while a charge is being drawn, so the projectile holds still during a charge.
        /// Each call moves it by timeDelta * Gravity.X * 0.075; for example, Gravity.X 100 and
        /// timeDelta 1 give 7.5 units. The 8x64 mask is centred on it, and a hero overlapping the
        /// mask takes 5 damage on every call.
        /// </summary>
        public void HandleProjectile()
        {
            if (!sonicBoom.AutoAdding)
                return;
            if (drawCharge)
                return;
            float change = timeDelta * sonicBoom.Settings.Gravity.X * 0.075f;
            sonicBoom.PosX += change;
            sonicboomMask.X = sonicBoom.PosX - sonicboomMask.Width / 2;
            sonicboomMask.Y = sonicBoom.PosY - sonicboomMask.Height / 2;
            BasicHero hero = (BasicHero)terrain.IsCollidingWithHero(sonicboomMask);
            if (hero != null)
            {
                float damage = 5;
                hero.TakeDamage(character, damage, true);
            }
        }
        /// <summary>
        /// Launches from the boss centre. The imported horizontal speed keeps its size, and its
        /// sign is set from FaceRight, so the boom travels the way the boss faces.
        /// </summary>
        public void StartProjectile()
        {
            DisableProjectile();
            sonicBoom.AutoAdding = true;
            sonicBoom.Pos = character.CentrePos;
            launchedProj = false;
            float speedX = Math.Abs(sonicBoom.Settings.Gravity.X) ;
            if (FaceRight == false)
                speedX *= -1;
            sonicBoom.Settings.Gravity = new Vector3(speedX, 0, 0);
        }
        /// <summary>
        /// Faces the hero with the summon animation and enters state 7; SummonUniverse waits for
        /// that animation to finish.
        /// </summary>
        protected void SetSummonUniverse()
        {
            ClosestHero();
            tile.SetAnimation(dirFromHero.X > 0 ? (int)Rodan.Anim.SummonUniverseRight : (int)Rodan.Anim.SummonUniverse);
            state = 7;
        }
        /// <summary>
        /// Sets bloom on the second rendering pass and hides every layer whose name contains "snow"
        /// and every tile layer not named Floor (compared without case), leaving the floor against
        /// the universe backdrop.
        /// </summary>
        protected void InitUniverseGraphics()
        {
            sceneManager.RenderingChain.Passes[1].Parameters["bloomThreshold"].SetValue(0.1f);
            sceneManager.RenderingChain.Passes[1].Parameters["bloomBrightness"].SetValue(0.75f);
            foreach (Rennovia.Layer lyr in objectLayer.CurrentMap.LayerList)
            {
                if (lyr.Name.Contains("snow"))
                    lyr.Visible = false;
                if (lyr is Rennovia.TileLayer)
                {
                    if (lyr.Name.Equals("Floor", StringComparison.CurrentCultureIgnoreCase) != true)
                        lyr.Visible = false;
                }
            }
        }
        /// <summary>
        /// Runs in three stages. When the summon animation finishes, the final flash starts, the
        /// white fade activates and secondPhase is set. When the fade fully covers the screen, the
        /// universe is shown at (192, 48) and the map is restyled once. When the fade is no longer
        /// active, the flash stops and the boss returns to drawing his sword. Setting secondPhase
        /// also keeps SetDrawSword from sending the boss back here.
        /// </summary>
        protected void SummonUniverse()
        {
            if (tile.CurrentAnimation.Finished && !secondPhase)
            {
                finalFlash.AutoAdding = true;
                finalFlash.Pos = character.CentrePos;
                whiteFade.Activate();
                secondPhase = true;
            }
            if (secondPhase == false)
                return;
            if (whiteFade.FillScreen(timeDelta * 4) && universe.AllAutoAdding == false)
            {
                universe.AllAutoAdding = true;
                universe.AllPos = new Vector2(12 * 16, 48);
                InitUniverseGraphics();
            }
            if (!whiteFade.IsActive)
            {
                finalFlash.AutoAdding = false;
                SetDrawSword();
            }
        }
        /// <summary>
        /// Before waking, the boss only watches for a hero within 128 units horizontally. It then
        /// pauses the background music and marks itself awake. After that, Speed grows by timeDelta
        /// * 2 against the limit of 300 set in the constructor, and alpha follows (1 - Speed/Limit)
        /// * 255; at Speed 150 that is 127. Once Speed passes the limit, the boss music starts and
        /// the first attack cycle begins.
        /// </summary>
        protected void Wait()
        {
            if (awake)
            {
                counter.Speed += timeDelta * 2;
                byte newAlpha = (byte)((1 - counter.Speed / counter.Limit) * 255);
                tile.SetAlpha(newAlpha);
                if (counter.Speed > counter.Limit)
                {
                    character.SetBossBattleBGM();
                    SetDrawSword();
                }
            }
            else
            {
                BipedalCharacter hero = ClosestHero();
                if (Math.Abs(dirFromHero.X) < 128)
                {
                    SoundEngine.PauseBGM();

                    awake = true;
                }
            }
        }
        /// <summary>
        /// The first time health is below half and the second phase has not started, the universe
        /// summon runs instead. Otherwise the boss faces the hero and waits in state 1. The wait is
        /// 30 plus the health fraction times 40, so 70 at full health and 30 at zero health: a
        /// weaker boss attacks sooner.
        /// </summary>
        protected void SetDrawSword()
        {
            if (secondPhase == false && ((Rodan)character).Health < character.MaxHealth / 2)
            {
                SetSummonUniverse();
                return;
            }
            ClosestHero();
            tile.SetAnimation(dirFromHero.X > 0 ? 
                (int)Rodan.Anim.DrawSwordRight : (int)Rodan.Anim.DrawSword);
            state = 1;
            launchedProj = false;
            counter.Speed = 0;
            counter.Limit = 30 + ((Rodan)character).Health /
                character.MaxHealth * 40;
        }
        /// <summary>
        /// Raises alpha by 20 * timeDelta per frame while it is under the stealth cap; for example,
        /// 100 becomes 120 when timeDelta is 1.
        /// </summary>
        protected void BecomeVisible()
        {
            if (tile.VertColors[0].A < stealthTransparency)
            {
                tile.SetAlpha((byte)(tile.VertColors[0].A + 20 * timeDelta));
            }
        }
        /// <summary>
        /// The decision hub, run once the wait counter reaches its limit. First it looks at a live,
        /// hittable hero within 144 units horizontally. A vertical offset below -64 gives an
        /// uppercut, or an elemental strike if the offset is below -80 and the last move was an
        /// uppercut. An offset above 64 gives an elemental strike while no lightning is active.
        /// Otherwise distance decides: under 48 slashes; from 48 to 64 draws 0-9, where 0-4
        /// teleports, 5-6 strikes and 7-9 slashes. Beyond that, a possible second-phase sonic boom
        /// is checked, then running.
        /// </summary>
        protected void DrawSword()
        {
            Random randGen = new Random(TimeHelper.GetRandTicks);
            BecomeVisible();
            counter.Speed += timeDelta;
            BipedalCharacter hero = ClosestHero();
            if (counter.Speed < counter.Limit)
                return;
            if (hero.IsDead == false && hero.Invulnerable == false && Math.Abs(dirFromHero.X) < 144)
            {
                if (dirFromHero.Y < -64)
                {
                    if (dirFromHero.Y < -80 && lastMove == 3)
                    {
                        SetElementalStrike();
                        return;
                    }
                    SetUppercut();
                    return;
                }
                // If SetElementalStrike refuses because lightning is still active, the state stays
                // 1 with the counter at its limit, so the whole decision runs again next frame.
                if (dirFromHero.Y > 64 && collapsingLightning.IsActive == false)
                {
                    SetElementalStrike();
                    return;
                }
            }
            if (distFromHero < 64)
            {
                if (distFromHero < 48)
                {
                    SetSlash();
                    return;
                }
                int next = randGen.Next(0, 10);
                if (next < 5)
                    SetSmokeTeleport();
                else if (next < 7)
                    SetElementalStrike();
                else
                    SetSlash();
                return;
            }
            ClosestHero();
            // The sonic boom is only considered in the second phase, while no lightning is active,
            // when PosY is above 7 tiles (112), dirFromHero.Y is under 32, and the Gus.NextInt(0,
            // 4) == 0 check also passes.
            if (PosY < 7*16 && dirFromHero.Y < 32 &&
                collapsingLightning.IsActive == false && secondPhase == true &&
                Gus.NextInt(0, 4) == 0)
            {
                SetSonicBoom();
                return;
            }
            if (distFromHero > 160)
            {
                SetRun();
                return;
            }
            // At a middle distance (64 to 160), draws 0-3 run and draws 4-9 try an elemental
            // strike.
            int randTax = randGen.Next(0, 10);
            if (randTax < 4)
            {
                SetRun();
            }
            else
            {
                SetElementalStrike();
            }
        }
        /// <summary>
        /// Faces the hero and runs for up to 50 units of counter time; the counter then stops
        /// rising but the run continues until Run picks the next move.
        /// </summary>
        protected void SetRun()
        {
            ClosestHero();
            tile.SetAnimation(dirFromHero.X > 0 ? (int)Rodan.Anim.RunRight : (int)Rodan.Anim.Run);
            state = 4;//Running
            counter.Speed = 0;
            counter.Limit = 50;
        }
        /// <summary>
        /// The run speeds up as the counter nears its limit. Speed is runSpeed plus the counter
        /// fraction times timeDelta, and the animation gains 5 to 7 per frame; at half the limit it
        /// gains 6. After moving, the boss checks exits in order: in the second phase, a hero above
        /// (Y offset below -32) within 96 triggers an uppercut; a hero blocking or attacking within
        /// 124 triggers a teleport; overlapping within 16, or running away from the hero, triggers
        /// a slash.
        /// </summary>
        public void Run()
        {
            float counterPercent = counter.Speed / counter.Limit;
            float speed = rodanDiffVariable.runSpeed + counterPercent * timeDelta;
            tile.CurrentAnimation.AnimCounter += 5 + counterPercent * 2;
            Pos += (FaceRight ? character.WalkDir : -character.WalkDir) * speed;
            counter.Speed += 1 * timeDelta;
            if (counter.Speed > counter.Limit)
            {
                counter.Speed = counter.Limit;
            }
            BipedalCharacter hero = ClosestHero();
            bool awayFromHero = (dirFromHero.X > 0 && FaceRight == false) ||
                        (dirFromHero.X < 0 && FaceRight == true);
            if (secondPhase && dirFromHero.Y < -32 && distFromHero < 96)
            {
                SetUppercut();
                return;
            }
            if (distFromHero < 124)
            {
                if (((BasicHero)hero).IsBlocking || ((BasicHero)hero).IsAttacking)
                {
                    SetSmokeTeleport();
                    return;
                }
            }
            if (distFromHero < 16 || awayFromHero)
            {
                SetSlash();
                return;
            }
        }
        /// <summary>
        /// Hides the boss at once (alpha 0) and drops smoke at his centre, pushed 32 units ahead
        /// when he was running. SmokeTeleport then waits 30 units of time before moving him.
        /// </summary>
        protected void SetSmokeTeleport()
        {
            state = 5;
            smokePos = character.CentrePos;
            if (tile.CurAnim == (int)Rodan.Anim.RunRight || tile.CurAnim == (int)Rodan.Anim.Run)
            {
                smokePos.X += FaceRight ? 32 : -32;
            }

            counter.Speed = 0;
            counter.Limit = 30;
            smokeScreen.Pos = smokePos;
            smokeScreen.AutoAdding = true;
            tile.SetAlpha(0);
            SoundEngine.PlaySound("swoosh");
        }
        /// <summary>
        /// After the wait, the boss reappears in one of two ways, chosen by whether he was running.
        /// The move happens only on the frame when alpha is still 0. After that, alpha rises by 5
        /// per frame, so it takes 38 frames to reach the 190 cap. If CanTeleport rejects the new
        /// spot, the old position is restored, the smoke stops and the boss goes back to drawing
        /// his sword.
        /// </summary>
        protected void SmokeTeleport()
        {
            counter.Speed += timeDelta;
            if (counter.Speed > counter.Limit)
            {
                if (tile.CurAnim == (int)Rodan.Anim.RunRight || tile.CurAnim == (int)Rodan.Anim.Run)
                {
                    if (tile.VertColors[0].A == 0)
                    {
                        // From a run, the boss appears 32 units from the hero on the side he is
                        // facing, at his own height. CurAnim then steps by one: down when facing
                        // right, up otherwise. After the fade-in he slashes.
                        BipedalCharacter hero = ClosestHero();
                        Vector2 lastPos = Pos;
                        Pos = hero.Pos;
                        float shiftX = 32;
                        if (FaceRight)
                            PosX += shiftX;
                        else
                            PosX -= shiftX;
                        PosY = lastPos.Y;
                        if (CanTeleport() == false)
                        {
                            Pos = lastPos;
                            smokeScreen.AutoAdding = false;
                            SetDrawSword();
                            return;
                        }
                        tile.CurAnim += (FaceRight ? -1 : 1);
                    }
                    tile.SetAlpha((byte)(tile.VertColors[0].A + 5));
                    if (tile.VertColors[0].A >= stealthTransparency)
                    {
                        tile.SetAlpha(stealthTransparency);
                        smokeScreen.AutoAdding = false;
                        SetSlash();
                    }
                }
                else
                {
                    if (tile.VertColors[0].A == 0)
                    {
                        // Outside a run, the boss moves 128 units toward the side away from the
                        // hero. The shift is reversed when PosX lies past the map edge test (the
                        // map minimum or maximum offset by 64 units). He reappears in the
                        // draw-sword animation and returns to state 1.
                        ClosestHero();
                        Vector2 lastPos = Pos;
                        float posShift = 128;
                        bool heroFarRight = dirFromHero.X > 0;
                        if (heroFarRight && PosX < objectLayer.CurrentMap.MinPoint.X - (12 * 16 - posShift))
                            posShift *= -1;
                        if (heroFarRight == false && PosX > objectLayer.CurrentMap.MaxPoint.X + (12 * 16 - posShift))
                            posShift *= -1;
                        if (heroFarRight)
                            PosX -= posShift;
                        else
                            PosX += posShift;
                        PosY = lastPos.Y;
                        if (CanTeleport() == false)
                        {
                            Pos = lastPos;
                            smokeScreen.AutoAdding = false;
                            SetDrawSword();
                            return;
                        }
                        Tile.SetAnimation(FaceRight ?
                            (int)Rodan.Anim.DrawSwordRight : (int)Rodan.Anim.DrawSword);
                    }
                    tile.SetAlpha((byte)(tile.VertColors[0].A + 5));
                    if (tile.VertColors[0].A >= stealthTransparency)
                    {
                        tile.SetAlpha(stealthTransparency);
                        smokeScreen.AutoAdding = false;
                        SetDrawSword();
                    }
                }
            }
        }
        /// <summary>
        /// Accepts only X from 0 to 672 (14 * 16 * 3) where neither the left nor the right body
        /// rectangle collides with terrain.
        /// </summary>
        protected bool CanTeleport()
        {
            if (Pos.X < 0 || PosX > 14 * 16 * 3)
                return false;
            if (terrain.IsCollidingWithRest(rectMask.LeftRect) != null)
                return false;
            if (terrain.IsCollidingWithRest(rectMask.RightRect) != null)
                return false;
            return true;
        }
        /// <summary>
        /// Chooses the slash animation by facing, not by the hero's side, records the slash in
        /// lastMove, and resets the one-time swipe sound.
        /// </summary>
        protected void SetSlash()
        {
            tile.SetAnimation(FaceRight ? (int)Rodan.Anim.RightSlash : 
                (int)Rodan.Anim.Slash);
            state = 6;
            counter.Speed = 0;
            counter.Limit = 500;
            lastMove = state;
            SetSwordMaskPos();
            slashSound = false;
        }
        protected void SetSwordMaskPos()
        {
        }
        /// <summary>
        /// The animation advances by 3 * timeDelta extra each frame. On every frame except the
        /// first and last, the sword can hit and the swipe sound plays once. When the animation
        /// finishes, the attack ends and the boss teleports away if the hero is within 80,
        /// otherwise he draws his sword again.
        /// </summary>
        protected void Slash()
        {
            tile.CurrentAnimation.AnimCounter += timeDelta * 3;
            if (tile.CurrentAnimation.Finished)
            {
                character.FinishAttack();
                ClosestHero();
                if (distFromHero < 80)
                {
                    SetSmokeTeleport();
                    return;
                }
                SetDrawSword();
                return;
            }
            if (tile.CurrentAnimation.CurFrame != 0 &&
                tile.CurrentAnimation.CurFrame != tile.CurrentAnimation.NumFrames - 1)
            {
                if (slashSound == false)
                {
                    slashSound = true;
                    SoundEngine.PlaySound("swipe");
                }
                CheckSwordCollision();
            }
        }
        /// <summary>
        /// Places the sword mask just past the front edge of the body rectangle and half the body
        /// height above its top. It then scans collision objects attached to characters, ignores
        /// any whose owner is not a BasicHero, and passes the first one it overlaps to CheckAttack.
        /// At most one target is checked per call.
        /// </summary>
        protected void CheckSwordCollision()
        {
            RectangleF mask = null;
            if (state == 3)
                mask = swordMask;
            else
                mask = swordMask;
            mask.X = FaceRight ? rectMask.MainRect.X2 : rectMask.MainRect.X - mask.Width;
            mask.Y = rectMask.MainRect.Y - rectMask.Dimensions.Y / 2;
            foreach (TerrainObject tObj in objectLayer.Terrain.CollisionObjects)
            {
                if (tObj.AttachedToCharacter)
                {
                    if (tObj.AttachedToCharacter && tObj.OwnerCharacter is BasicHero == false)
                        continue;
                    if (RectangleF.IsCollision(mask, ((RectangleTerrain)tObj).MainRect))
                    {
                        character.CheckAttack(tObj, rodanDiffVariable.slashStrength);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Leaps forward at half the run speed in the facing direction, records the uppercut in
        /// lastMove, and starts the jump.
        /// </summary>
        protected void SetUppercut()
        {
            tile.SetAnimation(FaceRight ? (int)Rodan.Anim.RightUpper : (int)Rodan.Anim.Uppercut);
            state = 3;
            counter.Speed = 0;
            counter.Limit = 500;
            uppercutCounter = 0;
            character.LeapSpeed = FaceRight ? rodanDiffVariable.runSpeed / 2 : -rodanDiffVariable.runSpeed / 2;
            ((Rodan)character).StartJump();
              
            lastMove = state;
            SoundEngine.PlaySound("rodanuppercut");
        }
        /// <summary>
        /// The animation advances 5 per frame. The sword can hit only during the first 20 units of
        /// time, but the state lasts until the boss lands, and then he returns to drawing his
        /// sword.
        /// </summary>
        protected void Uppercut()
        {
            tile.CurrentAnimation.AnimCounter += 5;
            uppercutCounter += timeDelta;
            if (uppercutCounter < 20)
            {
                CheckSwordCollision();
            }
            if (character.isAirborne == false)
            {
                character.FinishAttack();
                SetDrawSword();
                return;
            }
        }
        /// <summary>
        /// Does nothing while lightning is still active, so a caller that expects a state change
        /// may stay where it was. Otherwise it starts a 100-tick charge with spark particles and
        /// resumes the electric cue.
        /// </summary>
        protected void SetElementalStrike()
        {
            if (collapsingLightning.IsActive == true)
                return;
            tile.SetAnimation(FaceRight ? (int)Rodan.Anim.RightElem : (int)Rodan.Anim.Elem);
            state = 2;
            drawCharge = true;
            counter.Speed = 0;
            counter.Limit = 100;
            lastMove = state;
            electricCue.Resume();
        }
        
        /// <summary>
        /// Clears any earlier projectile first, then uses the same charge animation as the
        /// elemental strike with fire particles, since HandleDrawCharge checks state 8.
        /// </summary>
        protected void SetSonicBoom()
        {
            DisableProjectile();
            
            tile.SetAnimation(FaceRight ? (int)Rodan.Anim.RightElem : (int)Rodan.Anim.Elem);
            state = 8;
            drawCharge = true;
            counter.Speed = 0;
            counter.Limit = 100;
            lastMove = state;
        }
        /// <summary>
        /// While the animation index is 5 or lower, the charge animation is playing; the counter
        /// gains 1 per call, not timeDelta, until it passes 100 and the attack animation starts.
        /// The first attack frame only sets launchedProj. From frame 2 on, the charge ends once,
        /// and the wave sound and projectile start. When the animation finishes, the boss returns
        /// to state 1.
        /// </summary>
        protected void SonicBoom()
        {
            HandleDrawCharge();
            if (tile.CurAnim <= 5)
            {
                counter.Speed++;

                if (counter.Speed > counter.Limit)
                {
                    tile.SetAnimation(FaceRight? (int)Rodan.Anim.RightElemAttack :
                        (int)Rodan.Anim.ElemAttack);
                }
            }
            else
            {
                if (tile.CurrentAnimation.Finished == false && launchedProj == false)
                {
                    launchedProj = true;
                    return;
                }
                if (tile.CurrentAnimation.CurFrame > 1 && drawCharge)
                {
                    drawCharge = false;
                    SoundEngine.PlaySound("rodanwave");
                    StartProjectile();
                }
                SetSwordMaskPos();
                if (tile.CurrentAnimation.Finished)
                {
                    SetDrawSword();
                }
            }
        }
        /// <summary>
        /// Same charge timing as the sonic boom. The first attack frame starts the collapsing
        /// lightning, and from frame 1 on the sparks stop. When the animation finishes, the boss
        /// returns to state 1.
        /// </summary>
        protected void ElementalStrike()
        {
            HandleDrawCharge();
            if (tile.CurAnim <= 5)
            {
                counter.Speed++;

                if (counter.Speed > counter.Limit)
                {
                    tile.SetAnimation(FaceRight ? (int)Rodan.Anim.RightElemAttack :
                        (int)Rodan.Anim.ElemAttack);
                }
            }
            else
            {
                if (tile.CurrentAnimation.Finished == false && launchedProj == false)
                {
                    launchedProj = true;
                    collapsingLightning.Start();
                    return;
                }
                if (tile.CurrentAnimation.CurFrame >= 1)
                {
                    drawCharge = false;                    
                }
                SetSwordMaskPos();
                if (tile.CurrentAnimation.Finished)
                {
                    SetDrawSword();
                }
            }
        }
        /// <summary>
        /// While a charge is drawn, three particles per frame are added at a point offset from the
        /// body rectangle by facing. State 8 adds still fire particles, and state 2 adds sparks
        /// with random speeds from -40 up to 40 on each axis. Other states add nothing even if
        /// drawCharge is set.
        /// </summary>
        protected void HandleDrawCharge()
        {
            if (drawCharge)
            {
                Vector3 drawPos = new Vector3(rectMask.Pos, 0);
                drawPos.X -= FaceRight ? 2 : -18;
                drawPos.Y += 3;
                int numDraw = 3;
                Random randGen = new Random(TimeHelper.GetRandTicks);
                for (int i = 0; i < numDraw; i++)
                {
                    if (state == 8)
                        fireCharge.AddParticle(drawPos, Vector3.Zero);
                    if (state == 2)
                    {
                        int vel = 40;
                        sparkCharge.AddParticle(drawPos, new Vector3(randGen.Next(-vel, vel), randGen.Next(-vel, vel), 0));
                    }
                }
            }
        }
        /// <summary>
        /// Returns Lightning whatever the random draw gives.
        /// </summary>
        protected RodanProjectile.ProjType ChooseProjectile()
        {
            Random randGen = new Random(TimeHelper.GetRandTicks);
            randGen.Next(0, 3);
            return RodanProjectile.ProjType.Lightning;
        }
    }
}
