using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Rennovia
{
	/// <summary>
	/// Implementers react in OnChange; the interface has no other members.
	/// </summary>
	public interface Changeable
	{
		//Method called when the track is switched to
		void OnChange();

	}
}
