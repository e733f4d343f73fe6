namespace Rennovia.Menu
{
    /// <summary>
    /// The engine's menu namespace (imported by the game's save system).
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
