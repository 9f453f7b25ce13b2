using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using ChuckCore.Model;
using ChuckCore.Model.EventArgs;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.Shredder
{
    /// <summary>
    /// Wraps the static Shredder, which holds one shared file list, so every run takes the caller's
    /// lock before loading and starting it.
    /// </summary>
    class FileShredder
    {
        private readonly global::Shredder.Shredder.DeleteMethods _deleteMethod;
        private readonly CGroup _filesGroup;
        private readonly CGroup _successGroup;
        private readonly CGroup _failedGroup;
        private int _filesCounter;
        private readonly int _statesToBeDeletedCount;
        private readonly object _syncLock = new object();
        private readonly object _filesCounterLock = new object();
        private System.Threading.AutoResetEvent _are;
        private readonly IDictionary<string, IList<IDeletableState>> _pathsToStatesMapping;
        private string _singleFileToDelete;
        public event EventHandler<FileStateEventArgs> DeletingData;

        private void InvokeDeletingData(FileStateEventArgs e)
        {
            var handler = DeletingData;
            if (handler != null) handler(this, e);
        }

        private List<string> _filesDeletedChecklist =
            new List<string>();

        /// <summary>
        /// Keeps only FileState entries; a path whose states are all of other kinds is never added,
        /// so it is neither shredded nor reported.
        /// </summary>
        public FileShredder(IEnumerable<KeyValuePair<string, IList<IDeletableState>>> pathsToStatesMapping, object synclock,  global::Shredder.Shredder.DeleteMethods deleteMethod, CGroup cGroup, CGroup successGroup, CGroup failedGroup, int statesToBeDeletedCount)
        {
            _deleteMethod = deleteMethod;
            _filesGroup = cGroup;
            _successGroup = successGroup;
            _failedGroup = failedGroup;
            _statesToBeDeletedCount = statesToBeDeletedCount;
            // The caller's lock replaces the field's own object, so shredders built with the same
            // lock never run the shared Shredder at once.
            _syncLock = synclock;
            _pathsToStatesMapping = new Dictionary<string, IList<IDeletableState>>();
            
            foreach (var keyValuePair in pathsToStatesMapping)
            {
                var fileList = keyValuePair.Value.OfType<FileState>();

                foreach (var state in fileList)
                {
                    if (_pathsToStatesMapping.ContainsKey(keyValuePair.Key))
                        _pathsToStatesMapping[keyValuePair.Key].Add(state);
                    else
                        _pathsToStatesMapping.Add(keyValuePair.Key,
                                                  new List<IDeletableState> {state});
                }
             
            }
        }

        private FileShredder(string path, object syncLock, global::Shredder.Shredder.DeleteMethods deleteMethod)
        {
            this._singleFileToDelete = path;
            this._syncLock = syncLock;
            _deleteMethod = deleteMethod;
        }

        /// <summary>
        /// Success is judged by the file being gone afterwards, not by the callbacks.
        /// </summary>
        internal static bool DeleteSingleFile(string path, object syncLock, global::Shredder.Shredder.DeleteMethods deleteMethod)
        {
            var shredder = new FileShredder(path, syncLock, deleteMethod);
            shredder.DeleteFile();
            
            return !File.Exists(path);
        }

        private void DeleteFile()
        {
          
            lock (_syncLock)
            {
                global::Shredder.Shredder.ClearList();
                var list = new List<String>{ _singleFileToDelete };
                _filesDeletedChecklist = list;

                global::Shredder.Shredder.Files = list;
                global::Shredder.Shredder.SetMethod(_deleteMethod, 0, 1, 1);

                _are = new System.Threading.AutoResetEvent(false);

                global::Shredder.Shredder.StartShredder(FileDeleted, UpdProgress, false);
                // Waits at most 15000 ms, so one stuck file cannot hold the lock forever; the
                // method returns either way.
                _are.WaitOne(15000);
            }
        }

        internal void DeleteFiles()
        {
            lock (_syncLock)
            {
                global::Shredder.Shredder.ClearList();
                var filesToDelete = _pathsToStatesMapping.Keys.ToList();

                // A separate copy that FileDeleted shrinks as files finish; when it empties, the
                // wait is released.
                _filesDeletedChecklist = _pathsToStatesMapping.Keys.ToList();
                global::Shredder.Shredder.Files = filesToDelete;

                global::Shredder.Shredder.SetMethod(_deleteMethod, 0, 1, 1);

                _are = new System.Threading.AutoResetEvent(false);

                global::Shredder.Shredder.StartShredder(FileDeleted, UpdProgress, false);

                // Waits with no timeout, so it returns only once FileDeleted or UpdProgress
                // signals the event.
                _are.WaitOne();

                //checking results
                CheckForNotDeletedFiles();
            }
        }

        /// <summary>
        /// Anything still on disk after the run is reported as failed, once per state under its
        /// path, from pool threads.
        /// </summary>
        private void CheckForNotDeletedFiles()
        {
            var notDeleted = _pathsToStatesMapping.Select(keyValuePair =>
                                                          new { keyValuePair, fi = new FileInfo(keyValuePair.Key) }).
                Where(c => c.fi.Exists).
                Select(c => c.keyValuePair);
                
            foreach (var pair in notDeleted)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(c =>
                                            {
                                                int filesCounter;
                                                lock (_filesCounterLock)
                                                {
                                                    // The counter is read inside the lock, so each
                                                    // failure reports its own number.
                                                    filesCounter = ++_filesCounter;
                                                }
                                                foreach (IDeletableState s in pair.Value)
                                                {
                                                    var e = new FileStateEventArgs(_pathsToStatesMapping, s, filesCounter,
                                                                                   _filesGroup, _successGroup, _failedGroup,
                                                                                   _statesToBeDeletedCount, false);
                                                    InvokeDeletingData(e);
                                                }
                                              }
                    );
            }

        }
       
        /// <summary>
        /// A negative progress value marks the end of the run: it releases the waiting thread and
        /// returns false.
        /// </summary>
        private bool UpdProgress(int dwprogress)
        {
            try
            {
                if (dwprogress < 0)
                {
                    _are.Set();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ActionPerformer.Log.LogException( ex);
                return false;
            }
        }

        private bool FileDeleted(string sfilepath)
        {
            try
            {
                bool continueShredding = true;
                Console.WriteLine("Deleting: " + sfilepath);
                // Paths reported that were not in the checklist do not count toward completion.
                if (_filesDeletedChecklist.Contains(sfilepath))
                {
                    _filesDeletedChecklist.Remove(sfilepath);
                    if (_filesDeletedChecklist.Count == 0)
                    {
                        _are.Set();
                        // The last expected file returns false, though its states are still
                        // reported as deleted below.
                        continueShredding = false;
                    }
                }
                // Null only for the single-file shredder, which reports no states.
                if (_pathsToStatesMapping == null)
                    return false;

                // Returns true for unknown paths so the Shredder carries on.
                if (!_pathsToStatesMapping.ContainsKey(sfilepath))
                    return true;
                foreach (IDeletableState state in _pathsToStatesMapping[sfilepath])
                {

                    int filesCounter;
                    lock (_filesCounterLock)
                    {
                        filesCounter = ++_filesCounter;
                    }
                    var e = new FileStateEventArgs(_pathsToStatesMapping, state, filesCounter, _filesGroup, _successGroup, 
                        _failedGroup, _statesToBeDeletedCount, true);
                    InvokeDeletingData(e);
                }
                return continueShredding;
            }
            catch(Exception ex)
            {
                ActionPerformer.Log.LogException( ex);
                return false;
            }
        }
    }
}
