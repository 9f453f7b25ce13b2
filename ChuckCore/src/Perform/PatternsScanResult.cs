using System.Collections.Generic;
using ChuckCore.Model;

namespace ChuckCore.Perform
{
    /// <summary>
    /// The states found by one scan of the system.
    /// </summary>
    public class PatternsScanResult
    {
        public PatternsScanResult()
            : this(new List<DiskState>(), new List<DirectoryState>(), new List<FileState>(),
                new List<FileContentState>(), new List<RegistryKeyState>(), new List<RegistryDataState>())
        {
        }

        public PatternsScanResult(List<DiskState> diskStates, List<DirectoryState> directoryStates,
            List<FileState> fileStates, List<FileContentState> fileContentStates,
            List<RegistryKeyState> registryStates, List<RegistryDataState> registryDataStates)
        {
            DiskStates = diskStates;
            DirectoryStates = directoryStates;
            FileStates = fileStates;
            FileContentStates = fileContentStates;
            RegistryStates = registryStates;
            RegistryDataStates = registryDataStates;
        }

        public List<DiskState> DiskStates { get; private set; }
        public List<DirectoryState> DirectoryStates { get; private set; }
        public List<FileState> FileStates { get; private set; }
        public List<FileContentState> FileContentStates { get; private set; }
        public List<RegistryKeyState> RegistryStates { get; private set; }
        public List<RegistryDataState> RegistryDataStates { get; private set; }
    }
}
