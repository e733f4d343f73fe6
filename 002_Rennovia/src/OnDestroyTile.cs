namespace Rennovia
{
    /// <summary>
    /// Can destroy a tile and call a function on destruction
    /// </summary>
    public delegate void OnDestroyTile();
}
