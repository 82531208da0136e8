namespace SELDARIX
{
    /// <summary>
    /// Application metadata shown in the about box.
    /// </summary>
    public interface IAppInfoProvider
    {
        string Title { get; }
        Version Version { get; }
        string Description { get; }
        string Product { get; }
        string Copyright { get; }
        string Company { get; }
    }
}
