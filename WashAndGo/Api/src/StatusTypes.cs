namespace WashAndGo.Api
{
    /// <summary>
    /// State of a search.
    /// </summary>
    public enum StatusTypes
    {
        Ready,
        Running,
        Paused,
        Done,
    }
}
