/*
 * Takes control away from the heroes when created and gives it back after a wait. The constructor
 * disables each hero's controls and pins a Ninja on the last frame of its fall-down animation.
 * Once owner time passes wait, Update re-enables the controls, lets the Ninja get up, shows its
 * HUD, locks the camera controls and deactivates the event.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class KnowkDownEvent : Event
    {
        protected float counter;
        protected float wait;
        public KnowkDownEvent(float waitLimit, ObjectLayer objectLayer, string name)
            : base(objectLayer, name)
        {
            wait = waitLimit;

            foreach (Hero hero in objectLayer.Heroes)
            {
                if (hero is Trooper)
                    return;

                hero.Controls.Enable = false;
                if (hero is Ninja)
                {
                    hero.Character.ThrowBack();
                    hero.Character.SetAnimation(hero.Character.FallDownAnim);
                    // Setting CurFrame to NumFrames - 1 shows the lying pose, and BlockGettingUp
                    // holds it there until Update clears it.
                    hero.Character.Tile.CurrentAnimation.CurFrame = hero.Character.Tile.CurrentAnimation.NumFrames - 1;
                    hero.Character.BlockGettingUp = true;
                }
            }

            counter = 0;

            // Cinematics are switched off if they were on.
            if (owner.CinematicsOn)
                owner.ToggleCinematics();
        }

        public override void Update()
        {
            if (!isActive)
                return;

            counter += owner.TimeDelta;
            if (counter > wait)
            {
                foreach (Hero hero in owner.Heroes)
                {
                    BasicHero basicHero = (BasicHero)hero.Character;
                    hero.Controls.Enable = true;

                    if (hero is Ninja)
                    {
                        hero.Character.BlockGettingUp = false;
                        if (hero.Hud != null)
                            hero.Hud.SetVisible(true);
                    }
                }

                camera.LockedControls = true;

                IsActive = false;
            }
        }
    }
}
