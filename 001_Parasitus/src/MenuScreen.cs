/*
 * Abstract base for list menus: it holds the entry strings and selected index, reads Up, Down,
 * Confirm and Cancel/Exit from the game screen's controls, and hands the confirmed index to a
 * subclass's OnSelectEntry. A menu may host one child screen in the inherited overlay; while it
 * exists, input and entry drawing are suspended, and a child menu closes through ExitMenu, which
 * asks its parent to shut it down. Input is ignored until the first Render marks the screen ready.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Rennovia;

namespace Parasitus
{
    public abstract class MenuScreen : Screen
    {
        /// <summary>
        /// Left x of the entries: 100, or the title-safe area's left edge if that lies further
        /// right.
        /// </summary>
        private float _leftBorder = 100;
        protected List<string> _menuEntries = new List<string>();

        protected SpriteFont _menuSpriteFont;        
        protected Vector2 _position = Vector2.Zero;
        protected int _selectedEntry = 0;   
        /// <summary>
        /// Total game seconds at the last Update; drives the selected entry's pulse.
        /// </summary>
        protected double time;
        public bool canCloseMenu = true;
        /// <summary>
        /// The menu hosting this one as its overlay, or null for a top-level menu.
        /// </summary>
        protected MenuScreen parent;
        /// <summary>
        /// Set 500 ms ahead each time the menu regains focus; read through DelayTime.
        /// </summary>
        private double delayTime = 0;
        public double DelayTime
        {
            get { return delayTime; }
        }

        protected IList<string> MenuEntries
        {
            get { return _menuEntries; }
        }
        
        public float LeftBorder
        {
            get { return _leftBorder; }
            set { _leftBorder = value; }
        }

        protected bool drawOverlay;
        /// <summary>
        /// False while a child overlay is open; its change back to true marks the menu regaining
        /// focus.
        /// </summary>
        private bool focused = false;

        public MenuScreen(Parasitus game, MenuScreen myParent): base(game)
        {
            var tempViewport = game.GraphicsDevice.Viewport;
            if (tempViewport.TitleSafeArea.X > _leftBorder)
            {
                _leftBorder = game.GraphicsDevice.Viewport.TitleSafeArea.X;
            }

            _menuSpriteFont = GameFonts.MenuSpriteFont;
            CalculatePosition();

            isReady = false;
            drawOverlay = false;

            parent = myParent;
        }

        /// <summary>
        /// A child menu is closed by its parent; a top-level menu closes through the game screen
        /// only when canCloseMenu allows it.
        /// </summary>
        public void ExitMenu()
        {
            if (parent != null)
            {
                parent.KillChildMenu();
            }
            else
            {
                if (canCloseMenu)
                {
                    game.GameScreen.CancelMenu();
                }
            }
        }

        public void KillChildMenu()
        {
            if (overlay != null)
            {
                overlay.Shutdown();
                overlay = null;
            }
        }

        /// <summary>
        /// Any value other than GameState.None is returned from every Update in place of the normal
        /// result.
        /// </summary>
        public GameState nextState;

        public override GameState Update(GameTime gameTime)
        {
            time = gameTime.TotalGameTime.TotalSeconds;

            // Render sets isReady, so nothing is processed before the menu has been drawn once.
            if (!isReady)
                return GameState.None;

            if (overlay == null)
            {
                if (!focused)
                {
                    focused = true;                    
                    delayTime = gameTime.TotalGameTime.TotalMilliseconds + 500;
                }

                CheckInput();
            }
            else
            {
                if (focused)
                {
                    focused = false;
                }
            }

            if (nextState != GameState.None)
                return nextState;
            else
                return base.Update(gameTime);
        }


        protected abstract void OnSelectEntry(int entryIndex);

        protected virtual void CheckInput()
        {            
            if (game.GameScreen.ScreenControls["Up"])
            {
                _selectedEntry--;
                // Selection wraps: Up from the first entry goes to the last, Down from the last
                // goes to the first.
                if (_selectedEntry < 0)
                    _selectedEntry = _menuEntries.Count - 1;
                SoundEngine.PlaySound("scrollmenu");
            }

            if (game.GameScreen.ScreenControls["Down"])
            {
                _selectedEntry++;
                if (_selectedEntry >= _menuEntries.Count)
                    _selectedEntry = 0;
                SoundEngine.PlaySound("scrollmenu");
            }

            if (game.GameScreen.ScreenControls["Confirm"])
            {
                // OnSelectEntry runs before the accept sound and may open an overlay that halts
                // this menu's input until it closes.
                OnSelectEntry(_selectedEntry);
                SoundEngine.PlaySound("acceptmenu");
            }
            if (game.GameScreen.ScreenControls["Cancel"] || game.GameScreen.ScreenControls["Exit"])
            {
                ExitMenu();
                SoundEngine.PlaySound("backmenu");                
            }            
        }

        /// <summary>
        /// Centres the list vertically from one text line's height times the entry count; called
        /// from this constructor, before a derived constructor adds entries, the count is 0 and the
        /// top lands at half the viewport height.
        /// </summary>
        private void CalculatePosition()
        {            
            float totalHeight = _menuSpriteFont.MeasureString("T").Y;            
            totalHeight *= _menuEntries.Count;

            _position.Y = (game.GraphicsDevice.Viewport.Height - totalHeight) / 2;
            _position.X = _leftBorder;
        }

        #region Rendering
        protected void DrawDarkOverlay()
        {

            if (!drawOverlay)
                return;

            // A 32x32 white region scaled by 64 covers a 2048x2048 square from the top-left,
            // tinted black at alpha 100 to dim the screen.
            game.SpriteBatch.Draw(MediaManager.WhiteTexture, 
                                  Vector2.Zero, 
                                  new Rectangle(0,0,32,32), 
                                  new Color(0,0,0,100),
                                  0, 
                                  Vector2.Zero, 
                                  64, 
                                  SpriteEffects.None, 
                                  0);
            
        }

        public override void Render(GameTime gameTime)
        {
            // The first draw makes the menu ready, which unlocks Update.
            isReady = true;

            if (overlay == null)
                      RenderMenuItems(gameTime);

            base.Render(gameTime);
        }


        public virtual void RenderMenuItems(GameTime gameTime)
        {
            Vector2 position = _position;
            
            for (int i = 0; i < _menuEntries.Count; ++i)
            {

                Color color;
                float scale;
                if (i == _selectedEntry)
                {
                    // The sine offset ranges over 0..2, so the selected entry's scale pulses
                    // between the base scale and 0.1 above it.
                    var offset = ((float)Math.Sin(time * 3) + 1) ;
                    scale = GameFonts.MenuFontScale + offset * 0.05f;
                    color = Color.Red;
                }
                else
                {
                    color = Color.White;
                    scale = GameFonts.MenuFontScale;
                }

                // Spacing uses the base scale so the pulsing entry does not move the others; the
                // origin at half an item's height centres each entry on its y.
                float itemHeight = _menuSpriteFont.LineSpacing * GameFonts.MenuFontScale;
                var origin = new Vector2(0, itemHeight / 2);
                
                game.SpriteBatch.DrawString(_menuSpriteFont, 
                    _menuEntries[i], 
                    position, 
                    color, 
                    0f, 
                    origin, 
                    scale, 
                    SpriteEffects.None, 
                    0);

                position.Y += itemHeight;
            }
        }
        #endregion
    }
}
