namespace Rennovia
{
    /// <summary>
    /// Records when a key was pressed.
    /// </summary>
    public class ControlStamp
    {
        #region fields
		
		private ActionKey key;
		private int time;

        #endregion
        #region Constructors and Initialize

        /// <summary>
        /// Holds the key and time exactly as passed; the unit of time is the caller's.
        /// </summary>
        public ControlStamp(ActionKey inputKey,int inputTime)
        {

            key = inputKey;
            time = inputTime;

        }
		#endregion

    }
}
