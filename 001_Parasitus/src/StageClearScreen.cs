/*
 * Stage-clear menu screen. The constructor silences vibration on four gamepad indices, pauses the
 * music, plays the stage-clear sound, disables every hero's controls and centres the title text.
 * Each render draws a dark overlay, the base menu, per-hero stat tallies and the title, in that
 * order. The tallies count up by frame time toward each hero's lives, health, kills and full
 * charges while they are drawn. Update accumulates elapsed time and, once past the threshold,
 * hands off to StageOverCheckScores on the game screen.
 */
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Parasitus
{
    public class StageClearScreen : MenuScreen
    {
        protected const string stageClearText = "Stage Clear";
        protected const string livesRemaining = "Lives Remaining";
        protected const string healthRemaining = "Health Remaining";
        protected const string fullCharges = "Full Charges";
        protected const string enemiesKilled = "Enemies Killed";

        /// <summary>
        /// Per-hero running tallies indexed like the Heroes list, with two slots; they are floats
        /// so the per-frame time increments accumulate.
        /// </summary>
        protected float[] livesCount;
        protected float[] healthCount;
        protected float[] chargesCount;
        protected float[] enemCount;

        protected bool[] scoreChecked;

        protected string nextStage;

        /// <summary>
        /// Elapsed time in milliseconds since the screen was created, built up in Update.
        /// </summary>
        protected float counter;

        protected Vector2 titlePosition;

        public StageClearScreen(Parasitus game, string nextStageName)
            : base(game, null)
        {
            // Indices 0 to 3 are cast to PlayerIndex so every pad's motors are set to zero.
            for (int i = 0; i < 4; ++i)
                GamePad.SetVibration((PlayerIndex)i, 0.0f, 0.0f);
            nextStage = nextStageName;
            livesCount = new float[2];
            healthCount = new float[2];
            chargesCount = new float[2];
            enemCount = new float[2];
            scoreChecked = new bool[2];
            scoreChecked[0] = false;
            scoreChecked[1] = false;
            counter = 0;
            canCloseMenu = false;
            Vector2 temp = GameFonts.TitleSpriteFont.MeasureString(stageClearText);
            temp.X = temp.X * GameFonts.TitleFontScaleVec.X;
            temp.Y = temp.Y * GameFonts.TitleFontScaleVec.Y;
            titlePosition = Vector2.Zero;
            // The title is centred horizontally and 40% of the way down, using its size after the
            // title font scale is applied.
            titlePosition.X = HudScale.ViewportWidth * 0.5f - temp.X * 0.5f;
            titlePosition.Y = HudScale.ViewportHeight * 0.4f - temp.Y * 0.5f;
            drawOverlay = true;
            SoundEngine.PauseBGM();
            SoundEngine.PlaySound(@"stageclear");

            for (int i = 0; i < game.GameScreen.ObjectLayer.Heroes.Count; ++i)
            {
                game.GameScreen.ObjectLayer.Heroes[i].Controls.Enable = false;
            }
        }

        private void RenderText(GameTime gameTime)
        {
            Rectangle safeArea = game.GraphicsDevice.Viewport.TitleSafeArea;
            //OTHER STATS
            DrawStageResults();

            game.SpriteBatch.DrawString(
                GameFonts.TitleSpriteFont,
                stageClearText,
                titlePosition,
                Color.White,
                0,
                Vector2.Zero,
                GameFonts.TitleFontScale,
                SpriteEffects.None,
                0);
        }

        protected void DrawStageResults()
        {
            Rectangle safeArea = game.GraphicsDevice.Viewport.TitleSafeArea;

            bool multiPlayer = (game.GameScreen.ObjectLayer.Heroes.Count > 1);

            // The first column starts 128 units left of centre; with two heroes it moves a further
            // 160 left to leave room for the second column.
            float xPos = HudScale.UIBaseScaleWidth * 0.5f - 128;
            if (multiPlayer)
                xPos -= 160;
            

            float dt = game.GameScreen.ObjectLayer.TimeDelta;
            float yPos = HudScale.UIBaseScaleHeight * 0.5f;
            // Tallies advance inside the draw path, so they grow once per rendered frame by the
            // layer's time delta.
            for (int i = 0; i < game.GameScreen.ObjectLayer.Heroes.Count; ++i)
            {
                Hero hero = game.GameScreen.ObjectLayer.Heroes[i];
                // A tally rises until it reaches or passes the hero's stat and can exceed it by up
                // to one frame's delta; it is shown truncated to an int.
                if (livesCount[i] < hero.Lives)
                {
                    livesCount[i]+= dt;
                }
                if (enemCount[i] < hero.EnemiesKilled)
                {
                    enemCount[i] += dt;
                }
                if (healthCount[i] < hero.Health)
                {
                    healthCount[i] += dt;
                }
                if (chargesCount[i] < hero.FullCharges)
                {
                    chargesCount[i] += dt;
                }
            }
            Vector2 textDrawPos = Vector2.Zero;
            textDrawPos.X = xPos; textDrawPos.Y = yPos;
            // Positions are worked out in base UI units and then multiplied by the aspect scale to
            // reach screen space.
            textDrawPos.X = textDrawPos.X * HudScale.AspectScale().X;
            textDrawPos.Y = textDrawPos.Y * HudScale.AspectScale().Y;
            CharText(livesRemaining, livesCount, textDrawPos);
            yPos += GameFonts.MenuSpriteFont.LineSpacing;

            textDrawPos.X = xPos; textDrawPos.Y = yPos;
            textDrawPos.X = textDrawPos.X * HudScale.AspectScale().X;
            textDrawPos.Y = textDrawPos.Y * HudScale.AspectScale().Y;
            CharText(healthRemaining, healthCount, textDrawPos);
            yPos += GameFonts.MenuSpriteFont.LineSpacing;

            textDrawPos.X = xPos; textDrawPos.Y = yPos;
            textDrawPos.X = textDrawPos.X * HudScale.AspectScale().X;
            textDrawPos.Y = textDrawPos.Y * HudScale.AspectScale().Y;
            CharText(enemiesKilled, enemCount, textDrawPos);
            yPos += GameFonts.MenuSpriteFont.LineSpacing;

            textDrawPos.X = xPos; textDrawPos.Y = yPos;
            textDrawPos.X = textDrawPos.X * HudScale.AspectScale().X;
            textDrawPos.Y = textDrawPos.Y * HudScale.AspectScale().Y;
            CharText(fullCharges, chargesCount, textDrawPos);
        }

        public override GameState Update(GameTime gameTime)
        {
            // TimeSpan ticks are 100 nanoseconds, so multiplying by 0.0001 gives milliseconds and
            // the 5000 threshold is about five seconds.
            counter += gameTime.ElapsedGameTime.Ticks * 0.0001f;
            if (counter > 5000)
            {
                // Once the counter is past 5000 this call runs on each following update.
                game.GameScreen.StageOverCheckScores();
            }
            return base.Update(gameTime);
        }

        protected void CharText(string text,float[] val,Vector2 pos)
        {
            for (int i = 0; i < game.GameScreen.ObjectLayer.Heroes.Count; ++i)
            {
                // The offset accumulates on pos, so with two heroes the second column is 384 times
                // the menu font scale to the right of the first.
                pos.X += i *384 * GameFonts.MenuFontScale;
                game.SpriteBatch.DrawString(
                    GameFonts.MenuSpriteFont,
                    text,
                    pos,
                    Color.White,
                    0,
                    Vector2.Zero,
                    GameFonts.MenuFontScale,
                    SpriteEffects.None,
                    0);
                Vector2 NumberPos = new Vector2(pos.X, pos.Y);
                // The count is drawn 256 scaled units right of its label, as " x " and the
                // truncated tally.
                NumberPos.X += 256 * GameFonts.MenuFontScale;
                game.SpriteBatch.DrawString(
                    GameFonts.MenuSpriteFont,
                    " x " + ((int)val[i]),
                    NumberPos,
                    Color.White,
                    0,
                    Vector2.Zero,
                    GameFonts.MenuFontScale,
                    SpriteEffects.None,
                    0);
            }
        }

        /// <summary>
        /// Empty, so selecting an entry on this screen has no effect.
        /// </summary>
        protected override void OnSelectEntry(int entryIndex)
        {
        }

        public override void Render(GameTime gameTime)
        {
            // Immediate sort mode draws in call order, so the overlay sits beneath the menu and
            // the stage text drawn after it.
            game.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            DrawDarkOverlay();
            base.Render(gameTime);

            RenderText(gameTime);

            game.SpriteBatch.End();
        }
    }
}
