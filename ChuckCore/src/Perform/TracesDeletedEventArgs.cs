using System;
using ChuckCore.Model.Interfaces;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Progress of deleting or changing traces: the state just handled, the percentage done and
    /// the number of traces handled so far.
    /// </summary>
    public class TracesDeletedEventArgs : EventArgs
    {
        public TracesDeletedEventArgs(IDeletableState state, byte percentage, long tracesDeleted)
        {
            State = state;
            Percentage = percentage;
            TracesDeleted = tracesDeleted;
        }

        public IDeletableState State { get; private set; }

        public byte Percentage { get; private set; }

        public long TracesDeleted { get; private set; }
    }
}
