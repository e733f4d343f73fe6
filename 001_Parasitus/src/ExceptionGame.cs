/*
 * Runs a fallback XNA game after the main game has crashed. It writes the exception to standard
 * error and tries to load a font. Each frame it paints the screen dark red and draws the error
 * text scaled to fit, and it quits when Esc or Back on pad one is pressed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Parasitus
{
    /// <summary>
    /// Runs in place of the game after it has stopped on an exception: shows the error until Esc or Back is pressed.
    /// </summary>
    public class ExceptionGame : Microsoft.Xna.Framework.Game
    {
        private readonly string message;
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private SpriteFont font;

        public ExceptionGame(Exception exception)
        {
            // The message appends the exception's full text, including its type, message and stack
            // trace.
            message = "An error has occurred. Press Esc or Back to quit.\n\n" + exception;
            Console.Error.WriteLine(exception);

            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "ParaContent";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            try
            {
                font = Content.Load<SpriteFont>("Fonts\\MenuFont");
                // Characters missing from the font are drawn as '?' rather than making DrawString
                // throw.
                font.DefaultCharacter = '?';
            }
            catch (Exception)
            {
                // The content may be what failed: then only the console has the text.
                font = null;
            }
        }

        protected override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape) || GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                Exit();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.DarkRed);

            if (font != null)
            {
                Vector2 size = font.MeasureString(message);
                Viewport viewport = GraphicsDevice.Viewport;
                // The text keeps a 16-pixel margin on each side and is only ever scaled down. For
                // example, a 2000-pixel-wide message in a 1280-wide viewport is drawn at 1248 /
                // 2000 = 0.624.
                float scale = Math.Min(1.0f, Math.Min((viewport.Width - 32) / size.X, (viewport.Height - 32) / size.Y));

                spriteBatch.Begin();
                spriteBatch.DrawString(font, message, new Vector2(16, 16), Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                spriteBatch.End();
            }

            base.Draw(gameTime);
        }
    }
}
