namespace WashAndGo.Api.Entities
{
    /// <summary>
    /// Event handler with a typed argument.
    /// </summary>
    public delegate void Event<T>(object sender, T e);
}
