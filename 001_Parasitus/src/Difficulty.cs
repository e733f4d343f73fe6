/*
 * Three game difficulty levels with explicit values 0, 1 and 2.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Parasitus
{
    public enum Difficulty
    {
        Easy = 0,
        Normal = 1,
        Hard = 2
    }
}
