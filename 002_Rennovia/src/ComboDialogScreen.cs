/*
 * Shows an unlock overlay for new combo moves on top of a paused ObjectLayer scene. AddCombo adds
 * points and, once they pass the threshold for the next move, raises comboUnlocked and calls
 * Reset, which turns the dialog on and pauses the owner. Each Draw first calls HandleActive to
 * advance timers. DrawOverlay then reveals three blood tiles as rectHeight grows, and once it is
 * full RenderText types out the move name beside that move's button prompts. HandleActive runs
 * from both Update and Draw, so its counters advance once per call, and once timeCounter passes
 * duration Deactivate hides every tile and resumes the scene.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Rennovia
{
	/// <summary>
	/// Displays the combo dialog when unlocking combos
	/// </summary>
	public class ComboDialogScreen : Layer
	{
		#region Constants

		/// <summary>
		/// Size of each button tile array, and so the most prompts of one button that DrawButtons
		/// can place in a row.
		/// </summary>
		protected const int numButtons = 4;
        /// <summary>
        /// Time the dialog stays up, compared against timeCounter, which sums this layer's
        /// timeDelta.
        /// </summary>
        protected const float duration = 200;
        protected const float bloodWidth = 265;
        /// <summary>
        /// The blood layer draws at DrawLayer, this dialog at DrawLayer+1 and the button layer at
        /// DrawLayer+2, so the three keep a fixed order.
        /// </summary>
        protected const int DrawLayer = 2147483626;

		#endregion

		#region Fields

        /// <summary>
        /// HUD ratio for the blood art; the constructor doubles it, and both the blood tiles and
        /// the blood square size use it.
        /// </summary>
        private float bloodScale = 1.0f;
		protected Tile[] blood;
        protected Tile comboTile,charBehind, newMoveTile;
		protected Tile[] buttonA, buttonX, buttonY, buttonB;

		protected string workString;
		/// <summary>
		/// Move names indexed by curBuffer; the comboTile animations and the DrawButtons cases use
		/// the same index.
		/// </summary>
		protected List<string> textBuffer;
        protected string newMoveText;
		
		/// <summary>
		/// curBuffer is comboUnlocked-1 while showing, currentChar is how many characters of the
		/// name are typed, and comboUnlocked counts moves unlocked so far (0 to 8).
		/// </summary>
		protected int curBuffer,currentChar,comboUnlocked;
		/// <summary>
		/// Points needed for each next unlock, indexed by comboUnlocked.
		/// </summary>
		protected int[] comboUnlocking;
		/// <summary>
		/// Points gained since the last unlock; Reset and Load set it back to 0.
		/// </summary>
		protected float comboNextCounter;

		/// <summary>
		/// Time since the dialog was activated; Deactivate is called once it passes duration.
		/// </summary>
		protected float timeCounter;

		/// <summary>
		/// Left edge for the move name, button row and newMoveTile, with Y at a quarter of the
		/// screen height.
		/// </summary>
		protected Vector2 drawPos;

		protected Rectangle drawRect;

		/// <summary>
		/// Current reveal height of the blood overlay, capped at 40% of the screen height by
		/// DrawOverlay.
		/// </summary>
		protected float rectHeight;
        protected Vector2 centreScreen;
		/// <summary>
		/// Right end of the placed prompts, set by DrawButtons and used by RenderText as the X
		/// where the "(while ...)" hint starts.
		/// </summary>
		protected float endOfButtonsX;
		/// <summary>
		/// Fractional typing progress; its integer part becomes currentChar.
		/// </summary>
		protected float counter;
		/// <summary>
		/// Set once the overlay reaches full height; RenderText draws nothing until then.
		/// </summary>
		protected bool filledRect;
		
		protected TileLayer buttonLayer, bloodLayer;

		/// <summary>
		/// True from Reset until Deactivate; HandleActive and Draw do nothing while it is false.
		/// </summary>
		protected bool activated;
		protected ObjectLayer objectLayer;
        protected SpriteBatch spriteBatch;
        protected Vector2 bloodPos;

		#endregion

		#region Constructors and Initialization

		/// <summary>
		/// Constucts a new ComboDialogScreen
		/// </summary>
		/// <param name="owner">The ObjectLayer that owns this dialog</param>
		public ComboDialogScreen(ObjectLayer owner)
		:base(owner.SceneManager,Vector3.Zero,null,DrawLayer+1,"ComboDialogScreen") {

			objectLayer = owner;
			counter = 0.0f;
			currentChar = 0;
			workString = "";
			
			rectHeight = 1;

            // Maps a bloodWidth square to HUD size to get a scale ratio. For example, if the ratio
            // comes back as 1 on a 1280x720 buffer, bloodScale becomes 2, bloodSz 530, bloodPos
            // (375, 95) and drawPos (480, 180).
            Vector2 sz = new Vector2(bloodWidth, bloodWidth);
            Vector2 v = Vector2.Zero;
            HudScale.ConvertScreenDimensions(sz, ref v);
            bloodScale = v.X / sz.X;

            // 320 units at the undoubled ratio is the width used to center drawPos horizontally;
            // it is taken before bloodScale is doubled.
            float sz2 = 320 * bloodScale;
            bloodScale *= 2;
            float bloodSz = bloodWidth * bloodScale;
            float x = RennoviaSettings.Display.BackBufferDimensions.X * 0.5f;
			drawPos = new Vector2(0,RennoviaSettings.Display.BackBufferDimensions.Y*0.25f);
            drawPos.X = x - sz2 * 0.5f;

            bloodPos.X = x - bloodSz * 0.5f;
            bloodPos.Y = RennoviaSettings.Display.BackBufferDimensions.Y * 0.5f - bloodSz * 0.5f;
			// Only drawRect's height changes later, following rectHeight in DrawOverlay.
			drawRect = new Rectangle(0,0,(int)bloodSz,(int)rectHeight);

			filledRect = false;

			postProcessable = false;

			// Thresholds apply per step, since Reset clears comboNextCounter: from level 0 more
			// than 4 points unlock the first move, then more than 20 new points unlock the second,
			// and so on.
			comboUnlocking = new int[8];

			comboUnlocking[0] = 4;
			comboUnlocking[1] = 20;
			comboUnlocking[2] = 60;
			comboUnlocking[3] = 100;
			comboUnlocking[4] = 100;
			comboUnlocking[5] = 100;
			comboUnlocking[6] = 300;
			comboUnlocking[7] = 400;
			
			// Load must come before InitSprites, which builds every tile, and before Reset, which
			// reads comboUnlocked.
			Load(0);
			InitSprites();
			
			FillTextBuffer();
			
		}

        /// <summary>
        /// Reinitializes this dialog to display stuf for an ObjectLayer
        /// </summary>
        /// <param name="ownerObject">The owner ObjectLayer</param>
        public void ReInitialize(ObjectLayer ownerObject)
        {
            // Only the owner changes; tiles, layers and unlock progress stay as they were.
            objectLayer = ownerObject;
        }

		/// <summary>
		/// Initialize the sprites used in the layer
		/// </summary>
		protected void InitSprites() {
			
			//Initialize the camera
			int backBufferWidth = (int)RennoviaSettings.Display.BackBufferDimensions.X;
			int backBufferHeight = (int)RennoviaSettings.Display.BackBufferDimensions.Y;
			Vector2 halfScreen = new Vector2(backBufferWidth/2, backBufferHeight/2);
			// A flat camera centered on the back buffer, shared by both tile layers so tile
			// positions are in screen pixels.
			camera = new Camera(new Vector3(halfScreen,1),new Vector3(halfScreen,0),backBufferWidth,backBufferHeight);
			camera.IsFlat = true;
			
			//Create two layers
			buttonLayer = new TileLayer(sceneManager, Vector3.Zero, camera, DrawLayer+2, "ButtonLayer");
			buttonLayer.PostProcessable = false;

			bloodLayer = new TileLayer(sceneManager, Vector3.Zero, camera, DrawLayer, "BloodLayer");
			bloodLayer.PostProcessable = false;

			//Initialize some values to be used over and over
			Vector2 rect = new Vector2(64,64);
			Vector2 castedVector = Vector2.Zero;
			HudScale.ConvertScreenDimensions(rect, ref castedVector);
			// Buttons are 64-pixel cells drawn at 40% of their HUD-converted size; the same scale
			// goes to every prompt tile.
			Vector2 scaleVector = new Vector2((castedVector.X/rect.X) * 0.4f);
			//Get the texture for the buttons
            Texture2D buttonsTex = sceneManager.Media.CreateTexture2DFromFile("buttons.png");
            Texture2D levelUpText = sceneManager.Media.CreateTexture2DFromFile("combolevelup.png");

			//Create the button prompts
			buttonA = new Tile[numButtons];
            buttonB = new Tile[numButtons];
			buttonX = new Tile[numButtons];
			buttonY = new Tile[numButtons];

			//Create the buttons.
			for (int i = 0;i < numButtons;i++) {
				// The A, B, X and Y prompts come from four neighboring 64x64 cells in one row of
				// buttons.png.
				buttonA[i] = new Tile(
								buttonLayer,												//Render layer
								buttonsTex,													//Source Texture 
								new Rectangle(0, 128, 64, 64),	//Source rectangle
								Vector2.Zero,													//Position
								Vector3.Zero,													//Rotation
								scaleVector, 													//Scale
								Vector3.Zero, 													//Angular Velocity	 
								false, 															//Is not static
				false);

				buttonB[i] = new Tile(
								buttonLayer,												//Render layer
								buttonsTex,													//Source Texture 
								new Rectangle(64, 128, 64, 64),	//Source rectangle
								Vector2.Zero,													//Position
								Vector3.Zero,													//Rotation
								scaleVector, 													//Scale
								Vector3.Zero, 													//Angular Velocity	 
								false, 															//Is not static
				false);

				buttonX[i] = new Tile(
								buttonLayer,												//Render layer
								buttonsTex,													//Source Texture 
								new Rectangle(128, 128, 64, 64),	//Source rectangle
								Vector2.Zero,													//Position
								Vector3.Zero,													//Rotation
								scaleVector, 													//Scale
								Vector3.Zero, 													//Angular Velocity	 
								false, 															//Is not static
				false);

				buttonY[i] = new Tile(
								buttonLayer,												//Render layer
								buttonsTex,													//Source Texture 
								new Rectangle(192, 128, 64, 64),	//Source rectangle
								Vector2.Zero,													//Position
								Vector3.Zero,													//Rotation
								scaleVector, 													//Scale
								Vector3.Zero, 													//Angular Velocity	 
								false, 															//Is not static
				false);

				// All prompt tiles are added once here and only their visibility and position
				// change afterwards.
				buttonLayer.AddTile(buttonA[i]);
				buttonLayer.AddTile(buttonB[i]);

				buttonLayer.AddTile(buttonX[i]);
				buttonLayer.AddTile(buttonY[i]);

			}

			//Create the combo update stone
			rect = new Vector2(128,64);
			HudScale.ConvertScreenDimensions(rect, ref castedVector);
			scaleVector.X = castedVector.X/rect.X;
			scaleVector.Y = castedVector.Y/rect.Y;
            // The 128x64 level-up art is drawn at twice its HUD size, so the centering offsets
            // below subtract the full converted size instead of half.
            scaleVector *= 2;

            Vector2 positionVector = halfScreen;
            positionVector.X -= castedVector.X * 0.5f * 2;
            positionVector.Y -= castedVector.Y * 0.5f * 2;
          
            comboTile = new Tile(
                            buttonLayer,												//Render layer
                            levelUpText,													//Source Texture 
                            new Rectangle(0, 0, 128, 64),			//Source rectangle
                            positionVector,													//Position
                            Vector3.Zero,													//Rotation
                            scaleVector, 													//Scale
                            Vector3.Zero, 													//Angular Velocity	 
                            false, 															//Is not static
            false);

            // The starting animation shows cell (128,0), and seven more cloned animations show
            // other cells; Reset picks one through CurAnim using curBuffer.
            comboTile.CurrentFrame.TextureCoordinate = new Vector2(128, 0);

            FrameAnimation fa = new FrameAnimation(0,false);

            fa.CloneInfo(comboTile.CurrentAnimation);
            fa.CurrentFrame.TextureCoordinate = new Vector2(0,0);
            comboTile.AddAnimation(fa);
            fa = new FrameAnimation(0,false);
            fa.CloneInfo(comboTile.CurrentAnimation);
            fa.CurrentFrame.TextureCoordinate = new Vector2(128,128);
            comboTile.AddAnimation(fa);

            fa = new FrameAnimation(0,false);
            fa.CloneInfo(comboTile.CurrentAnimation);
            fa.CurrentFrame.TextureCoordinate = new Vector2(0,64);
            comboTile.AddAnimation(fa);

            fa = new FrameAnimation(0,false);
            fa.CloneInfo(comboTile.CurrentAnimation);
            fa.CurrentFrame.TextureCoordinate = new Vector2(0,128);
            comboTile.AddAnimation(fa);

            fa = new FrameAnimation(0,false);
            fa.CloneInfo(comboTile.CurrentAnimation);
            fa.CurrentFrame.TextureCoordinate = new Vector2(128,64);
            comboTile.AddAnimation(fa);

            fa = new FrameAnimation(0,false);
            fa.CloneInfo(comboTile.CurrentAnimation);
            fa.CurrentFrame.TextureCoordinate = new Vector2(0,192);
            comboTile.AddAnimation(fa);

            fa = new FrameAnimation(0, false);
            fa.CloneInfo(comboTile.CurrentAnimation);
            fa.CurrentFrame.TextureCoordinate = new Vector2(128, 192);
            comboTile.AddAnimation(fa);

			// Stays hidden until DrawOverlay finishes filling the overlay.
			comboTile.Visible = false;

            //Add the blood
            blood = new Tile[3];
            Texture2D bloodTex = sceneManager.Media.CreateTexture2DFromFile("bloodmenu.png");

            for (int i = 0; i < 3; i++)
            {

                blood[i] = new Tile(
                                bloodLayer,			//Render layer
                                bloodTex,													//Source Texture 
                                new Rectangle(0, 0, 256, 256),	//Source rectangle
                                bloodPos,			                                                //Position
                                Vector3.Zero,													//Rotation
                                new Vector2(bloodScale),							//Scale
                                Vector3.Zero, 													//Angular Velocity	 
                                false, 															//Is not static
                false);

                bloodLayer.AddTile(blood[i]);
                blood[i].Visible = false;
            }

            // The three blood tiles share one position and texture but show different cells; the
            // third is moved down by 72 times bloodScale and cut 64 units shorter.
            blood[1].TexCoord = new Vector2(256f,0);
            blood[2].TexCoord = new Vector2(0,320);
            blood[2].PosY += 144 * (bloodScale * 0.5f);
            blood[2].Dimensions = new Vector2(blood[1].Dimensions.X,blood[2].Dimensions.Y - 64);

            //Rectangle behind character text

            rect = new Vector2(256, 160);
			HudScale.ConvertScreenDimensions(rect, ref castedVector);
			scaleVector.X = castedVector.X/rect.X;
			scaleVector.Y = castedVector.Y/rect.Y;

            positionVector = halfScreen;
            positionVector.X -= castedVector.X * 0.5f;
            positionVector.Y -= castedVector.Y * 0.5f;

            charBehind = new Tile(
                buttonLayer,												//Render layer
				bloodTex,													//Source Texture 
                new Rectangle(0, 0, 256, 160),			//Source rectangle
                positionVector,													//Position
                Vector3.Zero,													//Rotation
                scaleVector, 													//Scale
                Vector3.Zero, 													//Angular Velocity	 
                false, 															//Is not static
                false
            );

            // Kept hidden; Deactivate hides it again along with the other tiles.
            charBehind.TexCoord = new Vector2(256,352);
            charBehind.Visible = false;
            bloodLayer.AddTile(charBehind);

            //new move text behind buttons
            rect = new Vector2(320,96);
			HudScale.ConvertScreenDimensions(rect, ref castedVector);
			scaleVector.X = castedVector.X/rect.X;
			scaleVector.Y = castedVector.Y/rect.Y;

            // Placed 8 units right of and 56 units above drawPos; DrawOverlay shows it when the
            // overlay is full.
            newMoveTile = new Tile(
                buttonLayer,												//Render layer
				bloodTex,													//Source Texture 
                new Rectangle(0, 0, 320, 96),			//Source rectangle
				drawPos - new Vector2(-8,56),													//Position
                Vector3.Zero,													//Rotation
                scaleVector, 													//Scale
                Vector3.Zero, 													//Angular Velocity	 
                false, 															//Is not static
                false
            );

            newMoveTile.TexCoord = new Vector2(192, 256);
            newMoveTile.Visible = false;
            buttonLayer.AddTile(newMoveTile);

			buttonLayer.AddTile(comboTile);

			// Both layers join the scene here, so the tiles are drawn by the scene manager, while
			// the text is drawn by this layer's own SpriteBatch.
			sceneManager.AddLayer(buttonLayer);
			sceneManager.AddLayer(bloodLayer);
			
			DisableButtons();

            spriteBatch = new SpriteBatch(sceneManager.Graphics);

		}

		#endregion

		#region Instance Methods

		/// <summary>
		/// Disable all the buttons, because effectively unloading their AnimationLayer did not work, and we're reactivating the layer every time it is enabled.
		/// </summary>
		protected void DisableButtons() {
			
			// Hides every prompt tile so that DrawButtons can show only those of the current move.
			for (int i = 0; i < numButtons; i++) {
				
				buttonA[i].Visible = false;
				buttonB[i].Visible = false;

				buttonX[i].Visible = false;
				buttonY[i].Visible = false;
							
			}
			
		}

		/// <summary>
		/// Reads all text to be displayed into the text buffer.
		/// </summary>
		protected void FillTextBuffer() {
			
			textBuffer = new List<string>();

			textBuffer.Add("Slam\n");
			textBuffer.Add("Slide\n");
			textBuffer.Add("Dive\n");
			textBuffer.Add("Charge\n");
			textBuffer.Add("Flip\n");
			textBuffer.Add("Uppercut\n");
			textBuffer.Add("Launcher\n");
			textBuffer.Add("UberSlash\n");
			
			
		}

		/// <summary>
		/// Draws button prompts for the two new moves.
		/// </summary>
		protected void DrawButtons() {
			
			// Hides prompts left from an earlier move before placing this move's row.
			DisableButtons();
			// Prompts are spaced by one scaled button width, starting 4 units left of drawPos at
			// 75% of the screen height.
			int incr = (int)buttonA[0].ScaledDimensions.X;
			Vector2 vec = new Vector2(drawPos.X, RennoviaSettings.Display.BackBufferDimensions.Y*0.75f);
			vec.X-=4;
			// Each case places one move's input in order. For example, case 1 shows X, X, Y at
			// offsets 0, incr and 2·incr and sets endOfButtonsX to vec.X+3·incr, so the hint text
			// follows the last button.
			switch (curBuffer) {
				
				case 0:
					buttonX[0].Visible = buttonY[0].Visible = true;
					buttonX[0].Pos = vec;
					buttonY[0].Pos = buttonX[0].Pos;
					buttonY[0].PosX += incr;
					endOfButtonsX = vec.X + incr;
					break;
				
				case 1:
					for (int i=0;i<2;i++) {
						buttonX[i].Visible = true;
						buttonX[i].Pos = vec;
						buttonX[i].PosX += incr * i;
					}
					buttonY[0].Visible = true;
					buttonY[0].Pos = vec;
					buttonY[0].PosX += incr * 2;
					endOfButtonsX = vec.X + incr * 3;
					break;
				case 3:
					for (int i=0;i<4;i++) {
						buttonX[i].Visible = true;
						buttonX[i].Pos = vec;
						buttonX[i].PosX += incr * i;
					}
					endOfButtonsX = vec.X + incr * 3;
					break;
				case 2:
					buttonY[0].Visible = true;
					buttonY[0].Pos = vec;
					endOfButtonsX = vec.X + incr;
					break;
				
				case 5:
					for (int i=0;i<3;i++) {
						buttonX[i].Visible = true;
						buttonX[i].Pos = vec;
						buttonX[i].PosX += incr * i;
					}
					for (int i=0;i<1;i++) {
						buttonY[i].Visible = true;
						buttonY[i].Pos = vec;
						buttonY[i].PosX += incr * (i+3);
					}
					endOfButtonsX = vec.X + incr * 4;
					break;
				
				case 4:
					buttonY[0].Visible = true;
					buttonY[0].Pos = vec;
					endOfButtonsX = vec.X + incr;
					break;
				case 6:
					buttonX[0].Visible = true;
					buttonX[0].Pos = vec;
					endOfButtonsX = vec.X + incr;
					break;
				case 7:
					for (int i = 0; i < 3; i ++)
					{
						buttonX[i].Visible = true;
						buttonX[i].Pos = vec;
						buttonX[i].PosX += incr * i;
					}
					// The fourth X is pushed 20 units further right than the even spacing.
					int kerning = 20;
					buttonX[3].Visible = true;
					buttonX[3].Pos = vec;
					buttonX[3].PosX += incr * 3;
					buttonX[3].PosX += kerning;
					endOfButtonsX = vec.X + incr * 3;
                    break;
				// Any other curBuffer, such as -1 when nothing is unlocked, leaves every prompt
				// hidden.
				default:
					break;
				
			}
			
			
		}

		/// <summary>
		/// Reset the counters
		/// </summary>
		public void Reset() {
			
			rectHeight = 0;
			currentChar = 0;
			counter = 0;
			
			activated = true;
			filledRect = false;
			
			// After comboUnlocked is raised to 1, curBuffer becomes 0, so the first entry in
			// textBuffer and its prompts are shown.
			curBuffer = comboUnlocked-1;
			comboTile.CurAnim = curBuffer;

			// Pauses the owner's scene for as long as the dialog is up; Deactivate resumes it.
			objectLayer.PauseScene(true);

			timeCounter = 0;
            comboNextCounter = 0;
			
		}
		
		/// <summary>
		/// Updates base code.
		/// </summary>
		public override void Update () {
			// Advances the dialog timers here as well as in Draw.
			HandleActive ();
			base.Update();
		}

		/// <summary>
		/// Renders the text in the drawRect.
		/// </summary>
		private void RenderText() {

			// Nothing is written until DrawOverlay has filled the overlay.
			if (!filledRect) return;
			DrawButtons();
			// Measures a sample string only for a line height at menu scale, used to center the
			// hint text against the button row.
			Vector2 mes = GameFonts.MenuSpriteFont.MeasureString("BLAH");
			mes.X*= GameFonts.MenuFontScaleVec.X;
			mes.Y*= GameFonts.MenuFontScaleVec.Y;

			float centreButton = RennoviaSettings.Display.BackBufferDimensions.Y * 0.75f;
			centreButton += (buttonX[0].ScaledDimensions.Y * 0.5f) - (mes.Y*0.5f);
						
			// currentChar is capped at the string length by HandleActive, so Substring stays in
			// range.
			workString = textBuffer[curBuffer].Substring(0,currentChar);
			
			Rectangle titleRect = sceneManager.Graphics.Viewport.TitleSafeArea;

            // The move name goes at 80% of the screen height, below the button row at 75%.
            spriteBatch.DrawString(GameFonts.TitleSpriteFont, workString, new Vector2(drawPos.X, RennoviaSettings.Display.BackBufferDimensions.Y * 0.8f), Color.White, 0.0f, Vector2.Zero, GameFonts.TitleFontScale, SpriteEffects.None, 0);
            // Moves 2, 4, 6 and 7 add a hint on the button row, starting at endOfButtonsX set by
            // DrawButtons in this same call.
            if (curBuffer == 4)
            {
                Vector2 vec = drawPos;
                vec.X = endOfButtonsX;
                vec.Y = centreButton;
                spriteBatch.DrawString(GameFonts.MenuSpriteFont, "(while blocking) ", vec, Color.White, 0.0f, Vector2.Zero, GameFonts.MenuFontScale, SpriteEffects.None, 0);
            }
            if (curBuffer == 2)
            {
                Vector2 vec = drawPos;
                vec.X = endOfButtonsX;
                vec.Y = centreButton;
                spriteBatch.DrawString(GameFonts.MenuSpriteFont, "(while running) ", vec, Color.White, 0.0f, Vector2.Zero, GameFonts.MenuFontScale, SpriteEffects.None, 0);
            }
            if (curBuffer == 6)
            {
                Vector2 vec = drawPos;
                vec.X = endOfButtonsX;
                vec.Y = centreButton;
                spriteBatch.DrawString(GameFonts.MenuSpriteFont, "(while blocking)", vec, Color.White, 0.0f, Vector2.Zero, GameFonts.MenuFontScale, SpriteEffects.None, 0);
            }
            if (curBuffer == 7)
            {
                Vector2 vec = drawPos;
                vec.X = endOfButtonsX;
                vec.Y = centreButton;
                spriteBatch.DrawString(GameFonts.MenuSpriteFont, "(    while blocking )", vec, Color.White, 0.0f, Vector2.Zero, GameFonts.MenuFontScale, SpriteEffects.None, 0);
            }

		}


	

		/// <summary>
		/// Load the specified combo level.
		/// </summary>
		/// <param name="comboLevel">Number of combos already unlocked.</param>
		public void Load(int comboLevel) {
			
			// Sets the level without showing the dialog, and clears any points toward the next
			// unlock.
			comboUnlocked = comboLevel;
            comboNextCounter = 0;
			
		}

		/// <summary>
		/// Add a certain amount of custom points.
		/// </summary>
		/// <param name="val">Amount to add</param>
		public void AddCombo(float val) {
			
            // Points are added before the level check, so they still build up after every move is
            // unlocked.
            comboNextCounter += val;
			
			// With all eight thresholds used (indices 0 to 7), nothing more can unlock.
			if(comboUnlocked>7)
				return;

            // The check is strictly greater: at level 0, exactly 4 points do not unlock, 4.5 do.
            if (comboNextCounter > comboUnlocking[ComboUnlocked])
            {
				SoundEngine.PlaySound("newmove");
				this.comboUnlocked++;
				// Reset shows the dialog for the move just unlocked and sets the points back to 0.
				Reset();

			}


		}

		/// <summary>
		///  Deactivate the screen
		/// </summary>
		public void Deactivate() {
			
			activated = false;
			// Undoes the pause set by Reset and hides every tile this dialog owns.
			objectLayer.PauseScene(false);

			for (int i = 0; i < 3; i++)
			{
				blood[i].Visible = false;
			}
			
			DisableButtons();
			comboTile.Visible = false;
			newMoveTile.Visible = false;
			charBehind.Visible = false;
		}

		#endregion

		#region Drawing Methods

		/// <summary>
		/// Draw a line of characters for each character
		/// </summary>
		/// <param name="text">Text to draw</param>
		/// <param name="val">Value to draw with it</param>
		/// <param name="pos">Position features drawn</param>
		protected void CharText(string text, float[] val, Vector2 pos) {
			
			// val needs an entry for every hero. Because pos is changed in place, the offsets add
			// up: hero 0 at +0, hero 1 at +384, hero 2 at +1152.
			for (int j = 0; j < objectLayer.Heroes.Count; j++)
            {
                
                pos.X += j * 384;

				spriteBatch.DrawString(GameFonts.MenuSpriteFont,
				                       text,
				                       pos, 
				                       Color.White);
				
                Vector2 vec = pos;
                vec.X += 256;
				// The value is cast to int, so 2.9 shows as " x 2".
				spriteBatch.DrawString(GameFonts.MenuSpriteFont,
						               " x "+((int)val[j]),
				                       vec, 
				                       Color.White);
				
				
			}
			
		}


        /// <summary>
        /// Draw the overlay
        /// </summary>
        protected void DrawOverlay()
        {

            if (!filledRect)
            {


                // Grows by ten units per unit of the owner's TimeDelta until it reaches maxFill.
                rectHeight += objectLayer.TimeDelta * 10f; 

                // Example for a 720-pixel-high buffer: maxFill is 288 and maxFill/4 is 72 with
                // integer division, so the blood tiles appear at heights 72, 144 and 216.
                int maxFill = (int)(RennoviaSettings.Display.BackBufferDimensions.Y * 0.4);

                for (int i = 0; i < 3; i++)
                {

                    if (rectHeight >= (i + 1) * (maxFill / 4))
                    {
                        blood[i].Visible = true;
                    }
                }

                // Once past the cap, the level-up art appears, the height is clamped and
                // filledRect lets RenderText start.
                if (rectHeight > maxFill)
                {
                    comboTile.Visible = true;
                    newMoveTile.Visible = true;
                    rectHeight = maxFill;
                    filledRect = true;
                }

                drawRect.Height = (int)rectHeight;
            }
        }

		#endregion

		#region Events Handling
		
		/// <summary>
		/// Handles the screen in its rendering.
		/// </summary>
		public void HandleActive() {

			if (!activated)
				return;

			timeCounter += timeDelta;
			
			// Ends the dialog once it has run for longer than duration, whatever typing is left.
			if (timeCounter > duration) {
				
				//Stop displaying
				Deactivate();
				return;

			}
							
			// Types five characters per unit of the owner's TimeDelta; for "Slam\n" (5 characters)
			// the whole string shows once counter reaches 5.
			counter += objectLayer.TimeDelta * 5f;
			currentChar = (int)counter;
			
			// Keeps currentChar within the string so the Substring in RenderText does not throw.
			if (currentChar > textBuffer[curBuffer].Length)
				currentChar = textBuffer[curBuffer].Length;
			
			
		}
		
		/// <summary>
		/// Draws the overlay, the move name and its button prompts while active.
		/// </summary>
		public override void Draw() {

			// This call can deactivate the dialog, which is why activated is checked again right
			// after it.
			HandleActive();
            
            if (!activated) return;

			// Immediate mode draws in call order, so text drawn by RenderText lands on top of
			// anything drawn before it in this batch.
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            DrawOverlay();

            RenderText();

			spriteBatch.End();
		}

        /// <summary>
        /// Gets the number of combo levels we have
        /// </summary>
        public int ComboUnlocked
        {
            get { return comboUnlocked; }
        }

		#endregion
		
	}
}
