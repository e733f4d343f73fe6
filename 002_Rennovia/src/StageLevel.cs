/*
 * Lists the game's stages and declares a callback that receives a Map for stage-specific work.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
	public enum StageLevel
	{
		Town,
		CastleEntrance,
		CastleRoof,
		Mountain,
		Factory,
		Trial
	};

	public delegate void StageSpecificFunction(Map map);
}
