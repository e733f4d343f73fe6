/*
 * Builds and refreshes one hero's heads-up display: a blue block bar, a lime combo bar, score, a
 * lives icon and count, charge level and a centred respawn counter. InitBars creates each element
 * once. It places each one through HudScale camera or screen conversions, and moves it further
 * down when the hero uses GamePad2. UpdateBars then rewrites the bar fills and texts from the
 * hero's state on each call. SetVisible toggles these elements and then those owned by
 * CharacterHud.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Rennovia;

namespace Parasitus
{
    public class HeroHud : CharacterHud, IHud
    {
        protected HudBar blockBar;
        protected HudBar comboBar;
        protected ScoreText txtScore;
        protected ComboMultiplierText txtCombo;
        protected ComboMessageText txtComboMsg;
        protected ComboValueText txtComboValue;

        protected Tile livesIcon;
        protected AnimatedText livesText;

        protected AnimatedText chargeText;

        protected RespawnCounter2P respawnText;

        /// <summary>
        /// Casts owner on every access, so the owner given to the constructor must be a BasicHero
        /// or any member reading this throws InvalidCastException; InitBars also casts it to Hero.
        /// </summary>
        protected BasicHero ownerHero { get { return (BasicHero)owner; } }
        public HeroHud(BipedalCharacter ownerHero) : base(ownerHero) { }

        protected override void InitBars()
        {
            base.InitBars();

            Hero hero = (Hero)owner;

            // Text scale drops from 0.9 to 0.7 on widescreen displays; the charge text ignores
            // this and always uses 0.7.
            float textScaleMul = 0.9f;
            if (RennoviaSettings.Display.WideScreen)
                textScaleMul = 0.7f;

            float cameraScale = RennoviaSettings.Display.BackBufferDimensions.X /
                ownerHero.SceneManager.Graphics.DisplayMode.Width;

            ObjectLayer layer = owner.ObjectLayer;

            Vector2 pos = Vector2.Zero;
            pos.Y = 8f;

            // Player one's top row sits at 8 in camera space, while GamePad2 starts at 120.
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
                pos.Y = 120f;

            Vector2 converted = Vector2.Zero;
            // Each camera-space element for GamePad2 is raised after conversion by the safe-region
            // top minus 8; the screen-space elements further down subtract UISafeRegion.Y instead.
            HudScale.ConvertCameraPosition(pos, ref converted);
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
            {
                converted.Y -= (HudScale.CameraScaleSafeRegionTL.Y - 8f);
            }
            blockBar = new HudBar(layer, tLayer, Color.Blue, converted, 1f, 10f, true);

            // The combo bar sits 45 units right of the block bar on the same row and is built with
            // 0.85 where the block bar uses 1.
            HudScale.ConvertCameraPosition(pos + new Vector2(45f, 0f), ref converted);
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
            {
                converted.Y -= (HudScale.CameraScaleSafeRegionTL.Y - 8f);
            }
            comboBar = new HudBar(layer, tLayer, Color.Lime, converted, 0.85f, 10f, true);

            // Score is placed in screen coordinates, so the GamePad2 row is reset to 250 rather
            // than reusing the camera-space 120.
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
                pos.Y = 250f;

            Vector2 safeOffset = new Vector2(37f, 10f);

            HudScale.ConvertScreenPosition(pos + new Vector2(37f, 10f), ref converted);
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
            {
                converted.Y -= HudScale.UISafeRegion.Y;
            }
            txtScore = new ScoreText(GameFonts.MenuSpriteFont, "", converted, ownerHero);
            txtScore.Scale = textScaleMul;
            txtScore.BaseScale = GameFonts.MenuFontScale;
            txtScore.BorderColour = Color.Black;
            txtScore.BorderThickness = 2f;
            fLayer.AddText(txtScore);

            // Position restarts from zero for the lives row: GamePad2 uses 112 for the
            // camera-space icon and 242 (112 + 130) for the screen-space texts.
            pos = Vector2.Zero;
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
                pos.Y = 112f;

            Vector2 imageDim = Vector2.One;

            HudScale.ConvertCameraPosition(pos + new Vector2(51f, -2f), ref converted);
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
            {
                converted.Y -= (HudScale.CameraScaleSafeRegionTL.Y - 8f);
            }
            HudScale.ConvertCameraDimensions(Vector2.One, ref imageDim);

            Texture2D hudTexture = layer.SceneManager.Media.CreateTexture2DFromFile("hud.png");
            // Only the 10 by 8 region at (64, 0) of hud.png is drawn as the lives icon.
            livesIcon = new Tile(tLayer, hudTexture, new Rectangle(64, 0, 10, 8),
                converted, Vector3.Zero, Vector2.One, Vector3.Zero, false, false);
            tLayer.AddTile(livesIcon);

            if (hero.PlayerDevice == PlayerDevice.GamePad2)
                pos.Y = 112f + 130f;

            Vector2 prop = Vector2.Zero;

            HudScale.ConvertScreenPosition(pos + new Vector2(138f, 18f), ref converted);
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
            {
                converted.Y -= HudScale.UISafeRegion.Y;
            }
            livesText = new AnimatedText(GameFonts.MenuSpriteFont, "", converted);
            livesText.Scale = textScaleMul;
            livesText.BaseScale = GameFonts.MenuFontScale;
            livesText.BorderColour = Color.Black;
            livesText.BorderThickness = 2f;
            fLayer.AddText(livesText);

            HudScale.ConvertScreenPosition(pos + new Vector2(44f, 60f), ref converted);
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
            {
                converted.Y -= HudScale.UISafeRegion.Y;
            }
            chargeText = new AnimatedText(GameFonts.MenuSpriteFont, "", converted);
            chargeText.Scale = 0.7f;
            chargeText.BaseScale = GameFonts.MenuFontScale;
            chargeText.BorderColour = Color.Black;
            chargeText.BorderThickness = 2f;
            fLayer.AddText(chargeText);

            safeOffset = new Vector2(180f, 10f);
            Vector2 respawnPos = Vector2.Zero;

            // The respawn counter is centred horizontally and sits a quarter of the safe region's
            // height in from its top edge, or from its bottom edge for GamePad2; a safe region
            // from 36 to 684 (height 648) gives Y 198 for player one and 522 for GamePad2.
            respawnPos.X = HudScale.ViewportWidth * 0.5f;
            if (hero.PlayerDevice == PlayerDevice.GamePad2)
            {
                respawnPos.Y = HudScale.UISafeRegion.Bottom - HudScale.UISafeRegion.Height * 0.25f;
            }
            else
            {
                respawnPos.Y = HudScale.UISafeRegion.Top + HudScale.UISafeRegion.Height * 0.25f;
            }
            respawnText = new RespawnCounter2P(GameFonts.MenuSpriteFont, "", respawnPos, ownerHero);
            respawnText.Alignment = Alignment.Center;
            respawnText.BaseScale = GameFonts.MenuFontScale;
            respawnText.BorderColour = Color.Black;
            respawnText.BorderThickness = 2f;
            fLayer.AddText(respawnText);
        }

        protected override void UpdateBars()
        {
            base.UpdateBars();

            // Both bars receive values on a 0 to 10 scale, the same 10 passed to both HudBar
            // constructors: blocking is BlockCounter over BlockLimit, and combo charge is measured
            // against a fixed 20, so a ComboCharge of 15 fills 7.5.
            float blockPc = 10f * (ownerHero.Blocking.BlockCounter / ownerHero.Blocking.BlockLimit);
            float comboPc = 10f * (ownerHero.ComboCharge / 20f);

            blockBar.UpdateBar(blockPc);
            comboBar.UpdateBar(comboPc);

            // The texts are rebuilt on every update, for example "x 3" for three lives and "LV. 2"
            // for charge level 2.
            livesText.Text = "x " + ownerHero.Lives;
            chargeText.Text = "LV. " + ownerHero.ChargeLevel;
        }

        public override void SetVisible(bool isVisible)
        {
            // Toggles the bars, texts and icon made in InitBars, then lets CharacterHud toggle its
            // own elements.
            blockBar.SetVisible(isVisible);
            comboBar.SetVisible(isVisible);

            livesText.Visible = isVisible;
            chargeText.Visible = isVisible;
            txtScore.Visible = isVisible;
            livesIcon.Visible = isVisible;

            base.SetVisible(isVisible);
        }
    }
}
