/*
 * A one-shot event that stores the settings of a moving flame hazard. On its first active Update
 * it hands them to the owner's ActiveHazardLayer and then clears isActive, so the hazard is added
 * only once.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class ActiveHazardEvent : Event
    {
        FlameHazard hazard;
        Vector2 origPos;
        float speed;
        float range;
        float wait;
        float shoot;
        float dev;
        bool vert;
        bool sync;
        bool mirror;

        public ActiveHazardEvent(Vector2 pos,
            float fSpeed, float fRange, float fWait, float fShoot, float fDev, bool fVert, bool fSync, bool fMirror,
            ObjectLayer objectLayer, string name)
            : base(objectLayer, name)
        {
            origPos = pos;
            speed = fSpeed;
            range = fRange;
            wait = fWait;
            shoot = fShoot;
            dev = fDev;
            vert = fVert;
            sync = fSync;
            mirror = fMirror;
        }

        public override void Update()
        {
            if (!isActive)
                return;

            // All nine stored values are forwarded unchanged, in the same order the constructor
            // received them.
            owner.ActiveHazardLayer.AddHazard(origPos, speed, range, wait, shoot, dev, vert, sync, mirror);
            isActive = false;
        }
    }
}
