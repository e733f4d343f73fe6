namespace Rennovia
{
	/// <summary>
	/// The type of camera
	/// </summary>
	public enum CameraType
	{
		/// <summary>
		/// Values are explicit, so reordering members leaves their numbers unchanged.
		/// </summary>
		Flat = 0,
		FieldOfView = 1
	};
}
