/*
 * Builds two barriers, each a particle effect paired with an invisible 32 by 512 collision
 * rectangle, and registers all four objects with the given layer once. Afterwards EnableBlockade
 * places and switches on both barriers, DisableBlockade switches them off again, and Enabled
 * reports which of the two ran last.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public class Blockade
    {
        CustomParticleSystem leftBlockade;
        CustomParticleSystem rightBlockade;

        RectangleTerrain leftTerrain;
        RectangleTerrain rightTerrain;
        protected bool enabled;

        public bool Enabled
        {
            get { return enabled; }
        }

        public float LeftPos
        {
            get { return leftBlockade.PosX; }
        }

        public float RightPos
        {
            get { return rightBlockade.PosX; }
        }

        public Blockade(ObjectLayer objLayer)
        {
            enabled = false;

            // Both particle systems import the same effect below; Vector3.Zero is only a start
            // position until EnableBlockade moves them.
            leftBlockade = new CustomParticleSystem(objLayer.SceneManager, Vector3.Zero, objLayer.LayerCamera, 1, "LeftBlockade");
            rightBlockade = new CustomParticleSystem(objLayer.SceneManager, Vector3.Zero, objLayer.LayerCamera, 1, "LeftBlockade");

            leftTerrain = new RectangleTerrain(100, new Vector2(32f, 512f));
            rightTerrain = new RectangleTerrain(100, new Vector2(32f, 512f));

            leftTerrain.IsActive = rightTerrain.IsActive = leftTerrain.CanClimb = rightTerrain.CanClimb = false;
            leftTerrain.IgnoreGravity = rightTerrain.IgnoreGravity = true;

            string ps3 = StringHelper.Home + "Effects\\\\blockade.xml";
            System.Xml.Linq.XElement root = RennoviaGlobal.GetRootNode(ps3);

            leftBlockade.Import(root);
            rightBlockade.Import(root);

            // Registration happens only here, so enabling and disabling later just flip flags on
            // objects already in the scene and collision list.
            objLayer.SceneManager.AddLayer(leftBlockade);
            objLayer.SceneManager.AddLayer(rightBlockade);
            objLayer.Terrain.AddCollisionObject(leftTerrain);
            objLayer.Terrain.AddCollisionObject(rightTerrain);

            // Turns particle emission off too, so a new blockade shows nothing and blocks nothing
            // until EnableBlockade is called.
            DisableBlockade();
        }

        public void EnableBlockade(Vector2 pos1, Vector2 pos2)
        {
            leftBlockade.Pos = pos1;
            rightBlockade.Pos = pos2;

            leftBlockade.AutoAdding = rightBlockade.AutoAdding = true;
            leftTerrain.IsActive = rightTerrain.IsActive = true;

            // Subtracts half the 32 width and the full 512 height; if Pos is the top-left corner,
            // pos1 (400, 600) gives a wall from (384, 88) to (416, 600), centred on the given X
            // and ending at the given Y.
            Vector2 adj = new Vector2(16f, 512f);
            leftTerrain.Pos = pos1-adj;
            rightTerrain.Pos = pos2 - adj;

            enabled = true;
        }

        public void DisableBlockade()
        {
            // Positions stay as they were, so LeftPos and RightPos still report the last enabled
            // spots.
            leftBlockade.AutoAdding = rightBlockade.AutoAdding = false;
            leftTerrain.IsActive = rightTerrain.IsActive = false;
            enabled = false;
        }
    }
}
