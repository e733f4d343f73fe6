namespace Rennovia
{
	/// <summary>
	/// This interface is used for metric things to set their keyframe to
	/// a good keyframe
	/// </summary>
	public interface Keyframeable
	{
		/// <summary>
		/// Takes no arguments, so implementers choose the keyframe from their own state.
		/// </summary>
		void SetKeyframe();
	}
}
