/*
 * Ends a trial session after a fixed play time. A System.Threading.Timer fires every 240000 ms,
 * which is four minutes, on a thread-pool thread and only sets finalTriggered. Update polls that
 * flag on the game loop and then moves to the buy-game screen. If the game is not in trial mode,
 * the event stops and disposes the timer.
 */
using System.Threading;

using Microsoft.Xna.Framework.GamerServices;
using Rennovia;

namespace Parasitus
{
    public class TrialCutEvent : Event
    {
        protected float counter;
        protected float wait;
        protected bool triggered;
        protected bool finalTriggered;
        protected Timer timer;

        public TrialCutEvent(ObjectLayer objectLayer, string name)
            : base(objectLayer, name)
        {
            removeOnMapChange = false;
            persistent = true;
            // The value is in milliseconds, the unit Timer takes for both the due time and the
            // period.
            int seconds = 240000;
            timer = new Timer(TriggerTimer, null, seconds, seconds);
        }

        public override void Undo()
        {
            base.Undo();
        }

        protected void TriggerTimer(object test)
        {
            finalTriggered = true;
        }

        public override void Update()
        {
            if (!isActive)
                return;
            if(!Guide.IsTrialMode)
            {
                isActive = false;
                timer.Dispose();
                return;
            }
            if (finalTriggered)
            {
                isActive = false;
                timer.Dispose();
                if (Guide.IsTrialMode)
                {
                    GameScreen.ChangeStage("gotobuygamescreen");
                }
            }
        }
    }
}
