/*
 * Shows the tutorial as a series of five text pages in a translucent box at the top right of the
 * screen. Drawing begins after a short delay. The box then grows to full height, and after that
 * the current page is typed out one character at a time, with a controller button icon drawn into
 * the gap left in the text. When a page finishes typing, its events run once, and CheckNextTute
 * watches the game for the page's task. A page advances only when both its events have run and its
 * task is done. On the last page, a flipping hero ends the tutorial and moves to the intro
 * cutscene. The counters and flags are shared by Draw, DrawOverlay, RenderText and DrawButtons,
 * which run in that order every frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Rennovia;


namespace Parasitus
{
    /// <summary>
    /// This class is responsible for rendering tutorial messages.
    /// Feel free to modify this file to allow expansion of tutorial phases.
    /// </summary>
    public class TutorialScreen : Layer
    {
        protected const string bottomQuitMessage = "Press Back to quit out of the tutorial"; 

        /// <summary>
        /// Not referenced by any code in this class.
        /// </summary>
        protected Tutorial tutorial;

		protected Tile buttonA;
		protected Tile buttonX;
		protected Tile buttonY;
		protected Tile buttonRightShoulder;

        /// <summary>
        /// The part of the current page typed so far.
        /// </summary>
        protected string workString;

        protected List<string> textBuffer;
        /// <summary>
        /// Zombies found in the object layer at construction, in the layer's order. Pages 2 and 3
        /// use entries 0 and 1, so at least two zombies must be present by then.
        /// </summary>
        protected List<Zombie> zombies;

        /// <summary>
        /// Index of the page currently shown in textBuffer.
        /// </summary>
        protected int curBuffer;
        /// <summary>
        /// Number of characters of the current page typed so far. DrawButtons compares it against
        /// per-page thresholds.
        /// </summary>
        protected int currentChar;

        protected Vector2 textPos;
        protected Vector2 rectPos;
        protected Rectangle drawRect;
        protected float rectHeight;

        protected string nextStage;

        /// <summary>
        /// Serves two purposes: it first times the start-up delay in Draw, then it is reset to 0
        /// and measures typing progress in RenderText.
        /// </summary>
        protected float counter;
        /// <summary>
        /// Time spent with the whole page shown. Page 1 advances once this passes 200.
        /// </summary>
        float fillCounter;

        /// <summary>
        /// Set once the box reaches full height. RenderText does nothing until then.
        /// </summary>
        protected bool filledRect;
        protected bool initialized;

        /// <summary>
        /// Set when the page's task is done. It is cleared when the next page starts.
        /// </summary>
        protected bool nextTute;
        /// <summary>
        /// Set once the page's finish events have run, so SetOnTextFinish does not repeat them.
        /// </summary>
        protected bool createdEvents;

        protected TileLayer buttonLayer;

        protected int rectHeightMax;

        protected Parasitus game;
        protected Vector2 bottomTextMetrics;

        protected ObjectLayer objectLayer { get { return game.GameScreen.ObjectLayer; } }
        protected SceneManager sceneManager { get { return objectLayer.SceneManager; } }

        public TutorialScreen( Parasitus game )
            : base( game.GameScreen.ObjectLayer.SceneManager, Vector3.Zero,
            null, 2147483627, "Tutorial" )
        {
            // The game is stored before InitSprites and FillTextBuffer run, because both reach the
            // scene manager and fonts through it.
            this.game = game;

            counter = 0;
            currentChar = 0;
            workString = "";
            rectHeight = 1;
            filledRect = false;
            postProcessable = false;
            initialized = false;
            nextTute = false;
            createdEvents = false;

            InitSprites();
            FillTextBuffer();

            // Measures the scaled quit message once, so RenderText can centre it.
            bottomTextMetrics = GameFonts.MenuSpriteFont.MeasureString(bottomQuitMessage);
            bottomTextMetrics.X *= GameFonts.MenuFontScaleVec.X;
            bottomTextMetrics.Y *= GameFonts.MenuFontScaleVec.Y;
           
            zombies = new List<Zombie>();

            // Only zombies already in the layer at this point are collected.
            foreach ( Character c in objectLayer.Characters )
            {
                if ( c is Zombie )
                {
                    zombies.Add( c as Zombie );
                }
            }
        }

        public override void Dispose()
        {
            // The button layer was added to the scene manager separately, so it is removed here
            // along with this layer.
            sceneManager.RemoveAndDisposeLayer( buttonLayer );

            base.Dispose();
        }

        protected void InitSprites()
        {
			int screenWidth = (int)RennoviaSettings.Display.BackBufferDimensions.X;
			int screenHeight = (int)RennoviaSettings.Display.BackBufferDimensions.Y;

			// A flat camera covering the back buffer in screen pixels, shared with the button
			// layer.
			camera = new Camera( new Vector3( screenWidth / 2, screenHeight / 2, 1.0f ), new Vector3( screenWidth / 2, screenHeight / 2, 0 ), screenWidth, screenHeight );
			camera.IsFlat = true;

			// The button layer's value is one above this layer's.
			buttonLayer = new TileLayer( sceneManager, Vector3.Zero, camera, 2147483628, "ButtonLayer" );
            buttonLayer.PostProcessable = false;
            buttonLayer.Deviation = new Vector2( 8.0f, 0.0f );

            Vector2 scale = new Vector2( 0.4f * GameFonts.MenuFontScale );
            Texture2D controllerButtons = sceneManager.Media.CreateTexture2DFromFile( "buttons.png" );

			buttonA = new Tile( buttonLayer, controllerButtons, new Rectangle( 0, 128, 64, 64 ), Vector2.Zero, Vector3.Zero, scale );
			// The shoulder icon is wider than the face buttons and has its own scale, which is
			// smaller on widescreen displays.
			buttonRightShoulder = new Tile( buttonLayer, controllerButtons, new Rectangle( 330, 96, 64, 32 ), Vector2.Zero, Vector3.Zero, new Vector2(RennoviaSettings.Display.WideScreen?0.6f:0.75f) );
			buttonX = new Tile( buttonLayer, controllerButtons, new Rectangle( 128, 128, 64, 64 ), Vector2.Zero, Vector3.Zero, scale );
			buttonY = new Tile( buttonLayer, controllerButtons, new Rectangle( 192, 128, 64, 64 ), Vector2.Zero, Vector3.Zero, scale );

			buttonLayer.AddTile( buttonA );
			buttonLayer.AddTile( buttonRightShoulder );
			buttonLayer.AddTile( buttonX );
			buttonLayer.AddTile( buttonY );

            sceneManager.AddLayer( buttonLayer );

            // All icons start hidden. DrawButtons shows at most one at a time.
            DisableButtons();
        }

        protected void DisableButtons()
        {
			buttonA.Visible = false;
			buttonRightShoulder.Visible = false;
			buttonX.Visible = false;
			buttonY.Visible = false;
        }

        protected void FillTextBuffer()
        {
            textBuffer = new List<string>();

            // The runs of spaces in the pages leave room for the button icon that DrawButtons
            // places over them.
            textBuffer.Add("Basic movements " +
                           "\nUse the analog stick " +
                           "\nto move." +
                           "\n\nPress    to Attack.\n");

            textBuffer.Add("You can chain attacks" +
                           "\nwith    as you unlock" +
                           "\nnew moves." +
                           "\n\nLook at available" +
                           "\nmoves in help to see" +
                           "\nthe available button" +
                           "\ncombinations.");

            textBuffer.Add("As you attack enemies" +
                           "\nyour green bar is" +
                           "\nfilled." +
                           "\nWhen full you will " +
                           "\ncharge up to the next" +
                           "\nlevel." +
                           "\n\nTaking damage will" +
                           "\nempty the bar.");

            textBuffer.Add("Press     to block." +
                           "\nAs you take hits" +
                           "\nwhile blocking," +
                           "\nYour blue bar fills" +
                           "\nup." +
                           "\n\nOnce full your block" +
                           "\nwill break.");

            textBuffer.Add("Press   to jump." +
                           "\nYou can slide down" +
                           "\nwalls by pressing in the" +
                           "\ndirection of the wall." +
                           "\n\nPress jump to wall" +
                           "\njump up the wall.");

            rectHeightMax = 0;
            int highestWidth = 0;
            Vector2 textmeasure = Vector2.Zero;

            for ( int i = 0; i < textBuffer.Count; i++ )
            {
                textmeasure = GameFonts.MenuSpriteFont.MeasureString( textBuffer[i] );
                textmeasure.X *= GameFonts.MenuFontScaleVec.X;
                textmeasure.Y *= GameFonts.MenuFontScaleVec.Y;

                // The box must fit the largest page, so the tallest and widest scaled page plus
                // the safe-region margins set its size.
                int currentHeight = (int)textmeasure.Y + HudScale.UISafeRegion.Y;
                int currentWidth = (int)textmeasure.X + HudScale.UISafeRegion.X;

                if ( rectHeightMax < currentHeight )
                {
                    rectHeightMax = currentHeight;
                }

                if ( highestWidth < currentWidth )
                {
                    highestWidth = currentWidth;
                }
            }

            // Adds 10 pixels of padding below the tallest page.
            rectHeightMax += 10;
            // Height starts at 1 and grows in DrawOverlay.
            drawRect = new Rectangle( 0, 0, highestWidth, 1 );

            rectPos = Vector2.Zero;
            // The box sits flush with the top, 10 pixels in from the right edge. Example: with a
            // 1280-wide back buffer and a 400-wide box, rectPos.X is 870 and the text starts at
            // 880.
            rectPos.X = RennoviaSettings.Display.BackBufferDimensions.X - highestWidth - 10;
            rectPos.Y = 0;

            textPos = Vector2.Zero;
            textPos.X = rectPos.X + 10;
            textPos.Y = HudScale.UISafeRegion.Y;
        }

        protected void SetOnTextFinish()
        {
            // Set first, so the events below run only once per page.
            createdEvents = true;

            switch ( curBuffer )
            {
                case 2:
                    // Page 2 wakes the first zombie, and the player must kill it to move on.
                    zombies[0].SetActive();
                    break;

                case 3:
                    // Page 3 wakes the second zombie, which can be blocked or killed.
                    zombies[1].SetActive();
                    break;

                default:
                    break;
            }
        }

        protected void DrawButtons()
        {
            // Every icon is hidden each frame, and at most one is shown again, so an icon from an
            // earlier page never stays on screen.
            DisableButtons();
            Vector2 buttonDeviation;

            switch ( curBuffer )
            {
                case 0:
                    // The icon appears only once typing reaches its gap. Its offset from the box
                    // is scaled with the menu font and pushed down by the safe-region top.
                    if ( currentChar > 53 )
                    {
                        buttonDeviation = new Vector2( 96, 48 );
                        buttonDeviation.X *= GameFonts.MenuFontScaleVec.X;
                        buttonDeviation.Y *= GameFonts.MenuFontScaleVec.Y;

                        buttonDeviation.Y += HudScale.UISafeRegion.Y;

						buttonX.Visible = true;
						buttonX.Pos = rectPos + buttonDeviation;
                    }
                    break;

                case 1:
                    if ( currentChar > 26 )
                    {
                        buttonDeviation = new Vector2( 64, 8 );
                        buttonDeviation.X *= GameFonts.MenuFontScaleVec.X;
                        buttonDeviation.Y *= GameFonts.MenuFontScaleVec.Y;

                        buttonDeviation.Y += HudScale.UISafeRegion.Y;

						buttonY.Visible = true;
						buttonY.Pos = rectPos + buttonDeviation;
                    }
                    break;

                // Page 2 has no icon, so it falls through to the default case.
                case 3: // Right shouldr
                     if (currentChar > 6)
                    {
                        buttonDeviation = new Vector2(90, -7);
                        buttonDeviation.X *= GameFonts.MenuFontScaleVec.X;
                        buttonDeviation.Y *= GameFonts.MenuFontScaleVec.Y;

                        buttonDeviation.Y += HudScale.UISafeRegion.Y;

						buttonRightShoulder.Visible = true;
						buttonRightShoulder.Pos = rectPos + buttonDeviation;
                    }
                    break;

                case 4:
                     if (currentChar > 6)
                    {
                        buttonDeviation = new Vector2(93, -8);
                        buttonDeviation.X *= GameFonts.MenuFontScaleVec.X;
                        buttonDeviation.Y *= GameFonts.MenuFontScaleVec.Y;

                        buttonDeviation.Y += HudScale.UISafeRegion.Y;

						buttonA.Visible = true;
						buttonA.Pos = rectPos + buttonDeviation;
                    }
                    break;

                default:
                    break;
            }
        }

        public void CheckNextTute()
        {
            // Once the task is met it stays met until RenderText moves to the next page.
            if ( nextTute )
            {
                return;
            }

            switch ( curBuffer )
            {
                // Mucking around with moves
                case 0:
                    foreach ( BasicHero hero in objectLayer.Heroes )
                    {
                        // A Trooper passes page 0 at once without attacking.
                        if ( hero.IsAttacking == true ||
                            hero is Trooper /* Implies he has a def mechanic */ )
                        {
                            nextTute = true;
                            break;
                        }
                    }
                    break;

                // Combos
                case 1:
                    if ( fillCounter > 200 )
                    {
                        nextTute = true;
                    }
                    break;
              
                case 2:
                    if ( zombies[0].IsDead )
                    {
                        nextTute = true;
                    }
                    break;

                // Blocking
                case 3:
                    foreach ( BasicHero hero in objectLayer.Heroes )
                    {
                        // Needs at least one hero in the list, even when the pass comes from the
                        // second zombie dying.
                        if ( hero.Blocking.BlockCounter > 0 ||
                            zombies[1].IsDead )
                        {
                            nextTute = true;
                            break;
                        }
                    }
                    break;

                case 4:
                    foreach ( BasicHero hero in objectLayer.Heroes )
                    {
                        if ( hero.IsFlipping )
                        {
                            nextTute = true;
                            // The last page never advances through RenderText. It ends here
                            // instead.
                            CloseTutorial();
                            break;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Closes off this tutorial level and prepares the game to load the next cutscene..
        /// </summary>
        public void CloseTutorial()
        {
            // Tutorial mode is switched off before the stage changes.
            Parasitus.EnableTutorialMode = false;

            // Build the level intro cutscene and move to it
            GameScreen.ChangeStage( "CutsceneIntro" ); 

        }

        private void RenderText()
        {
            if ( !filledRect )
            {
                return;
            }

            // Typing speed is 0.8 characters per unit of the object layer's time delta.
            counter += game.GameScreen.ObjectLayer.TimeDelta * 0.8f;

            currentChar = (int)counter;

            if ( currentChar >= textBuffer[curBuffer].Length )
            {
                // Advancing needs a later page to exist, the task to be done, and the finish
                // events to have run. The else branch below sets those on the frames before this
                // one.
                if ( curBuffer < textBuffer.Count - 1 && nextTute && createdEvents)
                {
                    curBuffer++;

                    currentChar = 0;
                    counter = 0;
                    fillCounter = 0;
                    nextTute = false;
                    createdEvents = false;
                }
                else
                {
                    // On the first frame a page is complete, this branch checks the task and runs
                    // the events. An advance can happen from the next frame on.
                    CheckNextTute();

                    if ( !createdEvents )
                    {
                        SetOnTextFinish();
                    }

                    currentChar = textBuffer[curBuffer].Length;
                    // Holding counter at the page length keeps it from growing while the page
                    // waits for its task.
                    counter = currentChar; // So we can't keep accumulating
                    fillCounter += timeDelta;
                }
            }

            // On the frame a new page starts, currentChar is 0, so nothing of that page is drawn
            // yet.
            workString = textBuffer[curBuffer].Substring( 0, currentChar );

			Rectangle titleSafeBounds = game.GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 textMeasure = Vector2.Zero;
            game.SpriteBatch.DrawString( GameFonts.MenuSpriteFont, workString, textPos, Color.White,
                                0, Vector2.Zero, GameFonts.MenuFontScale, SpriteEffects.None, 0 );

            // The quit message is centred in the title-safe area, 16 pixels above its bottom edge.
            textMeasure.X = titleSafeBounds.Center.X - bottomTextMetrics.X * 0.5f;
            textMeasure.Y = titleSafeBounds.Bottom - 16 - bottomTextMetrics.Y;

            game.SpriteBatch.DrawString( GameFonts.MenuSpriteFont, bottomQuitMessage, textMeasure, Color.White,
                                0, Vector2.Zero, GameFonts.MenuFontScale, SpriteEffects.None, 0 );

            // Icons are placed after currentChar has been updated for this frame.
            DrawButtons();
        }

        public override void Update()
        {
            base.Update();
        }

        protected void CharText( string text, float[] val, Vector2 pos )
        {
            for ( int c = 0; c < game.GameScreen.ObjectLayer.Heroes.Count; c++ )
            {
                // pos.X is updated in place, so the offsets add up: with three heroes the label
                // moves by 0, then 384, then a further 768. val needs one entry per hero.
                pos.X = pos.X + c * 384;
                game.SpriteBatch.DrawString( GameFonts.MenuSpriteFont, text, pos, Color.White );

                Vector2 posTwo = pos;
                posTwo.X += 256;
                game.SpriteBatch.DrawString( GameFonts.MenuSpriteFont, " x " + (int)val[c], posTwo, Color.White );
            }
        }

        protected void DrawOverlay()
        {
            if ( !filledRect )
            {
                // The box grows by four times the time delta each frame until it reaches
                // rectHeightMax. Reaching it sets filledRect, which lets RenderText start.
                rectHeight += game.GameScreen.ObjectLayer.TimeDelta * 4;

                if ( rectHeight > rectHeightMax )
                {
                    rectHeight = rectHeightMax;
                    filledRect = true;
                }

                drawRect.Height = (int)rectHeight;
            }

            // The white texture, tinted black at alpha 160, cut to drawRect, forms the translucent
            // box.
            game.SpriteBatch.Draw( MediaManager.WhiteTexture, rectPos, new Rectangle?( drawRect ),
                            new Color( 0, 0, 0, 160 ), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0 );
        }

        public override void Draw()
        {
            if ( !initialized == true )
            {
                // Nothing is drawn until more than 160 of accumulated time delta has passed. The
                // counter is then reset to 0, so typing starts from the first character.
                counter += timeDelta;
                if ( counter > 160 )
                {
                    counter = 0;
                    initialized = true;
                }
                else
                {
                    return;
                }
            }
            // The box, text and quit message are all drawn within this Begin and End pair.
            game.SpriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend );
            DrawOverlay();
            RenderText();
            game.SpriteBatch.End();
        }
    }
}
