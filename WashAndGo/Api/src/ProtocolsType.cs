namespace WashAndGo.Api
{
    /// <summary>
    /// Kind of protocol written after a clean. The settings page uses the second set of names as
    /// the index of its combo box (pdf, text, none); the stored setting uses the first set.
    /// </summary>
    public enum ProtocolsType
    {
        PDF_Protocol = 0,
        All = 0,
        Text_Protocol = 1,
        Usefull = 1,
        No_Protocol = 2,
        None = 2,
    }
}
