/*
 * Slides two black letterbox bars onto and off a fixed 392×240 view, and hides or restores the
 * HUDs of human-controlled heroes once a slide finishes. Enable and Disable only change the target
 * state. Update, called repeatedly by the owner, moves each bar one unit per call until it reaches
 * its end position. The bars live in their own non-post-processed PrimitiveLayer, registered with
 * the scene manager at depth int.MaxValue.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Rennovia
{
    /// <summary>
    /// This class helps sceneManager implement cinematics in-game.
    /// This is auto-scaled to HUD sizes.
    /// </summary>
    public class Cinematics
    {
        protected Quad top, bottom;
        protected ObjectLayer owner;
        protected SceneManager sceneManager;
        protected Camera camera;
        protected PrimitiveLayer quadLayer;
        /// <summary>
        /// Target state: true means the bars should be shown.
        /// </summary>
        protected bool enabled;
        /// <summary>
        /// True while the bars rest at the position matching enabled; Update does nothing in that
        /// case.
        /// </summary>
        protected bool set;

        /// <summary>
        /// True while the bars slide in either direction or are fully shown; false only when they
        /// rest hidden.
        /// </summary>
        public bool On { get { return !set || enabled; } }
        /// <summary>
        /// Creates a new cinematics layer
        /// </summary>
        /// <param name="ownerLayer">The object layer this belongs to</param>
        /// <param name="scene">The scene manager</param>
        public Cinematics(ObjectLayer ownerLayer, SceneManager scene)
        {
            owner = ownerLayer;
            sceneManager = scene;

            camera = new Camera(392, 240);

            Vector2 v = Vector2.Zero;
            HudScale.ConvertCameraPosition(ref v);
            // Each bar covers the top safe-region offset plus 24 units; for example, an offset of
            // 16 gives 40-unit bars.
            float height = HudScale.CameraScaleSafeRegionTL.Y + 24;
            top = new Quad(sceneManager, camera, Vector3.Zero, camera.PersWidth, height, Color.Black);
            bottom = new Quad(sceneManager, camera, Vector3.Zero, camera.PersWidth, height, Color.Black);

            quadLayer = new PrimitiveLayer(sceneManager, Vector3.Zero, camera, int.MaxValue, "Cinematics");
            quadLayer.PostProcessable = false;
            quadLayer.AddObject(top);
            quadLayer.AddObject(bottom);
            sceneManager.AddLayer(quadLayer);

            // Both bars start just outside the 240-unit view: bottom below it, top above it.
            bottom.PosY = 240;
            top.PosY = -top.Height;

            this.set = true;
            this.enabled = false;
        }

        /// <summary>
        /// Enables the cinematics animation
        /// </summary>
        public void Enable()
        {
            // Calling Enable during a Disable slide reverses it from the bars' current positions.
            if (enabled) return;
            enabled = true;
            set = false;
        }

        /// <summary>
        /// Disables the cinematics animation
        /// </summary>
        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            set = false;
        }

        /// <summary>
        /// Updates the cinematics animation
        /// </summary>
        public void Update()
        {
            if (set) return;

            if (enabled)
            {
                // Not time-scaled: with 40-unit bars, sliding in takes 40 Update calls.
                top.PosY += 1;
                bottom.PosY -= 1;

                if (bottom.PosY <= 240 - bottom.Height)
                {
                    // Snaps both bars to their exact end positions and marks the slide finished,
                    // so later Updates return at once.
                    bottom.PosY = 240 - bottom.Height;
                    top.PosY = 0;
                    set = true;

                    // Only heroes whose IsAI is false have their HUD hidden.
                    for (int i = 0; i < owner.Heroes.Count; i++)
                        if (!owner.Heroes[i].IsAI)
                            owner.Heroes[i].Hud.SetVisible(false);
                }
            }
            else
            {
                top.PosY -= 1;
                bottom.PosY += 1;

                if (bottom.PosY >= 240)
                {
                    // Restores the hidden start positions, so a later Enable slides in from
                    // off-screen again.
                    bottom.PosY = 240;
                    top.PosY = -top.Height;
                    set = true;

                    for (int i = 0; i < owner.Heroes.Count; i++)
                        if (!owner.Heroes[i].IsAI)
                            owner.Heroes[i].Hud.SetVisible(true);
                }
            }
        }
    }
}
