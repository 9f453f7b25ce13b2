using ChuckCore.Model.Results;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Triggered when the results of the scan have been created.
    /// </summary>
    public delegate void WashAndGoResultsCreated(WgoResults results);
}
