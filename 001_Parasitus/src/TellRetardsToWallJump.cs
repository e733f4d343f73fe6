/*
 * Shows a two-part wall-jump hint once any hero passes x = 192. The first part appears with
 * cinematics on, and the second replaces it after half the wait. After the full wait, cinematics
 * end, the caption is cleared and the event stops; counter only runs once the hint is triggered.
 */
using Rennovia;

namespace Parasitus
{
    public class TellRetardsToWallJump : Event
    {
        protected float counter;
        protected float wait;
        protected bool triggered;
        protected bool finalTriggered;
        public TellRetardsToWallJump(float waitLimit, ObjectLayer objectLayer, string name)
            : base(objectLayer, name)
        {
            wait = waitLimit;
        }

        public override void Update()
        {
            if (!isActive)
                return;

            if (!triggered)
            {
                foreach (Hero hero in owner.Heroes)
                {
                    if (hero.Character.PosX > 192)
                    {
                        triggered = true;
                        owner.EnableCinematics();
                        sceneManager.SetCaptionText("Walljump to");
                        break;
                    }
                }
            }

            if (triggered)
            {
                counter += owner.TimeDelta;
                // finalTriggered keeps the second caption from being set again on every frame.
                if (counter > wait / 2 && !finalTriggered)
                {
                    sceneManager.SetCaptionText("scale terrain.");
                    finalTriggered = true;
                }

                if (counter > wait)
                {
                    isActive = false;
                    owner.DisableCinematics();
                    sceneManager.SetCaptionText("");
                }
            }
        }
    }
}
