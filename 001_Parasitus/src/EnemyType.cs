/*
 * Lists 23 enemy kinds with implicit values from 0; the trailing comments mark 0, 4, 9, 14 and 19,
 * and reordering shifts every later value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    enum EnemyType
    {
        Sentry,//0
        MachineGunner,
        Cypher,
        BazookaSentry,
        Rodan,//4
        Runner,
        Frank,
        FrankJetpack,
        Worm,
        Zombie,//9
        Behemoth,
        Gargoyle,
        Shepherd,
        ShieldKnight,
        CorpseZombie,//14
        Leviathan,
        Praxus,
        Doppelganger,
        Tank,
        Cyclops,//19
        Ghoul,
        Bird,
        Bateman,
    }
}
