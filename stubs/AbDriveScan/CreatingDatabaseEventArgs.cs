// Stands in for the outside drive-scan library AbDriveScan: only the event-argument class that
// reports how many files a drive scan has put into its file list so far.
namespace AbDriveScan.EventArgs
{
    public class CreatingDatabaseEventArgs : System.EventArgs
    {
        public CreatingDatabaseEventArgs(long numberOfFilesScanned)
        {
            NumberOfFilesScanned = numberOfFilesScanned;
        }

        public long NumberOfFilesScanned { get; private set; }
    }
}
