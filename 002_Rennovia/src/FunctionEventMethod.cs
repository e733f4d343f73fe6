namespace Rennovia
{
	/// <summary>
	/// Method called as a function to clarify a value on-event
	/// </summary>
	public delegate void FunctionEventMethod();
}
