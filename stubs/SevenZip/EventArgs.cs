// Stands in for the SevenZipSharp library (assembly SevenZip): only its two event-argument
// classes, which ChuckCore's backup raises as progress payloads (IBackup.cs:14-15).
using System;

namespace SevenZip
{
    /// <summary>A file is being compressed, with the progress so far in percent.</summary>
    public class FileNameEventArgs : EventArgs
    {
        public FileNameEventArgs(string fileName, byte percentDone)
        {
        }
    }

    /// <summary>Compression progress, with the bytes processed of the bytes to do.</summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone, byte percentDelta, int elementsDone)
        {
        }

        public double BytesProcessed { get; set; }
        public double BytesCount { get; set; }
    }
}
