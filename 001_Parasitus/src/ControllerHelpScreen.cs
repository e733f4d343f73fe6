using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// Shows the controller layout over the menu
    /// </summary>
    public class ControllerHelpScreen : MenuScreen
    {
        /// <summary>
        /// The backdrop image for the help screen.
        /// </summary>
        private Texture2D helpTex;

        /// <summary>
        /// the location in screen space at which to draw the backdrop
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 centreRect;

        /// <summary>
        /// how much the background shall be scaled by
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 scale;

        /// <summary>
        /// Sets up the menu
        /// </summary>
        /// <param name="game">the Parasitus game this is part of</param>
        /// <param name="CanCloseMenu">if true, screen can be closed if a certain button is triggered</param>
        public ControllerHelpScreen(Parasitus game, bool CanCloseMenu, MenuScreen myParent)
            : base(game, myParent)
        {
            // load resources and instantiate local variables
            canCloseMenu = CanCloseMenu; //must declare it before loading in 

            centreRect = Vector2.Zero;
            // The texture must be loaded first, because the scale and position below are worked
            // out from its width and height.
            this.helpTex = game.Content.Load<Texture2D>("Bitmaps\\HelpScreen360");

            //Case 587, Case 640 - Adjust the scaling to fit different resolutions
            Vector2 originalTexSize = new Vector2(this.helpTex.Width, this.helpTex.Height);
            Vector2 adjustedTexSize = Vector2.Zero;
            // ConvertScreenDimensions fills adjustedTexSize with the size the backdrop should take
            // at the current resolution. The scale is the ratio of that size to the texture's real
            // size.
            HudScale.ConvertScreenDimensions(originalTexSize, ref adjustedTexSize);

            scale = Vector2.Zero;
            // For example, a 1280 wide texture adjusted to 640 gives scale.X = 0.5. The axes are
            // scaled separately, so the aspect ratio can change.
            scale.X = adjustedTexSize.X / originalTexSize.X;
            scale.Y = adjustedTexSize.Y / originalTexSize.Y;

            //calculate where on the screen to paint
            this.centreRect = new Vector2(0f, 0f);
            // Viewport.Width is an int, so the halving truncates on odd widths. With a 1280 wide
            // viewport and a 640 wide adjusted backdrop, X = 640 - 320 = 320.
            this.centreRect.X = (game.GraphicsDevice.Viewport.Width / 2)
                    - (adjustedTexSize.X / 2);
            this.centreRect.Y = (game.GraphicsDevice.Viewport.Height / 2)
                    - (adjustedTexSize.Y / 2);
        }

        /// <summary>
        /// This method is called when the player hits the select button on a menu item. By default it causes the menu to close. (Derived from MenuScreen.)
        /// </summary>
        /// <param name="entryIndex"></param>
        protected override void OnSelectEntry(int entryIndex)
        {
            //we never select anything, so do nothing here
        }

        /// <summary>
        /// Updates the screen
        /// </summary>
        /// <param name="gameTime">the game time</param>
        /// <returns>this game state</returns>
        public override GameState Update(GameTime gameTime)
        {
            return base.Update(gameTime);
        }

        /// <summary>
        /// Render the screen
        /// </summary>
        /// <param name="gameTime">the game time information</param>
        public override void Render(GameTime gameTime)
        {
            //draw the backdrop
            this.game.SpriteBatch.Draw(this.helpTex,
                                        this.centreRect,
                                        null,
                                        Color.White,
                                        0f,
                                        Vector2.Zero,
                                        this.scale,
                                        SpriteEffects.None,
                                        0f);
            // The base render runs after the backdrop so that menu content is drawn on top of it.
            base.Render(gameTime);
        }
    }
}
