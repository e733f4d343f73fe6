/*
 * Shows high-score tables in two modes: a browse list, where the player picks a game type and a
 * stage, and a new-entry mode, where each hero whose score qualifies types a three-letter name.
 * The constructor reads the shared HighScoreSystem, lays out header text inside the title-safe
 * area and, in entry mode, starts CheckForNewHighScore. Update sends input to the stage row, the
 * game-type row or the name editor. Render draws the title, then either the selectors or the
 * player header, then the chosen table. A finished name triggers an asynchronous storage request
 * whose callback saves, flashes the row for four seconds, then checks the next hero or advances
 * the stage.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using Rennovia;


namespace Parasitus {
    public class HighScoreScreen : MenuScreen {

        private string sScreenTitle = "High Scores";
        private const string sGameType = "By Game Type:";
        private const string sByStage = "By Stage:";
        /// <summary>
        /// Number of stage names visible at once on the "By Stage" row; paging in updateStageSelect
        /// keeps iStartIdx..iStartIdx+3 on screen.
        /// </summary>
        private const int iNumStagesPerPage = 4;

		const int maxNameChars = 3;
        /// <summary>
        /// Milliseconds the saved entry flashes before CheckForNewHighScore runs again.
        /// </summary>
        const float fFlashTime = 4000;

		private HighScoreSystem hss;
        private HSScreenMode screenMode;

        /// <summary>
        /// Selector row with focus in list mode: 0 is the game-type row, 1 is the stage row.
        /// </summary>
        private int iMenuRow = 1;

        private Vector2 titleMetrics;
        private Vector2 titlePosition;
        private Vector2 gameTypeMetrics;
        private Vector2 gameTypePosition;
        private Vector2 byStageMetrics;
        private Vector2 byStagePosition;
        private Rectangle safeRegion;   

		private string[] gameTypes;
		private float[] gameTypeWidths;
		private int iSelectedGameType;

		private List<float> scoreStagesWidths;
        private int selectedScoreStage;
        /// <summary>
        /// First stage index shown on the current page of the stage row.
        /// </summary>
        private int iStartIdx;
        private int iSelectedStage;

		/// <summary>
		/// One flag per hero slot, so each hero's score is tested only once across repeated
		/// CheckForNewHighScore calls.
		/// </summary>
		private bool[] bScoresChecked;


		private int iEditingPlayerIndex;
		private int iEditingScoreIndex;
		/// <summary>
		/// Index into aEditChars of the letter currently offered; Up/Down cycle it.
		/// </summary>
		private int iEditingCharIndex;
		/// <summary>
		/// Count of letters already placed in aEditNameChars, from 0 up to maxNameChars.
		/// </summary>
		private int iEditingCharPos;
		private char[] aEditChars = {'A','B','C','D','E','F','G','H','I','J','K','L','M','N','O','P','Q','R','S','T','U','V','W','X','Y','Z'};
        private char[] aEditNameChars;
        /// <summary>
        /// 0 while a name is being typed, 1 after the save callback, while the new row flashes.
        /// </summary>
        private int iEditMode;
        private float fFinisingCooldown;

        /// <summary>
        /// Holds the object layer's EnableTitles value so it can be restored when the list is
        /// closed on the main menu.
        /// </summary>
        private bool bBakupEnableTitles;

        public HighScoreScreen(Parasitus game, bool CanCloseMenu, MenuScreen parent,HSScreenMode mode,int iPlayerIndex ) : base( game,parent) {
            canCloseMenu = CanCloseMenu;
            screenMode = mode;
            
			bScoresChecked = new bool[2];            
            aEditNameChars = new char[maxNameChars];

		    hss = game.GameScreen.HighScoreSystem;
			hss.CheckLoadTables();
            // On the main menu the title display is switched off while this screen is up; Update
            // puts the stored value back on exit.
            if( game.GameScreen.CurrentStage.Name == "MainMenu" ) {
                bBakupEnableTitles = game.GameScreen.ObjectLayer.EnableTitles;
                game.GameScreen.ObjectLayer.EnableTitles = false;
            }
			
            if (mode == HSScreenMode.HIGH_SCORE_LIST) {
                sScreenTitle = "High Scores";
            } else {                
                sScreenTitle= "New High Score";

                // In entry mode the selectors are preset to the current stage and to 1P or 2P, so
                // RenderHighScores shows the table the new score goes into.
                iSelectedStage = hss.GetCurrentStageIndex();
                iSelectedGameType = game.GameScreen.Is2PlayerGame ? 1:0;			
            }

            safeRegion = game.GraphicsDevice.Viewport.TitleSafeArea;
            float fViewCenter = safeRegion.Width/2;
			
			titleMetrics = GameFonts.TitleSpriteFont.MeasureString(sScreenTitle);
			titleMetrics.X *= GameFonts.TitleFontScaleVec.X;
			titleMetrics.Y *= GameFonts.TitleFontScaleVec.Y;
			titlePosition.Y = safeRegion.Y + safeRegion.Height*0.1f;
			// Centers the title, e.g. a 1280-wide safe area and a 400-wide scaled title give X =
			// safeRegion.X + 640 - 200.
			titlePosition.X = safeRegion.X+fViewCenter - titleMetrics.X/2;
			
			gameTypeMetrics = GameFonts.MenuSpriteFont.MeasureString(sGameType);
			gameTypeMetrics.X *= GameFonts.MenuFontScaleVec.X;
			gameTypeMetrics.Y *= GameFonts.MenuFontScaleVec.Y;
			gameTypePosition.Y = safeRegion.Y + safeRegion.Height*0.2f;
			gameTypePosition.X = safeRegion.X + fViewCenter - gameTypeMetrics.X/2;
			
			byStageMetrics = GameFonts.MenuSpriteFont.MeasureString(sByStage);
			byStageMetrics.X *= GameFonts.MenuFontScaleVec.X;
			byStageMetrics.Y *= GameFonts.MenuFontScaleVec.Y;
			byStagePosition.Y = safeRegion.Y + safeRegion.Height*0.25f;
			byStagePosition.X = safeRegion.X + fViewCenter - byStageMetrics.X/2;

			gameTypes = new string[2];
			gameTypeWidths = new float[2];
			gameTypes[0] = "1P GAME";
			gameTypes[1] = "2P GAME";
			// Option widths are measured once here and reused each frame to center the game-type
			// row.
			gameTypeWidths[0] = GameFonts.MenuSpriteFont.MeasureString(gameTypes[0]).X*GameFonts.MenuFontScale;
			gameTypeWidths[1] = GameFonts.MenuSpriteFont.MeasureString(gameTypes[1]).X*GameFonts.MenuFontScale;
                        

			InputHelper.InputTime = 30;

			scoreStagesWidths = new List<float>();
			// Measures every stage name once, and records the index whose name matches the running
			// stage.
			for(int i=0;i<hss.scoreStages.Count;i++) {
                if( game.GameScreen.CurrentStage.Name == hss.scoreStages[i] ) {
                    selectedScoreStage = i;
                }
				scoreStagesWidths.Add( GameFonts.MenuSpriteFont.MeasureString(hss.scoreStages[i]).X*GameFonts.MenuFontScale);
			}

			if(screenMode == HSScreenMode.NEW_HIGH_SCORE) {
				// Entry mode goes straight into the first qualifying hero, or, if none qualifies,
				// on to the next stage.
				CheckForNewHighScore();
			}
		}

        protected override void OnSelectEntry(int entryIndex) {

        }

		/// <summary>
		/// Walks the heroes in order and stops at the first unchecked one whose score qualifies,
		/// setting up the editor for it; when no hero is left to handle, it advances the game with
		/// SetNextStage.
		/// </summary>
		void CheckForNewHighScore() {			
			for( int i=0; i<game.GameScreen.ObjectLayer.Heroes.Count; i++) {
				if(bScoresChecked[i]==false) {
					bScoresChecked[i] = true;
					// update high scores using the heroes scores...
					BasicHero hero = (BasicHero)game.GameScreen.ObjectLayer.Heroes[i].Character;
					int lScore = hero.Score;

					// A positive result is taken as a one-based row in the table, so 1 becomes
					// scores index 0; zero or less means the score does not qualify.
					int iScoreIndex = game.GameScreen.HighScoreSystem.CheckHighScore(lScore);
					if(iScoreIndex>0) {                        
						iEditingCharPos = 0;
						iEditingPlayerIndex = i;
						iEditingScoreIndex = iScoreIndex-1;
                        for(int j=0;j<maxNameChars;j++) {
                            aEditNameChars[j] = ' ';
                        }
						// insert high score blank...
						int iTableIndex = hss.GetCurrentStageTableIndex();
						// Inserts the score into the current stage's table with no name yet; the
						// name is written into the row at iEditingScoreIndex once three letters
						// are entered.
						hss.scoreTables[iTableIndex].InsertScore(lScore);
						
                        iEditMode = 0;
						// Returning here leaves later heroes unchecked until this entry is saved
						// and its flash cooldown ends.
						return;
					}
				}
			}
            game.GameScreen.SetNextStage();
		}

        public override GameState Update(GameTime gameTime) {

            if( screenMode == HSScreenMode.HIGH_SCORE_LIST ) {
                // Cancel or Exit closes the list from either row; otherwise the row with focus
                // takes the input.
                if (game.GameScreen.ScreenControls["Cancel",true] || game.GameScreen.ScreenControls["Exit",true]) {
                    if( game.GameScreen.CurrentStage.Name == "MainMenu" ) {
                        game.GameScreen.ObjectLayer.EnableTitles = bBakupEnableTitles;
                    }
                    ExitMenu();
                }else if (iMenuRow == 1) {
					updateStageSelect(gameTime);
                } else if(iMenuRow==0){
					updateGameTypeSelect(gameTime);
                }
            } else {
				// In entry mode the selectors are not used; input goes only to the name editor.
				updateNewHighScore(gameTime);
			}
            return base.Update(gameTime);
        }

		private void updateStageSelect(GameTime gameTime) {
			// Input is ignored until total game time passes DelayTime, and while DelayTime is not
			// positive.
			if ((gameTime.TotalGameTime.TotalMilliseconds > DelayTime) && (DelayTime > 0)) {
                // Last visible index on the current page, e.g. iStartIdx 0 gives 3.
                int iEndIdx = iStartIdx+iNumStagesPerPage-1;
				
				if (game.GameScreen.ScreenControls["Left",false]) {
					iSelectedStage--;
                    // Moving left past the first visible stage scrolls the page back by one.
                    if(iSelectedStage<iStartIdx) {
                        iStartIdx--;
                    }
                    // Wrapping from the first stage jumps to the last page, e.g. with 6 stages the
                    // selection becomes 5 and the page starts at 2.
                    if (iSelectedStage < 0) {
                        iSelectedStage = hss.scoreStages.Count - 1;
                        iStartIdx = hss.scoreStages.Count-iNumStagesPerPage;
                    }
                    // update the stage in the background
                    updateBackgroundStage();
				}
				if (game.GameScreen.ScreenControls["Right",false]) {
					iSelectedStage++;
                    // Moving right past the last visible stage scrolls by one, e.g. from 3 to 4
                    // with a page of 0..3 makes the page 1..4.
                    if (iSelectedStage > iEndIdx) {
                        iStartIdx++;
                    }
                    // Wrapping past the last stage returns to the first page.
                    if (iSelectedStage >= hss.scoreStages.Count) {
                        iSelectedStage = 0; 
                        iStartIdx = 0;
                    }
                    // update the stage in the background
                    updateBackgroundStage();
				}

				if (game.GameScreen.ScreenControls["Up",false]) {
					// With only two rows, Up and Down both just toggle between row 0 and row 1.
					iMenuRow--;
					if (iMenuRow < 0) {
						iMenuRow = 1;
                    }   
				}
				
				if (game.GameScreen.ScreenControls["Down",false]) {
					iMenuRow++;
                    if (iMenuRow > 1) {
                        iMenuRow = 0;
                    }
				}

				if (game.GameScreen.ScreenControls["Confirm",false]) {				
				}
			}
		}

        private void updateBackgroundStage() {
            // only update the stage selector if its the main menu
            if (game.GameScreen.CurrentStage.Name == "MainMenu") {
                // MapNameList is indexed with the same value used for scoreStages, so the two
                // lists are expected to be in the same order.
                string levelName = game.GameScreen.CurrentStage.MapNameList[iSelectedStage];
                Map map = game.GameScreen.ObjectLayer.FindMap(levelName);
                if (map != null) {
                    // The background only scrolls when the map is loaded, using that level's spawn
                    // cell as the target.
                    Vector2 debugCell = game.GameScreen.CurrentStage.GetLevelSpawn(levelName);
                    game.GameScreen.SetMenuBackgroundScroll(levelName, debugCell, 500);
                }
            }
        }

		/// <summary>
		/// Same gating and row toggling as updateStageSelect, but Left/Right cycle the two game
		/// types with wrap-around.
		/// </summary>
		private void updateGameTypeSelect(GameTime gameTime) {					
			if ((gameTime.TotalGameTime.TotalMilliseconds > DelayTime) && (DelayTime > 0)) {
				if (game.GameScreen.ScreenControls["Left",false]) {
					iSelectedGameType--;
                    if (iSelectedGameType < 0) {
                        iSelectedGameType = gameTypes.Length - 1;
                    }
				}
				if (game.GameScreen.ScreenControls["Right",false]) {
					iSelectedGameType++;
                    if (iSelectedGameType >= gameTypes.Length) {
                        iSelectedGameType = 0;
                    }
				}

				if (game.GameScreen.ScreenControls["Up",false]) {
					iMenuRow--;
                    if (iMenuRow < 0) {
                        iMenuRow = 1;
                    }
				}
				if (game.GameScreen.ScreenControls["Down",false]) {
					iMenuRow++;
                    if (iMenuRow > 1) {
                        iMenuRow = 0;
                    }
				}

				if (game.GameScreen.ScreenControls["Confirm",false]) {
				}

			}
		}

        private void updateNewHighScore(GameTime gameTime) {     
            if(iEditMode==0) {
		        if ((gameTime.TotalGameTime.TotalMilliseconds > DelayTime) && (DelayTime > 0)) {
                    // Only the hero whose score is being entered can type; player 2 uses its own
                    // menu controls.
                    GameControls controls = (iEditingPlayerIndex==0) ? game.GameScreen.Player1MenuControls : game.GameScreen.Player2MenuControls;
                    if (controls["Up",false]) {
				        // Up from 'A' (index 0) wraps to 'Z' (index 25); Down from 'Z' wraps to
				        // 'A'.
				        iEditingCharIndex--;
				        if (iEditingCharIndex < 0) {
					        iEditingCharIndex = aEditChars.Length-1;
				        }
			        }
			        if (controls["Down",false]) {
				        iEditingCharIndex++;
				        if (iEditingCharIndex >= aEditChars.Length) {
					        iEditingCharIndex = 0;
				        }
			        }
			        // Confirm places the offered letter at the next position; the position guard
			        // also stops further input once all three letters are in, while the save is
			        // pending.
			        if (iEditingCharPos < maxNameChars && controls["Confirm",false]) {				
				        aEditNameChars[iEditingCharPos] = aEditChars[iEditingCharIndex];
				        iEditingCharPos++;
				        if(iEditingCharPos==maxNameChars) {				
					        // at end of name typical....
							
					        int iTableIndex = hss.GetCurrentStageTableIndex();
					        // The entry is copied out, its name rebuilt, then stored back at the
					        // same index; if HighScore is a struct, changing the copy alone would
					        // not change the table.
					        HighScoreTable.HighScore hs = hss.scoreTables[iTableIndex].scores[iEditingScoreIndex];
					        hs.Player = "";
					        for( int j=0; j<iEditingCharPos; j++) {
						        hs.Player+=aEditNameChars[j].ToString();
					        }
					        hss.scoreTables[iTableIndex].scores[iEditingScoreIndex] = hs;

					        // Saving waits for a storage device; until saveHighScoreEntry runs,
					        // the editor stays in mode 0 with every letter placed.
					        game.RequestStorageDeviceAsync( new StorageReadyCallback(saveHighScoreEntry), true );
				        }
			        }
                    // Cancel blanks the current slot and steps back one position, clamped at 0.
                    if (iEditingCharPos < maxNameChars && controls["Cancel",false]) {				
                        aEditNameChars[iEditingCharPos]=' ';
				        iEditingCharPos--;
				        if( iEditingCharPos<0) {					
					        iEditingCharPos = 0;
				        }
			        }
		        }
            } else {
                // Counts down the flash time after a save; when it runs out the next hero is
                // checked, or the stage advances.
                fFinisingCooldown-=gameTime.ElapsedGameTime.Milliseconds;
                if(fFinisingCooldown<=0.0f) {
                    CheckForNewHighScore();
                }
            }
        }

        /// <summary>
        /// Storage callback: it writes all tables to the container and then starts the four-second
        /// flash, so the next hero is only considered after a save.
        /// </summary>
        public void saveHighScoreEntry(StorageContainer container) {
            hss.Save(container);			
            iEditMode = 1;
            fFinisingCooldown = fFlashTime;			
        }

        public override void Shutdown() {
            game.GameScreen.StopCurrentMusic();
            base.Shutdown();
        }

        public override void Render(GameTime gameTime) {
            // With no parent screen this screen owns the sprite batch, so it begins and ends the
            // batch itself.
            if (parent == null) {
                game.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);			
            }

            DrawDarkOverlay();
            base.Render(gameTime);
			// Screen text is only drawn while no overlay is set.
			if(overlay==null) {
				RenderMainTitleText(gameTime);
				if(screenMode==HSScreenMode.HIGH_SCORE_LIST) {
					renderGameTypeOptions(gameTime);
					renderScoreStages(gameTime);
				} else {
					RenderEditScoreHeader(gameTime);
				}
				RenderHighScores(gameTime);
			}

			if(parent==null) {
				game.SpriteBatch.End();
			}
        }

		private void renderGameTypeOptions(GameTime gameTime) {
			Vector2 vOrigin = Vector2.Zero;
			
            // gameTypePosition.X is recomputed each frame because drawing advances it along the
            // row.
            float fWidthHalf = safeRegion.Width / 2;
			float iSpacing = 75*GameFonts.MenuFontScale;

			// Row width is the label plus, for each option, one gap and its width; half of that is
			// taken off the center so the whole row is centered.
			float iTotalWidth = gameTypeMetrics.X;			
			for(int i=0;i<gameTypes.Length;i++) {
				iTotalWidth+=(iSpacing+gameTypeWidths[i]);
			}

			gameTypePosition.X = safeRegion.X + fWidthHalf - iTotalWidth*0.5f;
			
			
			Vector2 shadowPosition = gameTypePosition;
			shadowPosition.X-=2;
			shadowPosition.Y+=2;
			game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, sGameType, shadowPosition, Color.DarkRed, 0.0f, vOrigin, GameFonts.MenuFontScale, SpriteEffects.None, 0);
			game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, sGameType, gameTypePosition, Color.White, 0.0f, vOrigin, GameFonts.MenuFontScale, SpriteEffects.None, 0);		
			gameTypePosition.X+=iSpacing+gameTypeMetrics.X;
					
			// sin(time*3)+1 runs from 0 to 2, so the focused option's scale grows by up to 0.1.
			float fIntensity = (float)Math.Sin(time * 3) + 1.0f;
			float fScale = 1.0f;
			for (int i=0; i < gameTypes.Length; i++) {
				fScale = GameFonts.MenuFontScale;
				Color color;
                if ( i == iSelectedGameType ) {
					color = Color.Red;
					if(iMenuRow==0) {
						fScale = GameFonts.MenuFontScale + fIntensity * 0.05f;
					}
				} else {
					color = Color.White;
				}
                game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, gameTypes[i], gameTypePosition, color, 0.0f, vOrigin, fScale, SpriteEffects.None, 0);		
				gameTypePosition.X+=iSpacing+gameTypeWidths[i];
			}					
		}

        public void renderScoreStages(GameTime gameTime) {
            Vector2 vOrigin = Vector2.Zero;

            // Left edge is reset each frame to 5% of the safe width, since the draw below moves
            // byStagePosition.X to the right.
            byStagePosition.X = safeRegion.X + safeRegion.Width*0.05f;
			
			Vector2 shadowPosition = byStagePosition;
			shadowPosition.X-=2;
			shadowPosition.Y+=2;
			game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, sByStage, shadowPosition, Color.DarkRed, 0.0f, vOrigin, GameFonts.MenuFontScale, SpriteEffects.None, 0);
			game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, sByStage, byStagePosition, Color.White, 0.0f, vOrigin, GameFonts.MenuFontScale, SpriteEffects.None, 0);		
			byStagePosition.X+=byStageMetrics.X+25*GameFonts.MenuFontScale;
            
            int iEndIdx = iStartIdx + iNumStagesPerPage - 1;

			// Draw each menu entry in turn.
			float fTotalWidth=0;
			for (int i=0; i < hss.scoreStages.Count; i++) {
                
				fTotalWidth+=scoreStagesWidths[i];
			}
			
			Vector2 vPos = Vector2.Zero;
            vPos.Y = byStagePosition.Y;
			vPos.X = byStagePosition.X;
			float fViewBorderX = safeRegion.Width - byStageMetrics.X; 
			// Splits the space left after the label and the names into three equal gaps.
			float fSpacing = ((fViewBorderX-fTotalWidth)/3);
			
			float fIntensity = (float)Math.Sin(time * 3) + 1.0f;
			float fScale = 1.0f;
			// Only the current page, iStartIdx through iEndIdx, is drawn.
			for (int i=iStartIdx; i <= iEndIdx; i++) {
                
				fScale = GameFonts.MenuFontScale;
				Color color;
                if ( i == iSelectedStage ) {
					color = Color.Red;
					if(iMenuRow==1) {
						fScale = GameFonts.MenuFontScale + fIntensity * 0.05f;
					}
				} else {
					color = Color.White;
				}
				game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, hss.scoreStages[i], vPos, color, 0.0f, vOrigin, fScale, SpriteEffects.None, 0);		
				vPos.X+=(fSpacing+scoreStagesWidths[i]);
			}
		}

		/// <summary>
		/// Draws the title one character at a time with a dark red shadow 2 pixels left and down;
		/// each character's X is the measured width of the prefix up to it, scaled by the title
		/// font scale.
		/// </summary>
		private void RenderMainTitleText(GameTime gameTime) {
			Vector2 vOrigin = Vector2.Zero;
			Vector2 position=titlePosition;
			position.Y = titlePosition.Y;
			position.X = titlePosition.X;		
			Vector2 vDrawPos=Vector2.Zero;
			float fXPos = 0;

			Color col = Color.White;
			Color shadowCol = Color.DarkRed;
			float fFontScale = GameFonts.TitleFontScale;
			
			for( int i=0; i<sScreenTitle.Length; i++) {
				
				col.A = 255;
				shadowCol.A = col.A;
				position.X = titlePosition.X + fXPos;
				vDrawPos.X = position.X-2;
				vDrawPos.Y = position.Y + 2;
				game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, sScreenTitle[i].ToString(), vDrawPos, shadowCol, 0.0f, vOrigin, fFontScale, SpriteEffects.None, 0);			
				game.SpriteBatch.DrawString(GameFonts.TitleSpriteFont, sScreenTitle[i].ToString(), position, col, 0.0f, vOrigin, fFontScale, SpriteEffects.None, 0);			
				
				Vector2 measure = GameFonts.TitleSpriteFont.MeasureString(sScreenTitle.Substring(0,i+1));		
				fXPos = measure.X*fFontScale;
			}

		}


		/// <summary>
		/// Centers "Player N" at a quarter of the safe height in entry mode, with N one-based, e.g.
		/// index 1 shows "Player 2".
		/// </summary>
		private void RenderEditScoreHeader(GameTime gameTime) {
			string str1 = String.Format("Player {0}",iEditingPlayerIndex+1);
			Vector2 measure = GameFonts.MenuSpriteFont.MeasureString(str1);
			measure.X*=GameFonts.MenuFontScaleVec.X;
			measure.Y*=GameFonts.MenuFontScaleVec.Y;
			
			Vector2 pos=Vector2.Zero;
            Vector2 position = Vector2.Zero;
            position.X = safeRegion.X + safeRegion.Width*0.5f - measure.X*0.5f;
			position.Y = safeRegion.Y + safeRegion.Height*0.25f;

			Vector2 shadowPosition = Vector2.Zero;
			shadowPosition.X = position.X-2;
			shadowPosition.Y = position.Y+2;
			game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, str1, shadowPosition, Color.DarkRed, 0.0f, pos, GameFonts.MenuFontScale, SpriteEffects.None, 0);
			game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, str1, position, Color.White, 0.0f, pos, GameFonts.MenuFontScale, SpriteEffects.None, 0);

		}

        /// <summary>
        /// Picks the table whose stage name and multiplayer flag match the selected stage and game
        /// type; if several match, the last one is used, and nothing is drawn when none does.
        /// </summary>
        public void RenderHighScores(GameTime gameTime) {
			
            HighScoreTable t = null;
			for(int i =0;i<hss.scoreTables.Count;i++) {
				if(hss.scoreTables[i].stageName == hss.scoreStages[iSelectedStage ] && hss.scoreTables[i].isMultiPlayer == (iSelectedGameType==1)) {
					t = hss.scoreTables[i];
				}
			}

			if(t!=null) {
                // The name column starts 15% of the safe width left of center and the score column
                // ends 15% right of it, e.g. a 1000 width gives X+350 and X+650.
                float fViewCenter = safeRegion.Width*0.3f;
                float newX = safeRegion.X + safeRegion.Width*0.5f - fViewCenter * 0.5f; ;
				
				Vector2 pos = Vector2.Zero;
				Vector2 position = Vector2.Zero;
				position.X=newX;
                position.Y = safeRegion.Y + safeRegion.Height*0.35f;
				Vector2 shadowPosition = Vector2.Zero;
				shadowPosition.X = position.X-2;
				shadowPosition.Y = position.Y+2;
				game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, "Player", shadowPosition, Color.DarkRed, 0.0f, pos, GameFonts.MenuFontScale, SpriteEffects.None, 0);
				game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, "Player", position, Color.White, 0.0f, pos, GameFonts.MenuFontScale, SpriteEffects.None, 0);		

				// Rows start two text heights below the header and are one "By Stage:" text height
				// apart.
				position.Y+=byStageMetrics.Y*2;
				Color col = Color.White;
				// Alpha for the flashing saved row, from |sin(time*5)|*255, between 0 and 255.
				float fFlash = (float)(Math.Abs(Math.Sin(time * 5)) * 255.0f);
				for (int i = 0; i < t.scores.Count; i++) {
					
					// The row being edited shows the placed letters in red side by side, then the
					// offered letter pulsing after them.
					if((screenMode==HSScreenMode.NEW_HIGH_SCORE) && (iEditingScoreIndex == i) && (iEditMode==0)) {
						float xx= position.X;
						float fIntensity = (float)Math.Sin(time * 3) + 1.0f;
						float fScale = GameFonts.MenuFontScale + fIntensity * 0.05f;
						Vector2 measure = Vector2.Zero;
						string str = "";
						for( int j=0; j<iEditingCharPos; j++) {							
							str = aEditNameChars[j].ToString();
							measure = GameFonts.MenuSpriteFont.MeasureString(str);
							measure.X *= GameFonts.MenuFontScaleVec.X;
							measure.Y *= GameFonts.MenuFontScaleVec.Y;
							game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, str, position, Color.Red, 0.0f, pos, GameFonts.MenuFontScale, SpriteEffects.None, 0);
							position.X+=measure.X;
						}
						
						str = aEditChars[iEditingCharIndex].ToString();
						game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, str, position, Color.Red, 0.0f, pos,fScale, SpriteEffects.None, 0);
						// Restores the column X, which the letter loop moved right.
						position.X = xx;
					} else {
						// After saving, the new entry's name flashes in red; every other row is
						// white.
						if((screenMode==HSScreenMode.NEW_HIGH_SCORE) && (iEditingScoreIndex == i) && (iEditMode==1)) {
							col = Color.Red;
							col.A=(byte)fFlash;
						} else {
							col = Color.White;							
						}
                        game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, t.scores[i].Player, position, col, 0.0f, pos, GameFonts.MenuFontScale, SpriteEffects.None, 0);
					}	
					position.Y += byStageMetrics.Y;
				}

				float newX2 = safeRegion.X + safeRegion.Width*0.5f + fViewCenter * 0.5f;
				position.X = newX2 - GameFonts.MenuSpriteFont.MeasureString("Score").X*GameFonts.MenuFontScale;
                position.Y = safeRegion.Y + safeRegion.Height*0.35f;
				shadowPosition.X = position.X-2;
				shadowPosition.Y = position.Y+2;
				game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, "Score", shadowPosition, Color.DarkRed, 0.0f, pos, GameFonts.MenuFontScale, SpriteEffects.None, 0);
				game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, "Score", position, Color.White, 0.0f, pos, GameFonts.MenuFontScale, SpriteEffects.None, 0);		
				position.Y+=byStageMetrics.Y*2;
				for (int i = 0; i < t.scores.Count; i++) {
					col = Color.White;
					
					int lScore = t.scores[i].Score;
		            string scoreString = lScore.ToString();
					// Each score is right-aligned to newX2 by subtracting its own measured width.
					position.X = newX2 - GameFonts.MenuSpriteFont.MeasureString(scoreString).X*GameFonts.MenuFontScale;
					// The new entry's score is red while typing, and flashes like the name after
					// the save.
					if((screenMode==HSScreenMode.NEW_HIGH_SCORE) && (iEditingScoreIndex == i)) {
						col = Color.Red;
						if(iEditMode==1) {
							col.A=(byte)fFlash;
						}
					}
                    game.SpriteBatch.DrawString(GameFonts.MenuSpriteFont, scoreString, position, col, 0.0f, pos, GameFonts.MenuFontScale, SpriteEffects.None, 0);
					position.Y+=byStageMetrics.Y;
				}
			}
        }

    }
}
