/*
 * Holds only a reference to the game screen it is constructed with, and exposes nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class Tutorial
    {
        private GameScreen game;

        public Tutorial(GameScreen gameScreen)
        {
            game = gameScreen;
        }
    }
}
