using System.Linq;
using Microsoft.Xna.Framework;
using Rennovia;
using Microsoft.Xna.Framework.Input;

namespace Parasitus
{
    /// <summary>
    /// CutSceneEvent places the camera along a predetermined path, as determined by
    /// user-placed event markers. Creates an initial cut to the player when the time
    /// is up.
    /// </summary>
    public class CutsceneEvent : Rennovia.Event
    {
        /// <summary>
        /// true once this event is ending
        /// </summary>
        protected bool isEnding;

        public CutsceneEvent(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            
        }

        /// <summary>
        /// One Step Closer
        /// </summary>
        public override void Update()
        {
            //do squat if not active
            if (!isActive)
            {
                return;
            }

            //if you hit the select button, terminate
            if (!isEnding)
            {
                // Escape and Back are only checked while the event is not ending, so a cutscene
                // that is already ending cannot be destroyed twice.
                if(InputHelper.KeyDown(Keys.Escape))
                {
                    Destroy();
                    return;
                }
                
                // Casts each index 0 to 4 to PlayerDevice and checks Back on every one, so any of
                // those devices can skip.
                for (int i = 0; i < 5; ++i)
                {
                    PlayerDevice curPlayerDevice = (PlayerDevice)i;
                    if (InputHelper.GetGamepadButtonDown(GamePadKeys.Back, curPlayerDevice))
                    {
                        Destroy();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Destroy this event
        /// </summary>
        protected void Destroy()
        {
            // After the event is disposed the stage changes to "Intro". isActive is cleared last,
            // and from then on Update returns at once.
            SoundEngine.PauseBGM();
            Dispose();

            GameScreen.ChangeStage("Intro", false);

            camera.LockedControls = true;
            isActive = false;
        }

        /// <summary>
        /// Dispose the event
        /// </summary>
        protected virtual void Dispose()
        {

        }
    }
}
