/*
 * Names the four corners of a rectangle, numbered clockwise from top left.
 */
namespace Rennovia
{
	public enum Orientation
	{
		TopLeft = 0,
		TopRight = 1,
		BottomRight = 2,
		BottomLeft = 3,
	};
}
