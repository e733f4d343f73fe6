namespace Rennovia
{
	/// <summary>
	/// Determines the type of splash used
	/// </summary>
	public enum SplashType
	{
		/// <summary>
		/// Values are explicit, so reordering members leaves their numbers unchanged.
		/// </summary>
		SPLASH_SMALL = 0,
		SPLASH_LARGE = 1
	}
}
