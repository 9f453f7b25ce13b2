/*
 * Provides a static front end over a native file-shredding library, routing each call to
 * ShredderFilesApix64 or ShredderFilesApi by process bitness and holding SyncLock around every
 * native call made here. Callers queue paths with AddFile or the Files setter, pick an algorithm
 * with SetMethod, then start a run with Delete or StartShredder. Native code reports back through
 * FileDeletedCallback and ProgressChangedCallback, which record deleted paths and progress and
 * raise the public events. A negative progress value signals _shredderFinished, which releases a
 * caller waiting inside StartShredder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Shredder
{
    public static class Shredder
    {
        #region Private  Fields

        // ReSharper disable once InconsistentNaming
        public static List<string> FilesDeleted = new List<string>();
        /// <summary>
        /// Serializes the calls into the native library made by this class, so queueing, clearing,
        /// configuring, starting and stopping do not overlap.
        /// </summary>
        private static readonly object SyncLock = new object();
        private static List<string> _files = new List<string>();
        /// <summary>
        /// Guards only the _files reference; the setter takes this lock and then SyncLock inside
        /// AddFile, so that lock order holds.
        /// </summary>
        private static readonly object FilesSyncLock = new object();

        /// <summary>
        /// Signalled by ProgressChangedCallback on a negative progress value; StartShredder blocks
        /// on it when asked to wait.
        /// </summary>
        private static AutoResetEvent _shredderFinished = new AutoResetEvent(false);

        #endregion

        #region Public Properties

        /// <summary>
        /// The getter returns the stored list object itself, so the lock covers only reading the
        /// reference; the setter stores the new list and queues each of its paths natively, leaving
        /// earlier queued paths in place.
        /// </summary>
        public static List<string> Files
        {
            get
            {
                List<string> files;
                lock (FilesSyncLock)
                {
                    files = _files;
                }

                return files;
            }
            set
            {
                lock (FilesSyncLock)
                {
                    _files = value;
                    foreach (string file in _files)
                        AddFile(file);
                }
            }
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public static DeleteMethods DeleteMethod { get; private set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public static int ShredderProgress { get; private set; }

        #endregion

        #region Delegates

        public static event ShredderFileEventDelegate FileDeleted;

        public static void InvokeFileDeleted(string fileName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the check and the call cannot leave a null to invoke.
            ShredderFileEventDelegate handler = FileDeleted;
            if (handler != null) handler(fileName);
        }

        public static event ShredderFileEventDelegate FileNotDeleted;

        public static void InvokeFileNotDeleted(string fileName)
        {
            ShredderFileEventDelegate handler = FileNotDeleted;
            if (handler != null) handler(fileName);
        }

        public static event ShredderProgressDelegate ProgressChanged;

        public static void InvokeProgressChanged(int progress)
        {
            if (ProgressChanged != null) ProgressChanged();
        }

        #endregion

        #region Public Methods

        public static void AddFile(string sFilePath)
        {
            lock (SyncLock)
            {
                // A process can only load a native library of its own bitness, so a 64-bit process
                // uses ShredderVolume64.dll and any other uses ShredderVolume.dll.
                if (Environment.Is64BitProcess)
                {
                    ShredderFilesApix64.AddFile(sFilePath);
                }
                else
                {
                    ShredderFilesApi.AddFile(sFilePath);
                }
            }
        }

        public static void ClearList()
        {
            lock (SyncLock)
            {
                if (Environment.Is64BitProcess)
                {
                    ShredderFilesApix64.ClearList();
                }
                else
                {
                    ShredderFilesApi.ClearList();
                }
            }
        }

        /// <summary>
        /// The algorithm is marshaled as a 32-bit integer; data, finalData and rewrite reach native
        /// code unchanged.
        /// </summary>
        public static void SetMethod(DeleteMethods iAlgorithm, byte data, byte finalData, ushort rewrite)
        {
            lock (SyncLock)
            {
                if (Environment.Is64BitProcess)
                {
                    ShredderFilesApix64.SetMethod(iAlgorithm, data, finalData, rewrite);
                }
                else
                {
                    ShredderFilesApi.SetMethod(iAlgorithm, data, finalData, rewrite);
                }
            }
        }

        public static bool StartShredder(DeleteFileCallback pIDeleteCallback, UpdateProgressCallback pProgressCallback,
                                         bool waitForShredderToFinish = false)
        {
            bool start;
            lock (SyncLock)
            {
                ShredderProgress = 0;
                // A fresh event replaces one that an earlier run nobody waited on may have left
                // signalled, which would otherwise end this wait at once.
                if (waitForShredderToFinish) _shredderFinished = new AutoResetEvent(false);
                // Cleared before the native start so the list holds only paths reported in this
                // run.
                FilesDeleted.Clear();
                start = Environment.Is64BitProcess
                            ? ShredderFilesApix64.StartShredder(pIDeleteCallback, pProgressCallback)
                            : ShredderFilesApi.StartShredder(pIDeleteCallback, pProgressCallback);
            }
            // The wait runs after SyncLock is released, so StopShredder (Abort) can end the run. It
            // ends when the native side reports a negative progress, which a failed start never does.
            if (waitForShredderToFinish && start) _shredderFinished.WaitOne();
            return start;
        }

        /// <summary>
        /// Holds SyncLock across the native stop and the handle release, so neither can interleave
        /// with a start or a queue change.
        /// </summary>
        public static bool StopShredder()
        {
            lock (SyncLock)
            {
                return Environment.Is64BitProcess
                           ? ShredderFilesApix64.StopShredder()
                           : ShredderFilesApi.StopShredder();
            }
        }

        public static void Delete(bool waitForShredderToFinish = false)
        {
            // Passing this class's own callbacks is what fills FilesDeleted, updates
            // ShredderProgress and raises the events; StartShredder called with other callbacks
            // does none of that.
            StartShredder(FileDeletedCallback, ProgressChangedCallback, waitForShredderToFinish);
        }

        /// <summary>
        /// Example: reports of 10 then 55 set ShredderProgress to 10 and then 55 and return true; a
        /// following -1 keeps 55, signals _shredderFinished and returns false to native code.
        /// </summary>
        private static bool ProgressChangedCallback(int dwprogress)
        {
            // Stored before the handlers run, as they read ShredderProgress.
            if (dwprogress >= 0) ShredderProgress = dwprogress;
            InvokeProgressChanged(dwprogress);

            // A negative value leaves ShredderProgress at the last non-negative value.
            if (dwprogress < 0)
            {
                _shredderFinished.Set();
                return false;
            }
            return true;
        }

        private static bool FileDeletedCallback(string sfilepath)
        {
            // A null or empty path is not recorded but still raises FileDeleted; native code gets
            // true back in every case.
            if (!String.IsNullOrEmpty(sfilepath))
                FilesDeleted.Add(sfilepath);
            Shredder.InvokeFileDeleted(sfilepath);
            return true;
        }

        /// <summary>
        /// The result of StopShredder is discarded.
        /// </summary>
        public static void Abort()
        {
            StopShredder();
        }

        #endregion

        #region Protected Types

        public delegate void ShredderFileEventDelegate(string filePath);

        public delegate void ShredderProgressDelegate();

        /// <summary>
        /// Values cross to native code as 32-bit integers; BrucesThreePass and DoD3 are aliases, so
        /// they send the same numbers as BRUCE_SCHNEIDER (4) and DO_D_E (3).
        /// </summary>
        public enum DeleteMethods
        {
            Unknown = 0,
            // ReSharper disable once InconsistentNaming
            FAST = 1,
            // ReSharper disable once InconsistentNaming
            GOST = 2,
            // ReSharper disable once InconsistentNaming
            DO_D_E = 3,
            BRUCE_SCHNEIDER = 4,
            // ReSharper disable once InconsistentNaming
            VSITR = 5,
            // ReSharper disable once InconsistentNaming
            DO_D_ECE = 6,
            PETER_GUTMANN = 7,
            NORMAL = 8,
            BrucesThreePass = BRUCE_SCHNEIDER,
            DoD3 = DO_D_E
        }

        #endregion

        #region Callback Declarations

        /// <summary>
        /// Native code passes a wide-character string pointer that the marshaler converts into
        /// sFilePath; the bool result goes back to native code.
        /// </summary>
        public delegate bool DeleteFileCallback([MarshalAs(UnmanagedType.LPWStr)] string sFilePath);

        /// <summary>
        /// The bool result is returned to native code; ProgressChangedCallback answers false only
        /// for a negative dwProgress.
        /// </summary>
        public delegate bool UpdateProgressCallback(int dwProgress);

        #endregion
    }
}
