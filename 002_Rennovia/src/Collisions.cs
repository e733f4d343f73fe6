/*
 * Records, for each side of a moving object, which TerrainObject it is touching, plus a separate
 * hill check. Each bool property is true when its slot holds an object, and ResetCollisions
 * empties every slot.
 */
namespace Rennovia
{
    public class Collisions
    {
        /// <summary>
        /// The object doing the colliding resides here.
        /// </summary>
        public TerrainObject LeftObject, RightObject, TopObject, BottomObject, HillCheck;

        public bool Left { get { return LeftObject != null; } }
        public bool Right { get { return RightObject != null; } }
        public bool Top { get { return TopObject != null; } }
        public bool Bottom { get { return BottomObject != null; } }
        public bool Hill { get { return HillCheck != null; } }
        /// <summary>
        /// Hill is left out, so touching only a hill still leaves Any false.
        /// </summary>
        public bool Any { get { return (Left || Right || Top || Bottom); } }

        public Collisions()
        {
            this.ResetCollisions();
        }

        public void ResetCollisions()
        {
            this.LeftObject = this.RightObject = this.TopObject = this.BottomObject = this.HillCheck = null;
        }
    }
}
