/*
 * Runs the Coat character's combo of up to four flame steps and defines two flame projectile
 * classes. Each press that CanAttack accepts advances attackState, and StartAttack plays that
 * step: a flip, a forward flame charge, an angled uppercut, then a fireball launch. Every frame
 * Update moves the flame shield with the owner, CheckFlame spawns or stops flames for the step and
 * InputCheck advances counter; once counter passes inputCutoff the combo resets to state 0. Shot
 * and SecondShot are particle projectiles sent in the owner's facing direction that switch off
 * after a fixed time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Rennovia;
using System.Linq;
using System;
using System.Xml.Linq;

namespace Parasitus
{
    internal class Flamethrower : Weapon
    {

        /// <summary>
        /// A step ends once counter passes this many time units, so the next press must be accepted
        /// before then to continue the combo.
        /// </summary>
        protected const float inputCutoff = 30; //When inputting, must finish before this number

        /// <summary>
        /// Time since the current step's action ended, as measured by InputCheck.
        /// </summary>
        protected float counter;
        protected FlameThrowerParticleSystem flameSpin;
        protected ParticleGroup flameShield;
        protected Fireball fireball;
        /// <summary>
        /// Offset from the owner's centre where the flame shield sits.
        /// </summary>
        protected Vector2 flameDev;

        public override int FinalAttackState
        {
            get
            {
                // Starting a combo while airborne caps it at one step; otherwise four steps are
                // allowed.
                if (attackState == 0 && owner.isAirborne == true)
                    return 1;

                return 4;
            }
        }


        public Flamethrower(BipedalCharacter ownerCharacter)
            : base(ownerCharacter)
        {
            InitParticles();
            counter = 0;

        }

        protected void InitParticles()
        {
            flameShield = new ParticleGroup(ObjectLayer);
            flameShield.Import(RennoviaGlobal.GetRootNode(StringHelper.Home + "Effects\\flame1.xml"));
            flameShield.AllAutoAdding = false;
            flameShield.LowestDepth = 2;
            flameShield.AddToScene();
            // Needs at least two particle systems in the imported file; both get origin (80, 16)
            // and later the same rotation.
            flameShield.Particles[0].Origin = flameShield.Particles[1].Origin = new Vector3(80,16,0);

            // Fed by hand in CheckFlame during step 1.
            flameSpin = new FlameThrowerParticleSystem(SceneManager, Vector3.Zero, Camera, 2, "Coat_Flamespin", new Color(255,255,255),"");
            SceneManager.AddLayer(flameSpin);

            fireball = new Fireball(this);
            fireball.AddToScene();
           
        }

        public override bool CanAttack(ButtonPress press)
        {
            if (attackState >= FinalAttackState)
                return false;
            if (!owner.OnGround)
                return false;

            // Accepting a press also increments attackState, so on the ground four presses give
            // states 1 to 4 and a fifth is refused until the combo resets.
            attackState++;

            return true;
        }

        protected void SetFlameDirection()
        {
            // Flames point at 0 degrees facing right and 180 facing left, and step 3 tilts them 45
            // degrees to -45 or 225; the shield sits at (24, -8) or (-16, -8) from the centre.
            float rot = owner.FaceRight ? 0 : 180;
            bool up = attackState == 3;
            
            if (up)
            {
                rot = owner.FaceRight ? -45 : 180 + 45;
            }

            flameShield.Particles[0].Rotation = rot;
            flameShield.Particles[1].Rotation = rot;
            flameDev = new Vector2(owner.FaceRight ? 24 : -16, -8);

            flameShield.AllAutoAdding = true;
        }
        
        protected override void StartAttack(ButtonPress press)
        {
            counter = 0;
            Coat coat = (Coat)owner;
            // Steps 2 and 3 start the flame shield aimed by SetFlameDirection; step 4 stops it,
            // ignores gravity until the reset in Update, and launches the fireball from the
            // owner's centre with direction (0, 1, 0).
            switch (attackState)
            {
                case 1:
                  
                    coat.FlameFlip();
                    break;
                case 2:
                    
                    coat.SetFlameCharge();
                    SetFlameDirection();
                    break;
                case 3:
                    coat.FlameUppercut();
                    SetFlameDirection();
                    break;

                case 4:
                    flameShield.AllAutoAdding = false;
                    coat.SetAnimation(26);
                    coat.MaskIgnoreGravity = true;
                    fireball.Launch(new Vector3(owner.CentrePos, 0), new Vector3(0, 1, 0));
                    break;
            }
        }

        protected void InputCheck()
        {
            switch (attackState)
            {
                // In step 1 the window only runs on the ground, so it starts after landing; in
                // steps 2 and 3 it stays at zero while owner state 7 or 1 is present and then runs
                // every frame; step 4 runs at once.
                case 1:
                    if (owner.OnGround)
                        counter += timeDelta;
                    break;
                case 2:
                    if (counter == 0)
                    {
                        if (!owner.States.Contains(7))
                            counter += timeDelta;
                    }
                    else
                        counter += timeDelta;

                    break;
                case 3:
                    if (counter == 0)
                    {
                        if (!owner.States.Contains(1))
                            counter += timeDelta;
                    }
                    else
                        counter += timeDelta;
                    break;

                case 4:
                    counter += timeDelta;
                    break;
            }

        }

        public override void Update()
        {
            // The fireball updates even with no combo active, so one already launched keeps going
            // after a reset.
            fireball.Update();

            if (attackState == 0)
                return;

            // Uses the offset from SetFlameDirection or from step 1.
            flameShield.AllPos = owner.CentrePos + flameDev;
            CheckFlame();
            InputCheck();

                
                // On timeout gravity comes back if step 4 turned it off, and the combo and shield
                // both stop.
                if (counter > inputCutoff)
                {
                    if (attackState == 4)
                        owner.MaskIgnoreGravity = false;

                    isAttacking = false;
                    attackState = 0;
                    flameShield.AllAutoAdding = false;
                }
            
            base.Update();
        }


        protected void CheckFlame()
        {
            switch (attackState)
            {

                case 1:
                    // Step 1 emits four particles per frame while airborne, at offset (24, 8) and
                    // speed 150, both turned by the tile roll plus 15.
                    if (!OwnerCharacter.isAirborne)
                        return;

                    flameDev = new Vector2(24, 8);
                    flameDev = flameDev.RotateFromOrigin(Vector2.Zero, owner.Tile.Roll +15);

                    Vector3 vel = new Vector3(new Vector2(150, 0).RotateFromOrigin(Vector2.Zero, owner.Tile.Roll + 15), 0);
                   
                    int max = 4;

                    for (int i = 0; i < max; i++)
                    {
                        flameSpin.AddParticle(new Vector3(owner.CentrePos + flameDev, 0), vel);
                    }

                    break;
                case 2:
                    {
                        // Steps 2 and 3 keep the shield on only while owner state 7 or 1 lasts.
                        if (!owner.States.Contains(7))
                        {
                            flameShield.AllAutoAdding = false;
                            
                        }
                    }
                    
                    break;
                case 3:
                    {
                        if (!owner.States.Contains(1))
                        {
                            flameShield.AllAutoAdding = false;
                        }
                    }
                    break;
            }
        }
        

        /// <summary>
        /// A two-particle flame shot that weaves along a sine path; with useMirrored it keeps a
        /// second copy with flipped spin and gravity for shots to the left.
        /// </summary>
        public class Shot
        {
            protected ParticleGroup particles;
            protected ParticleGroup mirroredParticles;
            protected Weapon owner;
            protected float speed;
            protected float counter;
            protected float initialY;
            protected bool launchRight;
            protected bool isActive;
            protected bool useMirrored;

            protected float timeDelta { get { return owner.ObjectLayer.TimeDelta; } }
            public bool IsActive { get { return isActive; } }


            protected ParticleGroup group { get 
            { 
                // The mirrored copy is used only for left-facing launches when it exists.
                if(launchRight || !useMirrored)
                    return particles;

                return mirroredParticles;
            } }

            public Shot(Weapon ownerWeapon)
            {
                owner = ownerWeapon;
                isActive = false;
                useMirrored = false;
                speed = 1.5f;
                Init();
            }

            protected virtual void Init()
            {
                ImportParticles("Effects\\flame2.xml");    
            }

            protected void ImportParticles(string path)
            {
                particles = new ParticleGroup(owner.ObjectLayer);
                XElement node = RennoviaGlobal.GetRootNode(StringHelper.Home + path);
                particles.Import(node);
                particles.LowestDepth = 2;

                // useMirrored must be set before this call: the constructor sets it false first,
                // and SecondShot.Init sets it true before importing.
                if (useMirrored)
                {
                    mirroredParticles = new ParticleGroup(owner.ObjectLayer);
                    mirroredParticles.Import(node);

                    for (int i = 0; i < particles.Particles.Count; i++)
                    {
                        // The copy spins and drifts the other way, with rotate speed and gravity X
                        // forced negative.
                        mirroredParticles.Particles[i].Settings.MaxRotateSpeed = -System.Math.Abs(particles.Particles[i].Settings.MaxRotateSpeed);
                        mirroredParticles.Particles[i].Settings.Gravity = new Vector3(
                            -(float)System.Math.Abs(particles.Particles[i].Settings.Gravity.X),
                            particles.Particles[i].Settings.Gravity.Y, particles.Particles[i].Settings.Gravity.Z);
                    }
                    mirroredParticles.LowestDepth = 2;

                }
            }

            public virtual void Launch(Vector2 pos)
            {
                // A shot already in flight ignores new launches, and its direction is fixed at
                // launch.
                if (isActive)
                    return;

                launchRight = owner.OwnerCharacter.FaceRight;

                group.AllPos = pos;
                group.AllAutoAdding = true;
                group.AllVisible = true;

                isActive = true;
                initialY = pos.Y;
                counter = 0;
            }

            public virtual void Update()
            {
                // counter grows by 0.1 per time unit, so emission stops at pi/4, about 7.9 units,
                // and the shot ends at pi, about 31.4 units.
                counter += timeDelta * 0.1f;

                speed = System.Math.Abs(speed);

                if (!launchRight)
                    speed *= -1;


                // Needs at least two particles; they move sideways together and swing up to 32
                // above and below the launch height in opposite phase.
                group.Particles[0].PosX += timeDelta * speed;
                group.Particles[1].PosX += timeDelta * speed;

                float wave = 32;
                group.Particles[0].PosY = initialY + (float)System.Math.Sin(counter) * wave;
                group.Particles[1].PosY = initialY + (float)System.Math.Sin(-counter) * wave;

                if (group.Particles[0].AutoAdding && counter >= System.Math.PI / 4)
                    group.AllAutoAdding = false;

                if (counter >= System.Math.PI)
                    isActive = false;
            }


        }

        public class SecondShot : Shot
        {
            public SecondShot(Weapon ownerWeapon) : base(ownerWeapon) { }

            protected override void Init()
            {
                useMirrored = true;
                ImportParticles("Effects\\flame1.xml");
            }

            public override void Update()
            {
                // Leaves the particles where they are and only ends the shot once counter passes
                // 10, after 100 time units.
                counter += timeDelta * 0.1f;

                speed = System.Math.Abs(speed);

                if (!launchRight)
                    speed *= -1;

                if (counter > 10)
                {
                    group.AllAutoAdding = false;
                    isActive = false;
                }

            }

        }

        
    }
}
