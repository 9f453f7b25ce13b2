namespace WashAndGo.Api.Results.ResultTree
{
    /// <summary>
    /// Kind of a node in a result tree. Software nodes hold other software or applications,
    /// applications hold the traces found for them.
    /// </summary>
    public enum ResultTreeNodeType
    {
        Software,
        Application,
        File,
        Directory,
        Registry,
        RegistryKeyData,
    }
}
