namespace Rennovia
{
	/// <summary>
	/// A direction in regards to a line segment
	/// </summary>
	public enum LineDir
	{
		/// <summary>
		/// Edge n starts at Orientation corner n and runs clockwise round the rectangle.
		/// </summary>
		TopLeftTopRight = 0,
		TopRightBottomRight = 1,
		BottomRightBottomLeft = 2,
		BottomLeftTopLeft = 3
	}
}
