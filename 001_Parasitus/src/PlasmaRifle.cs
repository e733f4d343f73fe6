/*
 * A weapon that launches a single fireball from the owner's hand. StartAttack chooses an
 * animation, offset and velocity from the button press and then launches the fireball. While the
 * fireball is in flight, further presses either toggle its gravity or do nothing. Update advances
 * the fireball every frame and, during an attack, advances a counter according to the attack
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Rennovia;

namespace Parasitus
{
    class PlasmaRifle : Weapon
    {
        #region Overrides

        /// <summary>
        /// Returns 1 when no attack has started and the owner is airborne, and 4 otherwise.
        /// </summary>
        public override int FinalAttackState
        {
            get
            {
                if (attackState == 0 && owner.isAirborne)
                    return 1;
                return 4;
            }
        }

        #endregion Overrides

        #region Variables

        protected float counter;

        protected Fireball fireball;
        protected Vector2 flameDev;

        #endregion Variables

        #region Housekeeping

        public PlasmaRifle(BipedalCharacter ownerCharacter)
            : base(ownerCharacter)
        {
            InitParticles();
            counter = 0;
        }

        /// <summary>
        /// Removes the fireball created in the constructor from the scene.
        /// </summary>
        public void Dispose()
        {
            fireball.RemoveFromScene();
        }

        #endregion Housekeeping

        #region Init

        protected void InitParticles()
        {
            fireball = new Fireball(this);
            fireball.AddToScene();            
        }

        #endregion Init

        #region Collision

        public override bool CanAttack(ButtonPress press)
        {
            // Attacks are refused while the owner's states contain 4.
            if (owner.States.Contains(4))
                return false;
            return true;
        }

        #endregion Collision

        #region Attack Logic

        protected void SetFlameDirection()
        {
            bool faceRight = owner.FaceRight;
            bool isAiming = attackState == 3;

            if (isAiming)
                faceRight = owner.FaceRight;
        }

        protected override void StartAttack(ButtonPress press)
        {
            counter = 0;

            BasicHero hero = owner;

            // Only one fireball exists, so no new shot starts while it is active. A Both press
            // flips its gravity and finishes the attack.
            if(fireball.IsActive)
            {
                if (press == ButtonPress.Both)
                {
                    fireball.DisableGravity = !fireball.DisableGravity;
                    Finish();
                }
                return;
            }

            int anim = 26;

            if (hero.IsAnim(10))
            {
                anim = 12;
            }

            hero.MaskIgnoreGravity = true;

            float vel = 2f;

            // The launch offset from the owner's centre starts at (12, -20). It moves 16 further
            // forward for animation 8 and is mirrored on X when facing left, giving for example
            // (-28, -20).
            Vector2 flamePos = new Vector2(12f, -20);

            if (hero.IsAnim(8))
            {
                flamePos.X += 16;
            }

            if (!hero.FaceRight)
            {
                flamePos.X *= -1;
            }

            Vector3 dir = new Vector3(owner.FaceRight ? vel : -vel, -3f, 0);

            // A Down press scales velocity twice: facing right, (2, -3) becomes (5, 0) here and
            // (12.5, 0) below, with gravity off. An Alternate press keeps (2, -3) with gravity on.
            // Any other press gives (5, -3) with gravity off.
            if (press == ButtonPress.Down)
            {
                dir.X *= 2.5f;
                dir.Y = 0;
                flamePos.Y += 8;
            }
            else
            {
                anim = 28;
                if (hero.IsAnim(4))
                {
                    anim = 8;
                }
            }

            if (press == ButtonPress.Alternate)
            {
                fireball.DisableGravity = false;
            }
            else
            {
                dir.X *= 2.5f;
                fireball.DisableGravity = true;
            }
                

            owner.States.Remove(2);

            hero.SetAnimation(anim);

            fireball.Launch(new Vector3(owner.CentrePos + flamePos, 0), dir);

            Finish();
        }

       
        #endregion Attack Logic

        #region Game Logic
        
        protected void InputCheck()
        {
            // In state 1 the counter advances only while the owner is on the ground. In states 2
            // and 3 it starts only once the owner's states lack 7 or 1 respectively, and after
            // that it keeps running.
            switch (attackState)
            {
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
            // The fireball is advanced before the early return, so it keeps flying when no attack
            // is in progress.
            fireball.Update();

            if (attackState == 0)
                return;

            CheckFlame();
            InputCheck();

            base.Update();
        }

        protected void CheckFlame()
        {           
            

        }

        #endregion Game Logic
    }
}
