/*
 * Two high-score screen modes: showing the list, or a new high score.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Rennovia;

namespace Parasitus
{
    public enum HSScreenMode
    {
        HIGH_SCORE_LIST,
        NEW_HIGH_SCORE
    }
}
