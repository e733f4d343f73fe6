/*
 * Pans the camera right at twice the frame's time delta until its X reaches 940, then runs a timed
 * sequence. Fire layers Outburst1, Outburst2 and Outburst3 appear in turn, then the game moves to
 * the CityFringes map and the event ends. Each frame cinematics are forced on, and the base update
 * lets the player skip.
 */
using Rennovia;
using Microsoft.Xna.Framework;

namespace Parasitus
{
    /// <summary>
    /// Intro cutscene
    /// </summary>
    class CityShortCutscene : CutsceneEvent
    {

        /// <summary>
        /// Time accumulated since the pan stopped; the 20, 30, 40 and 60 thresholds in Update are
        /// measured against it.
        /// </summary>
        private float counter;

        /// <summary>
        /// Sets up city cutscene
        /// </summary>
        /// <param name="objectLayer"></param>
        /// <param name="eventName"></param>
        public CityShortCutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            sceneManager.SetCaptionText("21XX");
        }

        /// <summary>
        /// Updates the caption, handles clicks to get out
        /// </summary>
        public override void Update()
        {
            float delta = owner.TimeDelta * 2f;
            if (camera.PosX < 940)
            {
                camera.PosX += delta;
            }
            else
            {
                counter += owner.TimeDelta;
                //add the fire layers one by one to the mapmanager
                if (counter > 20)
                {
                    Layer outburst1 = sceneManager.FindLayer("Outburst1", false);
                    // The sound plays only on the frame the layer first becomes visible; later
                    // frames find it visible and stay silent.
                    if (!outburst1.Visible)
                    {
                        SoundEngine.PlaySound("Fireball_01");
                    }
                    outburst1.Visible = true;
                }
                if (counter > 30)
                {
                    Layer outburst2 = sceneManager.FindLayer("Outburst2", false);
                    if (!outburst2.Visible)
                    {
                        SoundEngine.PlaySound("Fireball_01");
                    }
                    outburst2.Visible = true;

                }
                if (counter > 40)
                {
                    Layer outburst3 = sceneManager.FindLayer("Outburst3", false);
                    if (!outburst3.Visible)
                    {
                        SoundEngine.PlaySound("Fireball_01");
                    }
                    outburst3.Visible = true;
                }

                // At, say, counter 60.5 the map switches and isActive turns false, so base.Update
                // returns early from then on.
                if (counter > 60)
                {
                    owner.SetCurrentMap(Vector2.Zero, "CityFringes", false);
                    this.isActive = false;
                }           

            }

            // Cinematics are turned back on each frame if anything turned them off.
            if (!owner.CinematicsOn)
            {
                owner.ToggleCinematics();
            }
            base.Update();
        }
    }
}
