/*
 * Holds debug toggles. A default struct has every flag false, so ViewCollision and
 * UseGlobalTextures turn on only after SetDefault is called.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
    public struct DebugSettings
    {
    	public bool DisableEnemies;
        public bool DisableTween;
        public bool ViewCollision;
        public bool UseGlobalTextures;
        public bool DisableTiles;

        public void SetDefault()
        {
            ViewCollision = true;
            DisableEnemies = false;
            DisableTween = false;
            UseGlobalTextures = true;
            DisableTiles = false;
        }
    }
}
