using System.Collections.Generic;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Model
{
    /// <summary>
    /// Contains the file state, the file \ content to be executed, the number of occurences and the filesize of the content that is cleaned
    /// </summary>
    public class FileContentState : AbstractState, ICountableEntriesState
    {
        private readonly int _numberOfCountableEntries;

        public long NumberOfCountableEntries
        {
            get
            {
                return _numberOfCountableEntries;
            }
        }

        public FileState FileState { get; private set; }

        private readonly string _simpleName;

        /// <summary>
        /// Positive sizes accumulate into FileState.FileContentSize across all content states of
        /// the same file. Size keeps the raw value, even when it is zero.
        /// </summary>
        public FileContentState(CPattern fileContentPattern, FileState fileState, int numberOfCountableEntries,
            long fileConetentSize)
        {
            FileContentPattern = fileContentPattern;
            FileState = fileState;


            //only add the content size to the file state if it is greater than zero
            if (fileConetentSize > 0)
                FileState.FileContentSize += fileConetentSize;
            
            // this entries size is added to the overall number of bytes that can be deleted
            Size = fileConetentSize;
            

            // The name is taken from the file state once, at construction.
            _simpleName = fileState.GetSimpleName();
            _numberOfCountableEntries = numberOfCountableEntries;

            //set the number of countable entries in the file state because the wash n go can get the data from there
            FileState.NumberOfCountableEntries = _numberOfCountableEntries;
        }

        public override CPattern Pattern
        {
            get
            {
                return FileContentPattern;
            }
        }

        public CPattern FileContentPattern { get; private set; }

        public long Size { get; private set; }

        public override string GetSimpleName()
        {
            return _simpleName;
        }


        /// <summary>
        /// Blacklisting follows the owning file, so ignoring the file's pattern also hides its
        /// content matches.
        /// </summary>
        public override bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            return FileState.IsBlacklisted(ignoredPatternIds);
        }

    }

}
