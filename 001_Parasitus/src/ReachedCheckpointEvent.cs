/*
 * Shows a "Checkpoint Reached" caption in cinematic mode for part of a wait. After wait/8 of owner
 * time, Update turns the caption and cinematics on and reapplies them each frame. Once counter
 * passes wait, it turns both off and ends the event; for example, wait 80 shows the caption from
 * 10 to 80.
 */
using Rennovia;

namespace Parasitus
{
    public class ReachedCheckpointEvent : Event
    {
        protected float counter;
        protected float wait;
        protected bool triggered;
        protected bool finalTriggered;
        public ReachedCheckpointEvent(float waitLimit, ObjectLayer objectLayer, string name)
            : base(objectLayer, name)
        {
            wait = waitLimit;
        }

        public override void Update()
        {
            if (!isActive)
                return;

            counter += owner.TimeDelta;
            if (counter > wait / 8)
            {
                triggered = true;
                owner.EnableCinematics();
                sceneManager.SetCaptionText("Checkpoint Reached");
            }

            if (triggered && counter > wait)
            {
                isActive = false;
                owner.DisableCinematics();
                sceneManager.SetCaptionText("");
            }

        }
    }
}
