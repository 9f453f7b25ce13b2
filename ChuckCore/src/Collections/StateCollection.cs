namespace ChuckCore.Collections
{
    /// <summary>
    /// Collection of the child states of a state; the synchronized list does the work.
    /// </summary>
    public class StateCollection<T> : SynchronizedList<T>
    {
    }
}
