/*
 * Carries the outcome of handling one deletable state: the state itself, a file count, the groups
 * of all, successful and failed files, a success flag, the number of states to delete, and a
 * mapping from paths to states. Every value is set once in the constructor and is read-only
 * afterwards through private setters.
 */
using System;
using System.Collections.Generic;

using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Model.EventArgs
{
	internal class FileStateEventArgs : System.EventArgs
	{
		/// <summary>
		/// This is the only public property; the others are visible only inside the assembly.
		/// </summary>
		public IDictionary<string, IList<IDeletableState>> PathToStatesMapping { get; private set; }

		internal int FileCount { get; private set; }
		internal IDeletableState DeletableState { get; private set; }
		internal CGroup FileFailedGroup { get; private set; }
		internal CGroup FileSuccessGroup { get; private set; }
		internal CGroup FileGroup { get; private set; }
		internal bool Success { get; private set; }
		internal int StatesToBeDeletedCount { get; private set; }

		/// <summary>
		/// +++!! If this is modified then the FileSystemDeleteManager has to be modified as well. !!+++
		/// </summary>
		public FileStateEventArgs(IDictionary<string, IList<IDeletableState>> pathsToStatesMapping, IDeletableState deletableState, int fileCount,
		                          CGroup filesGroup, CGroup successGroup, CGroup failedGroup, int statesToBeDeletedCount,
                                  bool success)
		{
			// The parameter order differs from the property order, with the mapping first and the
			// success flag last, so callers must match the parameters by position.
			DeletableState = deletableState;
			FileCount = fileCount;
			FileGroup = filesGroup;
			FileSuccessGroup = successGroup;
			FileFailedGroup = failedGroup;
			Success = success;
			StatesToBeDeletedCount = statesToBeDeletedCount;
			PathToStatesMapping = pathsToStatesMapping;
		}
	}
}
