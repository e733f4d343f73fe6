namespace Rennovia
{
    /// <summary>
    /// This interface should be implemented by all structures that are 
    /// uniquely identifiable. 
    /// </summary>
    public interface Identifiable
    {
		/// <summary>
		/// The identification string for this object
		/// </summary>
        string Identifier { get; set; }

    }
}
