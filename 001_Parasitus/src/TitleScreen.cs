/*
 * Sets up a title backdrop inside the owning game screen's scene. It adds a grey-tinted 32-unit
 * tile scaled 12 by 8 to the object layer's tile layer, and a looping heart animation as its own
 * scene layer. The scene, layer and camera are looked up through the owner on every access.
 * Dispose removes exactly what the constructor added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Rennovia;

namespace Parasitus
{
    class TitleScreen
    {
        private ObjectLayer objectLayer { get { return owner.ObjectLayer; } }
        private SceneManager sceneManager { get { return objectLayer.SceneManager; } }
        private Camera cam { get { return objectLayer.LayerCamera; } }
        private TweenActor heart;
        private Tile white;
        private TileLayer layer;
        private GameScreen owner;

        public TitleScreen(GameScreen ownerGame)
        {
            owner = ownerGame;
            white = new Tile(objectLayer.TileLayer);
            white.Texture = MediaManager.WhiteTexture;
            white.Dimensions = new Vector2(32);
            white.Scale = new Vector2(12, 8);
            white.SetVertColour(-1, new Color(180, 180, 180));
            objectLayer.TileLayer.AddTile(white);
            heart = new TweenActor(sceneManager, 
                Vector3.Zero, objectLayer.LayerCamera, 1, "Heart");
            heart.Import(RennoviaGlobal.GetRootNode(StringHelper.Home +
                "Characters\\Hero\\heart.xml"));
            heart.PostProcessable = true;
            heart.Scale = new Vector2(0.5f);
            heart.CurrentAnim.Loop = true;
            heart.TimeMultiplier = 3;
            heart.Depth = 2;
            sceneManager.AddLayer(heart);
        }

        public void Update()
        {
            // Only the camera is updated here, with 0 passed as its time argument.
            objectLayer.LayerCamera.Update(0);
        }

        /// <summary>
        /// Takes the panel and the heart out of the scene
        /// </summary>
        public void Dispose()
        {
            objectLayer.TileLayer.RemoveTile(white);
            sceneManager.RemoveAndDisposeLayer(heart);
        }
    }
}
