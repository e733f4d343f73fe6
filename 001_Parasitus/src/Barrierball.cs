/*
 * Wraps one particle system that is registered as its own scene layer. The system's AutoAdding
 * flag serves as the ball's on/off state, and the system's position serves as the ball's position.
 * The constructor loads the effect and leaves it off. Activate turns emission on, Deactivate turns
 * it off and plays an absorb sound, and Dispose removes the layer from the scene manager.
 */
using Microsoft.Xna.Framework;

using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// Visual representation of the barrier ball
    /// </summary>
    public class Barrierball
    {
        private ObjectLayer owner;

        private CustomParticleSystem particles;

        protected Vector2 pos;
        

        public bool IsActive
        {
            // A ball counts as active only while its particles are being added, so there is no
            // separate flag to keep in step.
            get { return particles.AutoAdding; }
        }


        public Vector2 Pos
        {
            get { return particles.Pos; }
            set { particles.Pos = value; }
        }


        /// <summary>
        /// Generic constructor
        /// </summary>
        public Barrierball(ObjectLayer objectLayer)
        {
            owner = objectLayer;
            
            particles = new CustomParticleSystem(owner.SceneManager,
                                                 Vector3.Zero, owner.LayerCamera, 2,
                                                 "barrierball");
            
            particles.Import(RennoviaGlobal.GetRootNode(StringHelper.Home + @"\Effects\barrierball.xml"));

            particles.Depth = 3;
            // Emission starts off, so the ball shows nothing until Activate is called.
            particles.AutoAdding = false;

            owner.SceneManager.AddLayer(particles);
        }


        public void Activate()
        {
            particles.AutoAdding = true;
        }


        public void Dispose()
        {
            owner.SceneManager.RemoveAndDisposeLayer(particles);
        }


        public void Deactivate()
        {
            particles.AutoAdding = false;
            SoundEngine.PlaySound("barrierabsorb");
        }
    }
}
