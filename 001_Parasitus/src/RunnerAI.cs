/*
 * Five AI states named stat, run, fire, die and kamikaze.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
    {
    enum RunnerAI
    {
        stat,
        run,
        fire,
        die,
        kamikaze,
    }
}
