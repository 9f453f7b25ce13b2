using ChuckCore.Model.Interfaces;

namespace ChuckCore.Model
{
    /// <summary>
    /// A file or directory on a disk.
    /// </summary>
    public abstract class DiskDataState : AbstractState, IDeletableState
    {
        protected DiskDataState(DiskState disk, bool deletePrevented)
        {
            Disk = disk;
            DeletePrevented = deletePrevented;
        }

        public DiskState Disk { get; private set; }

        /// <summary>
        /// Settable after construction; Delete and DeleteWithShredder in FileState and
        /// DirectoryState check it and throw DeletePreventedException.
        /// </summary>
        public bool DeletePrevented { get; set; }

        public abstract long Size { get; }

        public abstract bool Delete();

        public abstract bool DeleteWithShredder(global::Shredder.Shredder.DeleteMethods deleteMethod, object syncLockForFileShredder);

        public abstract string GetName();

        public override string ToString()
        {
            return GetName();
        }
    }
}
