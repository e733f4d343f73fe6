/*
 * Defines a callback type that takes an XNA StorageContainer and returns nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Parasitus
{
    public delegate void StorageReadyCallback(StorageContainer container);

}
