/*
 * Stores the name of the next area, but its Update does nothing, so the event has no per-frame
 * effect.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class StageClearEvent : Event
    {
        protected string nextArea;
        protected float counter;
        public StageClearEvent(string nextAreaName, ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            nextArea = nextAreaName;
        }

        public override void Update()
        {
        }
    }
}
