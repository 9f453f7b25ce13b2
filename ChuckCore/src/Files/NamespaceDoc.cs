namespace ChuckCore.Files
{
    /// <summary>
    /// The namespace is imported by the pattern classes; it holds no types of its own.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
