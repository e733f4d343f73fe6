/*
 * Shows a scaled, centred logo on a white background and holds it fully opaque until the main game
 * screen reports ready. It then waits a further second, fades the logo out and returns MainGame.
 * iFadeMode drives this: 1 starts, 3 holds, 2 waits and fades, and 0 exits. Background music is
 * disabled on construction and re-enabled on exit.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Rennovia;
#endregion

namespace Parasitus
{
    /// <summary>
    /// This screen shows the logo, fading it out once the main game
    /// screen is ready, and then switches to the main game.
    /// </summary>
    public class SplashScreen : Screen
    {
        /// <summary>
        /// Sizes the texCoords array, and InitTexCoords fills every index from 0 to 20.
        /// </summary>
        const int numLetters = 21;

        private GameState nextState = GameState.None;

        private Vector2 scale = Vector2.Zero;
        private Vector2 centreLogoPos = new Vector2();

        private Texture2D logoTex;

        #region Flashing Letters
        private int curLetter = 0;
        private Vector2[] texCoords;
        private Rectangle rect;
        Cue typewriter;
        #endregion Flashing Letters

        #region Fading
        private float counter = 0f;
        
        private int iFadeMode = 1;
        /// <summary>
        /// The fade length is counted in updates, not time, because the fade-out steps the counter
        /// down once per update.
        /// </summary>
        private float iFadeTime = 75f;
        private float iFadeCounter = 75f;
      
        private byte iBlendVal = 0;
        #endregion Fading

        #region Constructor
        public SplashScreen(Parasitus game):base(game)
        {
            InitResources();

            curLetter = 0;

                  
            texCoords = new Vector2[numLetters];
            InitTexCoords();

            rect = new Rectangle(0, 0, 768, 480);

            SoundEngine.DisableBGM();
            
        }

        protected void InitTexCoords()
        {
            texCoords[0] = new Vector2(52, 0);
            texCoords[1] = new Vector2(88, 0);
            texCoords[2] = new Vector2(128, 0);
            texCoords[3] = new Vector2(158, 0);

            texCoords[4] = new Vector2(192, 0);
            texCoords[5] = new Vector2(192, 0);

            texCoords[6] = new Vector2(270, 0);

            texCoords[7] = new Vector2(304, 0);
            texCoords[8] = new Vector2(338, 0);
            texCoords[9] = new Vector2(376, 0);
            texCoords[10] = new Vector2(412, 0);
            texCoords[11] = new Vector2(450, 0);
            texCoords[12] = new Vector2(450, 0);
            texCoords[13] = new Vector2(522, 0);
            texCoords[14] = new Vector2(556, 0);
            texCoords[15] = new Vector2(590, 0);
            texCoords[16] = new Vector2(630, 0);
            texCoords[17] = new Vector2(662, 0);
            texCoords[18] = new Vector2(698, 0);
            texCoords[19] = new Vector2(734, 0);
            texCoords[20] = new Vector2(768, 0);
        }

        #endregion Constructor

        #region Update and Draw

        /// <summary>
        /// Updates the fade of the logo and returns the next state once it has finished.
        /// </summary>
        public override GameState Update(GameTime gameTime)
        {
            // On the first update the counter equals iFadeTime, so the calculation below sets the
            // blend to 0 rather than 255. Mode 3 restores 255 on the next update.
            if (iFadeMode == 1)
            {
                iFadeMode = 3;
                iBlendVal = 255;
                iFadeCounter = iFadeTime;
                if (iFadeCounter > 0)
                {
                    iBlendVal = (byte)(255f * ((iFadeTime - iFadeCounter) / iFadeTime));
                    iFadeCounter--;
                }
            }
            else if (iFadeMode == 2)
            {
                // Ticks are 100 ns, so multiplying by 0.0001 gives milliseconds, and the fade
                // starts once more than 1000 ms have passed in this mode.
                counter += (gameTime.ElapsedGameTime.Ticks * 0.0001f);
                if (counter > 1000)
                {
                    if (iFadeCounter > 0)
                    {
                        // With iFadeTime at 75, the alpha goes 255, 251, 248 and on down to 3 over
                        // 75 updates, after which mode 0 sets it to 0.
                        iBlendVal = (byte)(255f * (iFadeCounter / iFadeTime));
                        iFadeCounter--;
                    }
                    else
                    {
                        iFadeCounter = iFadeTime;
                        iFadeMode = 0;
                        iBlendVal = 0;

                    }
                }

              

            }
            else if (iFadeMode == 3)
            {
                // The logo stays opaque for as long as the game screen takes to become ready.
                if (!game.GameScreen.IsReady)
                {
                    iBlendVal = 255;
                }
                else
                {
                    iFadeCounter = iFadeTime;
                    iFadeMode = 2;
                    iBlendVal = 255;
                }
                                
            }
            else if (iFadeMode == 0)
            {
                iBlendVal = 0;
                nextState = GameState.MainGame;
            }

            // If exiting, load the next screen.
            if (nextState != GameState.None)
            {
                // Leaving the splash restores the background music that the constructor disabled.
                SoundEngine.EnableBGM();
                FreeResources();
                return nextState;
            }

            return base.Update(gameTime);
        }


        /// <summary>
        /// Draws the splash logo.
        /// </summary>
        public override void Render(GameTime gameTime)
        {
            if (game.SpriteBatch != null)
            {
                // The clear colour is white, so the logo fades into white.
                game.GraphicsDevice.Clear(Color.White);

                game.SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);

                Color col = new Color(255, 255, 255, (int)iBlendVal);

                // The source rectangle takes the 768 by 480 region at the texture's top left.
                game.SpriteBatch.Draw(logoTex, centreLogoPos, rect, col, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
               
                game.SpriteBatch.End();
                
            }
        }



        #endregion Update and Draw

        private void InitResources()
        {
            logoTex = game.Content.Load<Texture2D>(@"Bitmaps\torvinia");

            Vector2 inputSize = new Vector2(logoTex.Width, logoTex.Height);
            Vector2 outputSize = Vector2.Zero;

            Rennovia.HudScale.ConvertScreenDimensions(inputSize, ref outputSize);

            scale = new Vector2();
            // The scale is the per-axis ratio of the HUD-converted size to the texture size. The
            // position centres the converted size in the viewport, so a 768-wide output in a
            // 1280-wide viewport starts at X 256.
            scale.X = outputSize.X / inputSize.X;
            scale.Y = outputSize.Y / inputSize.Y;

            centreLogoPos = new Vector2();

            centreLogoPos.X = game.GraphicsDevice.Viewport.Width / 2 - outputSize.X / 2;
            centreLogoPos.Y = game.GraphicsDevice.Viewport.Height / 2 - outputSize.Y / 2;
        }

        private void FreeResources()
        {
            // Nothing to free
        }
        
    }
}
