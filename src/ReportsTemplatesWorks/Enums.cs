namespace ReportsTemplatesWorks
{
    /// <summary>
    /// Index of an axis into the per-axis grid arrays.
    /// </summary>
    public enum Axis
    {
        XAxis = 0, YAxis = 1, ZAxis = 2
    }

    /// <summary>
    /// Which dates of a loaded file were bad (Template.LoadFromFile_Routine's isNeedShowTimeError).
    /// </summary>
    public enum TimeErrorCode
    {
        vch = 1, stand = 2, vchAndStand = 3
    }
}
