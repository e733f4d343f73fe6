/*
 * Base screen that can host one child screen in overlay and forwards Update, Render and Shutdown
 * to it; Update returns the child's state, or GameState.None when there is no child.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Parasitus
{
    public class Screen
    {
        protected Screen overlay = null;
        protected Parasitus game;        
        /// <summary>
        /// Starts false; subclasses set it once they accept input, as MenuScreen does on its first
        /// Render.
        /// </summary>
        protected bool isReady;

        public bool IsReady
        {
            get { return isReady; }
        }

        public Parasitus GameInstance
        {
            get { return game; }
        }

        #region Init Methods

        public Screen(Parasitus game)
        {
            this.game = game;            
            isReady = false;
        }

        #endregion

        #region Main Screen Methods
        /// <summary>
        /// Updates the state of this input screen.
        /// </summary>
        public virtual GameState Update(GameTime gameTime)
        {
            if (overlay != null)
            {
                return overlay.Update(gameTime);
            }

            return GameState.None;
        }

        /// <summary>
        /// Draws the current screen.
        /// </summary>
        public virtual void Render(GameTime gameTime)
        {
            if (overlay != null)
            {
                overlay.Render(gameTime);
            }
        }

        /// <summary>
        /// The overlay field stays set after its Shutdown; callers such as MenuScreen.KillChildMenu
        /// clear it.
        /// </summary>
        public virtual void Shutdown()
        {
            if (overlay != null)
            {
                overlay.Shutdown();
            }
        }

        /// <summary>
        /// Empty hook for subclasses to override.
        /// </summary>
        public virtual void OnCreateDevice()
        {           
        }
        
        #endregion
    }
}
