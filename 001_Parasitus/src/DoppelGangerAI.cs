/*
 * Runs a boss enemy as a state machine that cycles Wait, then PlantHazards, then ChaseAndShoot,
 * then back to PlantHazards. Update runs every frame. It first moves the boss back to the centre
 * after it has been outside the map for a while. It then deals contact damage while a flare or the
 * flame slide is emitting. When health drops to a threshold, it switches the mine launcher to
 * flame mode. Finally, it runs the current state. One shared counter times every phase and is
 * reset on each change of state. Particle systems are added as scene layers in LoadParticles and
 * removed in Dispose. The sound cues are started and then paused in the constructor, so attacks
 * can later resume and pause them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Rennovia;

namespace Parasitus
{
    #region DoppelGanger

    class DoppelGangerAI : EnemyAI
    {
        #region AI States
        /// <summary>
        /// State ids stored in the inherited state field. Update's switch acts on ChaseAndShoot,
        /// Wait and PlantHazards. CloseCombat does nothing there, and Die has no case.
        /// </summary>
        public class DoppelgangerStates : IAIStates
        {
            public const int ChaseAndShoot = 0;
            public const int PlantHazards = 1;
            public const int CloseCombat = 2;
            public const int Wait = 3;
            public const int Die = 4;
        }

        public class WeaponMode
        {
            public const int Flamewall = 0;
            public const int Mine = 1;
        }
        #endregion

        #region Attributes
        /// <summary>
        /// counter is the shared phase timer. In Chase it triggers planting after 400. In Wait it
        /// reaches the intro steps at 100, 400 and 600. In PlantHazards it fires one launch per
        /// 100.
        /// </summary>
        private float counter;
        /// <summary>
        /// shootCounter times a flamethrower burst, or in flame mode the cooldown before the next
        /// slide.
        /// </summary>
        private float shootCounter;
        /// <summary>
        /// slideCounter times one flame slide, which ends after 30.
        /// </summary>
        private float slideCounter;
        /// <summary>
        /// outsideCounter collects the time spent outside the map bounds.
        /// </summary>
        private float outsideCounter;

        private bool shooting;

        protected CustomParticleSystem flamethrowerParticles;
        protected CustomParticleSystem redFlare;
        protected CustomParticleSystem blueFlare;
        protected CustomParticleSystem flameSlide;
        protected CustomParticleSystem aura;
        protected CustomParticleSystem vortex;

        protected Cue wind;
        protected Cue flame;
        protected Cue charge;

        protected RectangleF flameMask;
        protected Vector3 rot;

        protected MineLauncher mineLauncher;

        protected bool finishedPlant;
        protected bool isSliding;
        protected bool activated;
        #endregion

        #region Accessors
        public CustomParticleSystem Vortex { get { return vortex; } }

        /// <summary>
        /// Sets the burst length from the health fraction: 40 + 1 × 30 = 70 at full health, down to
        /// 40 at zero.
        /// </summary>
        protected float shootCounterLimit { get { return 40.0f + ((character.Health / character.MaxHealth) * 30.0f); }
        }

        /// <summary>
        /// The boss cannot be hurt while planting (blue flare), while sliding, or while waiting. On
        /// Hard, it also cannot be hurt while the red charge flare of the flamethrower is emitting.
        /// </summary>
        public bool Invincible
        {
            get
            { 
                if(Parasitus.GameDifficulty == Difficulty.Hard && redFlare.AutoAdding)
                    return true;

                return blueFlare.AutoAdding || flameSlide.AutoAdding || state == DoppelgangerStates.Wait;
            }
        }

        /// <summary>
        /// The bounds are x from -48 to 968 and y from -8 to 248, both inclusive.
        /// </summary>
        public bool OutsideMap
        {
            get 
            {
                if( PosX < -48 || PosX > 968)
                    return true;
                if(PosY < -8 || PosY > 248)
                    return true;
                return false;
            }
        }
        #endregion

        #region Updating

        /// <summary>
        /// Advances the mine launcher and keeps both flares 16 units below the character's centre,
        /// with the blue flare sharing the red flare's position.
        /// </summary>
        public void UpdateParticles()
        {
            mineLauncher.Update();

            redFlare.Pos = character.CentrePos;
            redFlare.PosY += 16;
            blueFlare.Pos = redFlare.Pos;
        }

        #endregion
       
        #region Initialising

        /// <summary>
        /// The boss starts in Wait, hidden by ResetAI until the intro in Wait reveals it.
        /// </summary>
        public DoppelGangerAI(BipedalEnemy ownerCharacter)
            : base(ownerCharacter, StringHelper.Home + @"Variables\DoppelGanger\DoppelGangerAI.txt")
        {
            LoadParticles();

            flameMask = new RectangleF();

            state = DoppelgangerStates.Wait;

            // The vortex layer is looked up by name, not created here, yet Dispose removes it
            // along with the rest.
            vortex = (CustomParticleSystem)ownerCharacter.SceneManager.FindLayer("vortex", false);

            activated = false;
       
            wind = SoundEngine.GetCue("wind");
            flame = SoundEngine.GetCue("flamegas");
            charge = SoundEngine.GetCue("charge2");

            // Charge and flame are started and then paused at once, so EnableFlamethrower and
            // SetPlantHazards can simply Resume them. Wind keeps playing for the intro.
            charge.Play();
            charge.Pause();

            wind.Play();
            flame.Play();
            flame.Pause();
        }

        protected void LoadParticles()
        {
            string FileName = StringHelper.Home + @"Effects\\" + @"doppelgangerthrower.xml";
            System.Xml.Linq.XElement root = RennoviaGlobal.GetRootNode(FileName);

            flamethrowerParticles = new CustomParticleSystem(character.SceneManager, Vector3.Zero, objectLayer.LayerCamera, 2, character.Name + "Flamethrower");
            flamethrowerParticles.Import(root);
            // The loaded lifetime is shortened to two thirds, giving a shorter flame.
            flamethrowerParticles.Settings.Duration = TimeSpan.FromTicks((long)(flamethrowerParticles.Settings.Duration.Ticks / 1.5f));  
            flamethrowerParticles.Settings.Gravity *= new Vector3(150.0f, 0.0f, 0.0f);
            flamethrowerParticles.AutoAdding = false;

            FileName = StringHelper.Home + @"Effects\\" + @"doppelgangercharge.xml";
            root = RennoviaGlobal.GetRootNode(FileName);

            // Both flares import the same charge effect. The blue flare then swaps its texture and
            // reinitialises so the change takes effect.
            redFlare = new CustomParticleSystem(character.SceneManager, Vector3.Zero, objectLayer.LayerCamera, 0, character.Name + "Flare");
            redFlare.Import(root);
            redFlare.AutoAdding = false;
            redFlare.Settings.MinColor = new Color(32, 32, 32);
            redFlare.Settings.MaxColor = new Color(128, 128, 128);
            redFlare.Depth = 2;
  
            blueFlare = new CustomParticleSystem(character.SceneManager, Vector3.Zero, objectLayer.LayerCamera, 0, character.Name + "Flare");
            blueFlare.Import(root);
            blueFlare.Settings.TextureName = "fireblue.png";
            blueFlare.Reinitialize();
            blueFlare.AutoAdding = false;
            blueFlare.Depth = 2;
 
            FileName = StringHelper.Home + @"Effects\\" + @"flame1.xml";
            root = RennoviaGlobal.GetRootNode(FileName);

            flameSlide = new CustomParticleSystem(character.SceneManager, Vector3.Zero, objectLayer.LayerCamera, 0, character.Name + "Slide");
            flameSlide.Import(root);
            flameSlide.AutoAdding = false;
            flameSlide.Depth = 2;

            FileName = StringHelper.Home + @"Effects\\" + @"doppelgangeraura.xml";
            root = RennoviaGlobal.GetRootNode(FileName);

            aura = new CustomParticleSystem(character.SceneManager, Vector3.Zero, objectLayer.LayerCamera, 0, character.Name + "Aura");
            aura.Import(root);
            aura.AutoAdding = false;
            aura.Depth = 2;

            // Each system must be a scene layer to be updated and drawn. Dispose removes every one
            // of these layers again.
            character.SceneManager.AddLayer(aura);

            character.SceneManager.AddLayer(redFlare);
            character.SceneManager.AddLayer(blueFlare);
            character.SceneManager.AddLayer(flamethrowerParticles);
            character.SceneManager.AddLayer(flameSlide);

            mineLauncher = new MineLauncher(character);
        }


        /// <summary>
        /// While the boss is still in Wait it stays hidden. Otherwise it returns to chasing, and
        /// SetChaseAndShoot keeps the phase counter if it is already chasing.
        /// </summary>
        public override void ResetAI()
        {
            if (state == DoppelgangerStates.Wait)
                tile.Visible = false;
            else
                SetChaseAndShoot();
            
        }

        public override void SetVariables()
        {
            
        }
        #endregion


        public void DisableAttackParticles()
        {
            flamethrowerParticles.AutoAdding = false;
            flame.Pause();
            redFlare.AutoAdding = false;
            charge.Pause();
        }
        #region Overrides

        public override void Dispose()
        {
            sceneManager.RemoveAndDisposeLayer(flamethrowerParticles);
            sceneManager.RemoveAndDisposeLayer(redFlare);
            sceneManager.RemoveAndDisposeLayer(blueFlare);
            sceneManager.RemoveAndDisposeLayer(flameSlide);

            sceneManager.RemoveAndDisposeLayer(aura);
            sceneManager.RemoveAndDisposeLayer(vortex);

            flame.Dispose();
            wind.Dispose();
            charge.Dispose();
           
            base.Dispose();
        }
        #endregion

        #region Main methods

        /// <summary>
        /// Builds the flamethrower's hit box from the emitter position. A horizontal flame gives a
        /// 40 × 4 box that extends in the facing direction. For example, facing left at x = 300 it
        /// spans 260 to 300. An upward flame gives a 4 × 50 column that ends at pos.Y and starts at
        /// the character's centre x.
        /// </summary>
        protected void SetFlameMaskDimensions(Vector2 pos, bool above)
        {
            float xDim = above ? 4 : 40;
            float yDim = above ? 50 : 4;

            float xPos = character.FaceRight ? pos.X : pos.X - xDim;

            if (above)
                xPos = character.CentrePos.X;

            float yPos = pos.Y;

            if (above)
                yPos -= yDim;
            
            flameMask.X = xPos;
            flameMask.Y = yPos;
            flameMask.Width = xDim;
            flameMask.Height = yDim;
        }

        /// <summary>
        /// The sign of the horizontal gravity follows the facing direction. The emitter sits 36
        /// units ahead and 8 up for a horizontal flame, or 8 ahead and 52 up for an upward one. The
        /// hit box is taken from this final emitter position.
        /// </summary>
        protected void EnableFlamethrower(bool above)
        {
            float gravity = 150.0f;

            if (above)
                flamethrowerParticles.Settings.Gravity = new Vector3(0.0f, gravity, 0.0f);
            else
                flamethrowerParticles.Settings.Gravity = new Vector3(character.FaceRight ? -gravity : gravity, 0.0f, 0.0f);

            flamethrowerParticles.AutoAdding = true;
            redFlare.AutoAdding = true;
            flamethrowerParticles.Pos = character.CentrePos;

            float offset = 36.0f;

            if(above)
                offset = 8.0f;

            flamethrowerParticles.PosX += character.FaceRight ? offset : -offset;
            flamethrowerParticles.PosY += above ? -52 : -8;

            flame.Resume();
            charge.Resume();

            SetFlameMaskDimensions(flamethrowerParticles.Pos, above);
        }

        public override void Update()
        {
            // After more than 100 units of time outside the bounds, the boss is moved to (440,
            // 128) and the timer restarts.
            if(OutsideMap)
            {
                outsideCounter += timeDelta;
                if (outsideCounter > 100.0f)
                {
                    Pos = new Vector2(440.0f, 128.0f);
                    outsideCounter = 0.0f;
                }
            }

            // Contact damage uses a 32 × 32 box centred horizontally on the character and starting
            // at its y position. It applies while any flare or the slide is emitting, except
            // during the Wait intro.
            if ((redFlare.AutoAdding || blueFlare.AutoAdding || flameSlide.AutoAdding) && state != DoppelgangerStates.Wait)
            {
                Character herochar = null;

                RectangleF hazardMask = new RectangleF(character.CentrePos.X - 16.0f, character.PosY, 32.0f, 32.0f);

                herochar = terrain.IsCollidingWithHero(hazardMask);

                if (herochar != null)
                    character.CheckAttack(herochar.BodyMask.TerrainObject, 4.0f);
            }

            // The low-health threshold is 40 on Hard and 20 otherwise. The IsFlame check means the
            // mode is switched only once.
            float health = Parasitus.GameDifficulty == Difficulty.Hard ? 40 : 20;

            if(!mineLauncher.IsFlame && character.Health <= health)
                mineLauncher.SwitchModes();

            switch (state)
            {
                case DoppelgangerStates.ChaseAndShoot:
                    ChaseAndShoot();
                    break;

                case DoppelgangerStates.Wait:
                    Wait();
                    break;

                case DoppelgangerStates.PlantHazards: // comes in, raises his arms, and plants hazards
                    PlantHazards();
                    break;
                case DoppelgangerStates.CloseCombat:
                    break;                
            }
        }

        /// <summary>
        /// The phase counter is kept when the boss is already chasing, so a reset does not delay
        /// the next planting. Attack timers and flags are always cleared.
        /// </summary>
        protected void SetChaseAndShoot()
        {
            if (state != DoppelgangerStates.ChaseAndShoot)
                counter = 0.0f;

            character.SetAnimation(BipedalEnemy.BipedalAnimations.WalkLeft);
            state = DoppelgangerStates.ChaseAndShoot;
            shootCounter = 0.0f;
            slideCounter = 0.0f;
            shooting = false;
            isSliding = false;
        }

        public void SetDeath()
        {
            vortex.AutoAdding = true;
            wind.Resume();
        }

        public void FinishDeath()
        {
            wind.Stop(AudioStopOptions.Immediate);
        }

        /// <summary>
        /// isAbove is true when DirFromHero.Y is below -72. It selects the upward variants in the
        /// attack and movement steps.
        /// </summary>
        protected void ChaseAndShoot()
        {
            bool isAbove = character.DirFromHero.Y < -72.0f;

            if(mineLauncher.IsFlame)
                FlameSlide(isAbove);
            else
                FlameShoot(isAbove);

            Chase(isAbove);
        }

        /// <summary>
        /// When isAbove, the boss only stops to idle if the hero is within 16 and it is not
        /// attacking. While the idle animation is playing, no slide can start or advance.
        /// </summary>
        protected void FlameSlide(bool above)
        {
            if(above)
            {
                if (tile.CurAnim != BipedalEnemy.BipedalAnimations.IdleLeft && character.HorizontalDistanceFromHero < 16 && !shooting)
                    character.SetAnimation(BipedalEnemy.BipedalAnimations.IdleLeft);

                return;
            }

            if (tile.CurAnim == BipedalEnemy.BipedalAnimations.IdleLeft)
                return;

            shootCounter += timeDelta;

            // A hero within 8 starts a slide at once, even during a slide, which restarts
            // slideCounter and stretches the slide. Otherwise a slide needs the hero within 80,
            // the boss facing it, no current attack, and more than 100 units of cooldown.
            bool enableSlide = character.HorizontalDistanceFromHero < 8;

            if(!enableSlide)
                enableSlide = character.HorizontalDistanceFromHero < 80 && !shooting && character.isFacingHero && shootCounter > 100;

            if(enableSlide)
            {
                shooting = true;
                character.SetAnimation(BipedalEnemy.BipedalAnimations.AttackUpSlide);
                if(!flameSlide.AutoAdding)
                    SoundEngine.PlaySound("flamerush");

                flameSlide.AutoAdding = true;
  
                // The gravity's size is kept and its sign is set to match the facing: positive
                // when facing right, negative when facing left.
                float gravity = (float)Math.Abs(flameSlide.Settings.Gravity.X);
                slideCounter = 0.0f;

                if (!character.FaceRight)
                    gravity *= -1.0f;

                flameSlide.Settings.Gravity = new Vector3(gravity, flameSlide.Settings.Gravity.Y, 0.0f);
            }

            if(shooting)
            {
               // The boss moves 5.5 × timeDelta along WalkDir, in the facing direction, and the
               // slide particles follow its centre.
               float Speed = timeDelta * 5.5f;

               if (!character.FaceRight)
                   Speed *= -1.0f;

               Pos += Speed * character.WalkDir;

               flameSlide.Pos = character.CentrePos;

               slideCounter += timeDelta;

               // After 30 units the slide ends, and the shootCounter reset starts the 100-unit
               // cooldown before the next one.
               if(slideCounter > 30.0f)
               {
                   slideCounter = 0.0f;
                   shootCounter = 0.0f;
                   shooting = false;
                   flameSlide.AutoAdding = false;
                   character.FinishAttack();
                   character.SetAnimation(BipedalEnemy.BipedalAnimations.WalkLeft);
               }
            }
        }

        protected void FlameShoot(bool above)
        {
            // A horizontal burst starts when the hero is within 48, the boss faces it, and it is
            // not already attacking. With isAbove, the boss only stops to idle if the hero is
            // within 16, and no burst starts.
            if (character.HorizontalDistanceFromHero < 48 && !shooting && character.isFacingHero)
            {
                if (above && tile.CurAnim != BipedalEnemy.BipedalAnimations.IdleLeft && character.HorizontalDistanceFromHero < 16)
                    character.SetAnimation(BipedalEnemy.BipedalAnimations.IdleLeft);

                if (!above)
                {
                    shooting = true;
                    character.SetAnimation(above ? BipedalEnemy.BipedalAnimations.AttackUp : BipedalEnemy.BipedalAnimations.AttackHorizontal);
                    EnableFlamethrower(above);
                }
            }

            if (shooting)
            {

                // The first 8 units of a burst do no damage. After that, the hit box is tested
                // against the hero every frame.
                if (shootCounter > 8.0f)
                {
                    Character herochar = terrain.IsCollidingWithHero(flameMask);

                    if (herochar != null)
                        character.CheckAttack(herochar.BodyMask.TerrainObject, 4.0f);
                }

                shootCounter += timeDelta;

                if (shootCounter > shootCounterLimit)
                {
                    shootCounter = 0.0f;
                    shooting = false;
                    character.SetAnimation(BipedalEnemy.BipedalAnimations.WalkLeft);
                    DisableAttackParticles();
                    character.FinishAttack();
                }
            }
        }

        /// <summary>
        /// Chase does nothing during an attack, so the phase counter does not advance while
        /// shooting or sliding.
        /// </summary>
        protected void Chase(bool above)
        {
            if (shooting)
                return;

            // The base step is 2 × timeDelta. Flame mode raises it to 3 × timeDelta and speeds up
            // the walk animation.
            Vector2 Distance = timeDelta * 2.0f * WalkDir;

            if (mineLauncher.IsFlame)
            {
                Distance *= 1.5f;
                tile.CurrentAnimation.AnimCounter += timeDelta * 10.0f;
            }

            bool canMove = !(((character.IsAnim(BipedalEnemy.BipedalAnimations.IdleLeft)) && (above)));

            if (canMove)
            {
                // The sign of DirFromHero.X picks the direction of the step. The walk animation is
                // switched only when the facing has to change.
                if (character.DirFromHero.X > 0)
                {
                    Pos += Distance;

                    if (!character.FaceRight)
                        tile.SetAnimation(BipedalEnemy.BipedalAnimations.WalkRight);
                }
                else
                {
                    Pos -= Distance;

                    if (character.FaceRight)
                        tile.SetAnimation(BipedalEnemy.BipedalAnimations.WalkLeft);
                }
            }

            counter += timeDelta;

            // After 400 units of chasing, the attack flare and the charge sound stop and the boss
            // goes on to planting.
            if(counter > 400.0f)
            {
                redFlare.AutoAdding = false;
                charge.Pause();
                SetPlantHazards();
            }
        }

        protected void SetWait()
        {
            tile.SetAnimation(BipedalEnemy.BipedalAnimations.IdleLeft);
            state = DoppelgangerStates.Wait;
            counter = 0.0f;
        }

        /// <summary>
        /// Drives the intro. The boss activates once the hero comes within 128 horizontally and
        /// stays active after that. After 100 units the vortex is swapped for the aura, which then
        /// drifts down toward y 192. After 400 the boss becomes visible, and the background music
        /// is paused only on that first reveal. After 600 the aura stops, the boss music starts,
        /// and planting begins.
        /// </summary>
        protected void Wait()
        {
            if (character.HorizontalDistanceFromHero < 128)
                activated = true;

            if(!activated)
                return;

            counter += timeDelta;

            if(counter > 100.0f)
            {
                // This check on the vortex makes the swap to the aura happen once.
                if(vortex.AutoAdding)
                {
                    aura.Pos = vortex.Pos;
                    aura.PosX += 8.0f;
                    aura.AutoAdding = true;
                    vortex.AutoAdding = false;
                    wind.Pause();
                }
            }

            if (!vortex.AutoAdding)
            {
                if (aura.PosY < 192.0f)
                {
                    aura.PosY += (timeDelta * 0.15f);
                }

                if (counter > 400.0f)
                {
                    if (!tile.Visible)
                        SoundEngine.PauseBGM();

                    tile.Visible = true;

                    if (counter > 600.0f)
                    {
                        aura.AutoAdding = false;
                        character.SetBossBattleBGM();
                        SetPlantHazards();
                    }
                }
            }
        }

        /// <summary>
        /// The hero's side picks the prep animation, but near the map edges the side is forced.
        /// Below x 160 it is always the bright variant, and above 736 always the main one. The blue
        /// flare and the charge sound run for the whole planting phase, which keeps the boss
        /// invincible.
        /// </summary>
        protected void SetPlantHazards()
        {
            state = DoppelgangerStates.PlantHazards;

            bool FlipSides = character.DirFromHero.X > 0;

            if(PosX < 160)
                FlipSides = true;

            if(PosX > 736)
                FlipSides = false;

            tile.SetAnimation(FlipSides ? BipedalEnemy.BipedalAnimations.PrepAttackBright : BipedalEnemy.BipedalAnimations.PrepAttackMain); 

            mineLauncher.PrepareLaunch();
            counter = 0.0f;
            finishedPlant = false;
            blueFlare.AutoAdding = true;
            charge.Resume();
        }

        /// <summary>
        /// Calls SetHazard every 100 units and then resets the counter.
        /// </summary>
        protected void PlantHazards()
        {
            counter += timeDelta;

            if (counter > 100.0f)
            {
                SetHazard();
                counter = 0.0f;
            }
        }

        /// <summary>
        /// When LaunchMine returns false, planting is marked finished and the counter is reset to 0
        /// by PlantHazards. The next call to SetHazard comes 100 units later with the counter
        /// already above 100, so the boss returns to chasing at once. The result is one 100-unit
        /// pause after the last mine.
        /// </summary>
        protected void SetHazard()
        {
            if (finishedPlant)
            {
                counter += timeDelta;

                if (counter > 100.0f)
                    SetChaseAndShoot();

                return;
            }

            if(!mineLauncher.LaunchMine())
            {
                blueFlare.AutoAdding = false;
                charge.Pause();
                finishedPlant = true;
                return;
            }

            // In flame mode, the prep animation is set again after each launch according to the
            // facing.
            if(mineLauncher.IsFlame)
                tile.SetAnimation(character.FaceRight ? BipedalEnemy.BipedalAnimations.PrepAttackMain : BipedalEnemy.BipedalAnimations.PrepAttackBright);
        }
        #endregion
    }
    #endregion
}
