using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Parasitus
{
    /// <summary>
    /// CharacterHud class
    /// Impements the HUD ornaments of a player's Bipedal character
    /// </summary>
    /// 
    public class CharacterHud : IHud
    {
        protected BipedalCharacter owner;

        //tile layer responsible for all ITextures
        protected TileLayer tLayer;
        //font layer responsible for all IFonts
        protected AnimatedFontLayer fLayer;

        //screen camera
        protected Camera camera;

        //Hud bar types
        protected HudBar healthBar;

        public CharacterHud(BipedalCharacter ownerHero)
        {
            owner = ownerHero;

            // The HUD uses a fixed 384x224 camera space, separate from the game camera.
            camera = new Camera(384, 224);

            // Layer names carry the owner's name so each character's HUD layers stay distinct.
            tLayer = new TileLayer(owner.SceneManager, Vector3.Zero, camera, 0, "HudLayer_"+owner.Name);
            tLayer.PostProcessable = false;
            fLayer = new AnimatedFontLayer(owner.SceneManager, Vector3.Zero, camera, 0, "HudFontLayer_" + owner.Name);

            owner.SceneManager.AddLayer(tLayer);
            owner.SceneManager.AddLayer(fLayer);

            InitBars();
        }

        public virtual void Dispose()
        {
            // Removes the two layers the constructor added to the scene manager.
            owner.SceneManager.RemoveAndDisposeLayer(tLayer);
            owner.SceneManager.RemoveAndDisposeLayer(fLayer);
        }

        /// <summary>
        /// Allocates transforms to bars and creates tiles for one of each type of bar.
        /// Sets initial positions, etc.
        /// </summary>
        protected virtual void InitBars()
        {
            ObjectLayer objLayer = owner.ObjectLayer;


            Rectangle safeArea = owner.SceneManager.Graphics.Viewport.TitleSafeArea;

            Vector2 healthDevTemp = Vector2.Zero;

            Vector2 newOne; Vector2 tempDevO; Vector2 newTemp;

            newTemp = Vector2.Zero;

            tempDevO = new Vector2(HudScale.ScreenPointToCameraX(0),HudScale.ScreenPointToCameraY(0));

            newOne = Vector2.Zero;

            HudScale.ViewportToCameraPosition(newTemp, ref newOne);


            Hero dudeGuy = null;

            // Player 2's bar sits 112 lower. A character that is not a hero gets 220.
            if (owner.IsHero)
            {
                dudeGuy = (Hero)owner;
                if (dudeGuy.PlayerDevice == PlayerDevice.GamePad2)
                    healthDevTemp.Y += 112;
            }
            else //it is vail
            {
                healthDevTemp.Y += 220;
            }
            
            HudScale.ConvertCameraPosition(ref healthDevTemp);

            // After conversion, player 2's bar moves up by the safe-region top less 8, measured in
            // camera units.
            if (dudeGuy != null)
                if (dudeGuy.PlayerDevice == PlayerDevice.GamePad2)
                    healthDevTemp.Y -= (HudScale.CameraScaleSafeRegionTL.Y - 8f);

            // The bar's maximum is MaxHealth read once here; UpdateBars feeds it the current
            // Health every frame.
            healthBar = new HudBar(objLayer, tLayer, new Color(255,0,0), healthDevTemp, 2f, owner.MaxHealth, true);
        }

        /// <summary>
        /// Updates the visibility, if necessary, and scales of ornament bars 
        /// </summary>
        public virtual void Update()
        {
            UpdateBars();
            camera.Update();
        }

        protected virtual void UpdateBars()
        {
            healthBar.UpdateBar(owner.Health);
        }

        public virtual void SetVisible(bool isVisible)
        {
            healthBar.SetVisible(isVisible);
        }
    }
}
