namespace Parasitus
{
    /// <summary>
    /// Identifiers for the major GameStates
    /// </summary>
    public enum GameState
    {
        /// <summary>
        /// None is zero, so it is the default for an unset GameState.
        /// </summary>
        None = 0,
        Started = 1,
        Splash = 2,
        MainGame = 3,
    }
}
