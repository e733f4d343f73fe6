/*
 * Fades an overlay out. Activate starts alpha at 255, and each Update takes speed off it until it
 * falls below zero, at which point the fade turns itself off. Callers read Colour for the overlay
 * and IsActive to know when it is finished.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public class FadeOut
    {
        private ObjectLayer owner;
        private float alpha;

        private bool isActive;
        
        public bool IsActive
        {
            get { return isActive; }
        }

        private Color colour;
        public Color Colour
        {
            get { return colour; }
        }
        private float speed;
        
        public FadeOut(ObjectLayer objectLayer)
        {
            owner = objectLayer;
            alpha = 0;

            // At 2.5 per update, alpha reaches 0 on the 102nd Update and the fade turns off on the
            // 103rd.
            speed = 2.5f;
        }

        public void Activate()
        {
            alpha = 255;
            colour = new Color(0, 0, 0, 0);
            isActive = true;

            // This first Update drops alpha to 252.5, so Colour starts at black with alpha 252
            // rather than 0.
            Update();
        }
        
        public void Update()
        {
            if (!isActive)
            {
                return;
            }

            alpha -= speed;

            if (alpha < 0)
            {
                alpha = 0;
                isActive = false;
                return;
            }

            colour.A = (byte)alpha;
        }
    }
}
