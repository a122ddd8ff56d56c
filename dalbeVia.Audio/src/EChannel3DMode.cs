namespace dalbeVia.Audio
{
    /// <summary>
    /// LeaveCurrent is -1, so Normal starts at 0, Relative is 1 and Off is 2; the numbers must
    /// match the native ones.
    /// </summary>
    public enum EChannel3DMode : int
    {
        /// <summary> leave current. </summary>
        LeaveCurrent = -1,
        /// <summary> normal. </summary>
        Normal,
        /// <summary> relative to listener. </summary>
        Relative,
        /// <summary> no 3D processing. </summary>
        Off
    }
}
