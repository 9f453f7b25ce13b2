/*
 * Lets callers load a volume, read file and directory counts, resolve directory ids and search
 * file records. Callers never need to know which bitness-specific device sits underneath. Both
 * wrappers implement it.
 */
using System;
using System.Collections.Generic;

namespace zNTFS
{
    public interface IDevice : IDisposable
    {
        void Load();

    	long AllFileCount();
    	long HardlinksCount();
	
        /// <summary>
        /// These four lists hold the filters that the parameterless Search uses. They can be
        /// replaced through their setters.
        /// </summary>
        List<String> StartsWith { get; set; }

        List<String> EndsWith { get; set; }

        List<String> ExcludeStartsWith { get; set; }

        List<String> ExcludeEndsWith { get; set; }

    	long DirCount();
    	String GetDir(long dirId);

        /// <summary>
        /// Searches by using properties (StartsWith, EndsWith, ExcludeStartsWith, ExcludeEndsWith)
        /// </summary>
        List<MFTFile> Search();
        List<MFTFile> Search(String[] startsWith, String[] endsWith, String[] excludeStartsWith, String[] excludeEndsWith);
        /// <summary>
        /// This overload adds an offset and a count, and both implementations pass them unchanged
        /// to the wrapped device.
        /// </summary>
        List<MFTFile> Search(String[] startsWith,
                             String[] endsWith,
                             String[] excludeStartsWith,
                             String[] excludeEndsWith,
                             ulong offset,
                             ulong count);

        
	    List<MFTFile> Search(String[] startsWith, String[] endsWith);
        List<String> GetStandardExcludeStartsWith();
    }
}
