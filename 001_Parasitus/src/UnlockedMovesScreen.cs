/*
 * Shows an overlay screen with no menu entries that draws part of the combo-unlock image. Only the
 * top 32 × CurrentUnlockedCombo pixel rows of the 512-pixel-wide texture are shown, so the image
 * grows as combos unlock. For example, with 3 unlocked combos, rows 0 to 96 are drawn.
 */
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Parasitus
{
   public class UnlockedMovesScreen : MenuScreen
    {

        private Texture2D helpTex;
        private Vector2 centreRect;

        private Vector2 scale;

        private Rectangle sourceRect;

        #region Constructors

        public UnlockedMovesScreen(Parasitus game, bool CanCloseMenu, MenuScreen myParent)
            : base(game, myParent)
        {
            canCloseMenu = CanCloseMenu;
            this.centreRect = Vector2.Zero;
            this.helpTex = game.Content.Load<Texture2D>(@"Bitmaps\combounlock");

            Vector2 normalScale = new Vector2(helpTex.Width, helpTex.Height);
            Vector2 adaptedScale = Vector2.Zero;
            // The scale on each axis is the HUD-adjusted size divided by the texture's own size.
            HudScale.ConvertScreenDimensions(normalScale, ref adaptedScale);

            this.scale = Vector2.Zero;
            this.scale.X = adaptedScale.X / normalScale.X;
            this.scale.Y = adaptedScale.Y / normalScale.Y;


            this.centreRect = new Vector2();
            // Centring uses the texture's unscaled size, not the scaled size it is drawn at.
            this.centreRect.X = game.GraphicsDevice.Viewport.Width / 2 - helpTex.Width / 2;
            this.centreRect.Y = game.GraphicsDevice.Viewport.Height / 2 - helpTex.Height / 2;

            this.sourceRect = new Rectangle(0, 0, 512, 32 * Parasitus.CurrentUnlockedCombo);
        }
        #endregion

        #region Events
        /// <summary>
        /// Event handler for when a menu entry is selected.
        /// </summary>
        protected override void OnSelectEntry(int entryIndex)
        {
        }
        #endregion

        #region Methods
        public override GameState Update(GameTime gameTime)
        {
            return base.Update(gameTime);
        }

        #region Draw methods
        public override void Render(GameTime gameTime)
        {
            // The image is drawn before the base render, so anything the base screen draws appears
            // above it.
            this.game.SpriteBatch.Draw(this.helpTex, this.centreRect, this.sourceRect, Color.White, 0.0f, Vector2.Zero, this.scale, SpriteEffects.None, 0);

            base.Render(gameTime);
        }
        #endregion
        #endregion

    }
}
