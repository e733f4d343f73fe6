/*
 * A scene layer that holds a list of primitive objects. Update remaps their vertices, and Draw
 * draws them after resetting the layer camera to no parallax and an identity world matrix.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class PrimitiveLayer : Layer
    {
        protected List<PrimitiveObject> collObjects;
        
        public PrimitiveLayer(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName)
            :   base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
            //Class functionality
            collObjects = new List<PrimitiveObject>();
            
            Initialize();
            
            shader.SetCurrentTechnique("StandardNT");
        }
        
        public void AddObject(PrimitiveObject collObject)
        {
            collObjects.Add(collObject);
        }

        public void RemoveObject(PrimitiveObject collObject)
        {
            collObjects.Remove(collObject);
        }

        public override void Update()
        {
            // PrimitiveObject.Draw also calls MapVerts, so vertices are mapped again right before
            // they are drawn.
            foreach (PrimitiveObject obj in collObjects)
            {
                obj.MapVerts();
            }
        }

        public override void Draw()
        {
            
            if (!Visible)
            {
                return;
            }
            
            // Parallax and world are reset on every draw.
            camera.Parallax = Vector3.Zero;
            camera.World = Matrix.Identity;
            camera.Update();
            
            foreach (PrimitiveObject obj in collObjects)
            {
                // Each object draws with its own Camera, not this layer's camera, so that camera
                // must be set first.
                obj.Draw(sceneManager);
            }
        }
    }
}
