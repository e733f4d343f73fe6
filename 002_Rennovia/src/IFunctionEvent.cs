using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
	/// <summary>
	/// A method called as an event being triggered
	/// </summary>
	/// <param name="origFunc">The event that triggered this method</param>
	public delegate void FunctionEventSelfMethod(FunctionEventSelf origFunc);
}
