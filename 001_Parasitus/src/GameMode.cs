namespace Parasitus
{
    /// <summary>
    /// Whether a game is running (None = boot menu)
    /// </summary>
    public enum GameMode
    {
        /// <summary>
        /// Also used while the main menu stage is loaded; LoadStage derives it from the stage name.
        /// </summary>
        None = 0,
        Playing = 1,
    }
}
