namespace Rennovia
{
    /// <summary>
    /// Named values for TerrainObject.CollisionCategory
    /// </summary>
    public enum CollisionCategory
    {
        /// <summary>
        /// Box is the zero value, so an unset category reads as Box.
        /// </summary>
        Box = 0
    }
}
