/*
 * Shows a buy prompt once the trial ends, with a "yes" and a "no" menu entry. The constructor
 * stops pad vibration, freezes every hero's controls and hands the menu to a controller whose
 * signed-in gamer may purchase. Update runs a millisecond counter that blocks input for 1.5
 * seconds. As soon as the trial flag clears, Update restores hero controls and asks the game
 * screen to close the prompt. Choosing yes opens the marketplace, or shows a message box when no
 * gamer is signed in on the menu pad; choosing no exits the game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Rennovia;
using Microsoft.Xna.Framework.Graphics;

namespace Parasitus
{
    public class BuyGameScreen : MenuScreen
    {
        //Text MUST be same size as original text around same spot - for certification
        protected const string trialText = "Trial Finished - Purchase the full game?";

        /// <summary>
        /// Counter determines we display for a certain amount of time before user input is allowed
        /// </summary>
        protected float counter;
        protected Vector2 titlePosition;

        /// <summary>
        /// Back is disabled through canCloseMenu, so only the two entries can dismiss this screen.
        /// </summary>
        public BuyGameScreen(Parasitus game)
            : base(game, null)
        {
            //so user can see message
            for (int player = 0; player < 4; player++)
                GamePad.SetVibration((PlayerIndex)player, 0, 0);

            counter = 0;
            canCloseMenu = false;// do not want user to press back
            MenuEntries.Add("yes :)");
            MenuEntries.Add("no :(");
            // MeasureString reports unscaled pixels, so the size is scaled per axis by the title
            // font scale.
            Vector2 titleOrigin = GameFonts.TitleSpriteFont.MeasureString(trialText);

            titleOrigin.X *= GameFonts.TitleFontScaleVec.X;
            titleOrigin.Y *= GameFonts.TitleFontScaleVec.Y;

            // Centres the text horizontally and puts its middle at 40% of the height; e.g. a
            // 1280x720 viewport and a scaled 800x60 title give (240, 258).
            titlePosition.X = HudScale.ViewportWidth * 0.5f - titleOrigin.X * 0.5f;
            titlePosition.Y = HudScale.ViewportHeight * 0.4f - titleOrigin.Y * 0.5f;
            drawOverlay = true;

            // Heroes stay frozen while the prompt is up; Update turns their controls back on once
            // the game is bought.
            for (int i = 0; i < game.GameScreen.ObjectLayer.Heroes.Count; ++i)
                game.GameScreen.ObjectLayer.Heroes[i].Controls.Enable = false;

            // Picks the first signed-in gamer allowed to purchase whose pad matches one of the two
            // menu control sets.
            AssignMenuControlToPurchaser();
        }

        #region RenderText

        private void RenderText(GameTime gameTime)
        {
            // Placement is the title-safe centre minus fixed offsets of 512 and 96, which are not
            // scaled with the font.
            Rectangle titleSafeArea = game.GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 position = new Vector2(titleSafeArea.Center.X, titleSafeArea.Center.Y);

            position.X -= 512f;
            position.Y -= 96f;

            game.SpriteBatch.DrawString(
                GameFonts.MenuSpriteFont,
                trialText,
                position,
                Color.White,
                0,
                Vector2.Zero,
                GameFonts.TitleFontScale,
                SpriteEffects.None,
                0f);
        }

        #endregion

        protected override void CheckInput()
        {
            // counter is in milliseconds, so input is ignored for the first 1.5 seconds while the
            // message stays on screen.
            if (counter < 1500)
                return;
            else
                base.CheckInput();
        }

        /// <summary>
        /// Check if game purchased
        /// </summary>
        public override GameState Update(GameTime gameTime)
        {
            // Ticks are 100 ns, so ticks * 0.0001 adds elapsed milliseconds; a 60 fps frame of
            // about 166,667 ticks adds about 16.7.
            counter += gameTime.ElapsedGameTime.Ticks * .0001f;

            // Checked every frame, so a purchase made in the marketplace closes the prompt without
            // further input.
            if (!Guide.IsTrialMode)
            {
                for (int i = 0; i < game.GameScreen.ObjectLayer.Heroes.Count; ++i)
                    game.GameScreen.ObjectLayer.Heroes[i].Controls.Enable = true;
                game.GameScreen.CloseBuyGameScreen();
            }

            return base.Update(gameTime);
        }

        /// <summary>
        /// Deprecated
        /// </summary>
        protected void CharText(string text, float[] val, Vector2 pos)
        {
            // pos is advanced inside the loop by i * xSpace, so offsets accumulate: at scale 1,
            // heroes 0, 1 and 2 start at +0, +384 and +1152.
            float xSpace = 384;
            for (int i = 0; i < game.GameScreen.ObjectLayer.Heroes.Count; ++i)
            {
                pos.X += i * xSpace * GameFonts.MenuFontScale;
                game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, text,
                    pos, Color.White, 0,
                    Vector2.Zero, GameFonts.MenuFontScale, SpriteEffects.None, 0);

                Vector2 tPos = pos;

                tPos.X += 256 * GameFonts.MenuFontScale;
                // val needs at least one entry per hero; each value is truncated to an int before
                // display.
                game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, " x " +
                    ((int)val[i]).ToString(),
                    tPos, Color.White, 0,
                    Vector2.Zero, GameFonts.MenuFontScale, SpriteEffects.None, 0);
            }
        }

        public void OpenMarketplace()
        {
            if (Guide.IsTrialMode)
            {
                // The gamer is looked up for the controller now driving the menu; null means no
                // one is signed in on that pad.
                SignedInGamer gamer = SignedInGamer.SignedInGamers[game.GameScreen.ScreenControls.PlayerIndex];
                if (gamer != null)
                {
                    // A signed-in gamer without purchase rights gets neither the marketplace nor a
                    // message.
                    if (gamer.Privileges.AllowPurchaseContent)
                    {
                        Parasitus.IsShowingBuy = true;
                        Guide.ShowMarketplace(game.GameScreen.ScreenControls.PlayerIndex);
                    }
                }
                else
                {
                    string[] buttonStrings = { "Ok" };
                    string purchaseGame = "Parasitus";

                    // The message box is asynchronous; its callback ends the box and then re-runs
                    // the controller search so another pad may take over the menu.
                    Guide.BeginShowMessageBox(purchaseGame,
                            "To purchase the game you must use "
                          + "the controller that is signed in with the Xbox Live account you wish to purchase "
                          + "the game on.",
                             buttonStrings, 0, MessageBoxIcon.None,
                             delegate(IAsyncResult asresult)
                             {
                                 Guide.EndShowMessageBox(asresult);
                                 AssignMenuControlToPurchaser();
                             }, null);
                }
            }
        }

        private void AssignMenuControlToPurchaser()
        {
            // Stops at the first match; if no privileged gamer is on either menu pad,
            // ScreenControls is left as it was.
            for (int i = 0; i < Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count; ++i)
            {
                SignedInGamer gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[i];
                if (gamer.Privileges.AllowPurchaseContent)
                {
                    PlayerIndex playerIndex = gamer.PlayerIndex;
                    if (game.GameScreen.Player1MenuControls.PlayerIndex == playerIndex)
                    {
                        game.GameScreen.ScreenControls = game.GameScreen.Player1MenuControls;
                        break;
                    }
                    else if (game.GameScreen.Player2MenuControls.PlayerIndex == playerIndex)
                    {
                        game.GameScreen.ScreenControls = game.GameScreen.Player2MenuControls;
                        break;
                    }
                }
            }
        }

        protected override void OnSelectEntry(int entryIndex)
        {
            // Entry 0 is "yes" and entry 1 is "no", in the order they were added.
            switch (entryIndex)
            {
                case 0:
                    if (Guide.IsTrialMode)
                    {
                        this.OpenMarketplace();
                    }
                    else
                    {
                        game.GameScreen.CloseBuyGameScreen();
                    }
                    break;

                case 1:
                    // Declining the purchase quits the game outright.
                    game.Exit();
                    break;
            }
        }

        public override void Render(GameTime gameTime)
        {
            // Overlay first, then the menu entries, then the trial text, so the text sits on top
            // within one immediate-mode batch.
            game.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            DrawDarkOverlay();
            base.Render(gameTime);
            RenderText(gameTime);

            game.SpriteBatch.End();
        }
    }
}
