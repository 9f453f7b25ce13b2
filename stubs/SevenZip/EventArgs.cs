// Stands in for the SevenZipSharp library (assembly SevenZip): only its two event-argument
// classes, which 001_ChuckCore's backup raises as progress payloads (IBackup.cs:14-15).
using System;

namespace SevenZip
{
    /// <summary>A file is being compressed; PercentDone is the progress so far.</summary>
    public class FileNameEventArgs : EventArgs
    {
        public FileNameEventArgs(string fileName, byte percentDone)
        {
            FileName = fileName;
            PercentDone = percentDone;
        }

        public string FileName { get; private set; }
        public byte PercentDone { get; private set; }
    }

    /// <summary>Compression progress in percent, with the bytes processed of the bytes to do.</summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone, byte percentDelta, int elementsDone)
        {
            PercentDone = percentDone;
            PercentDelta = percentDelta;
            ElementsDone = elementsDone;
        }

        public byte PercentDone { get; private set; }
        public byte PercentDelta { get; private set; }
        public int ElementsDone { get; private set; }
        public double BytesProcessed { get; set; }
        public double BytesCount { get; set; }
    }
}
