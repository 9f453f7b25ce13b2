/*
 * Declares the same entry points as ShredderFilesApi, but against ShredderVolume64.dll, for use in
 * 64-bit processes, and keeps the current run's callback delegates reachable. StartShredder wraps
 * and holds the caller's callbacks with GCHandles before passing them to native code; Lock guards
 * the stored handles, which the next successful start or StopShredder releases.
 */
using System;
using System.Runtime.InteropServices;

namespace Shredder
{
    internal class ShredderFilesApix64
    {
        #region Private  Fields

        /// <summary>
        /// Guards the stored handles against a start and a stop running at once.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// A default GCHandle here has IsAllocated false, meaning no callback from a previous run
        /// is being kept.
        /// </summary>
        private static GCHandle _updateHandle;
        private static GCHandle _deleteHandle;

        #endregion

        public const string SHREDDER_VOLUME_DLL_NAME = @"ShredderVolume64.dll";

        /// <summary>
        /// The path crosses as a null-terminated UTF-16 string; SetLastError keeps the native error
        /// code for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport(SHREDDER_VOLUME_DLL_NAME, EntryPoint = "AddFile", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void AddFile([MarshalAs(UnmanagedType.LPWStr)] string sFilePath);

        [DllImport(SHREDDER_VOLUME_DLL_NAME, EntryPoint = "ClearList", SetLastError = true)]
        public static extern void ClearList();

        /// <summary>
        /// Marshaled as a 32-bit integer plus two bytes and a 16-bit unsigned integer, matching the
        /// 32-bit import.
        /// </summary>
        [DllImport(SHREDDER_VOLUME_DLL_NAME, EntryPoint = "SetMethod", SetLastError = true)]
        public static extern void SetMethod([MarshalAs(UnmanagedType.I4)] Shredder.DeleteMethods iAlgorithm, Byte Data,
                                            Byte FinalData, UInt16 Rewrite);

        [DllImport(SHREDDER_VOLUME_DLL_NAME, EntryPoint = "StopShredderFiles", SetLastError = true)]
        private static extern bool _StopShredder();

        [DllImport(SHREDDER_VOLUME_DLL_NAME, EntryPoint = "StartShredderFiles", SetLastError = true)]
        private static extern bool _StartShredder(Shredder.DeleteFileCallback pIDeleteCallback,
                                                  Shredder.UpdateProgressCallback pProgressCallback);

        public static bool StartShredder(Shredder.DeleteFileCallback pIDeleteCallback,
                                         Shredder.UpdateProgressCallback pProgressCallback)
        {
            // New wrapper delegates are created so the handles below cover the exact objects whose
            // function pointers native code receives.
            Shredder.DeleteFileCallback deleteFileCallBack = pIDeleteCallback.Invoke;
            Shredder.UpdateProgressCallback updateProgressCallback = pProgressCallback.Invoke;

            // Without these handles the garbage collector could reclaim the delegates while native
            // code still calls them during the run.
            GCHandle deleteHandle = GCHandle.Alloc(deleteFileCallBack, GCHandleType.Normal);

            GCHandle updateHandle = GCHandle.Alloc(updateProgressCallback, GCHandleType.Normal);

            bool start = _StartShredder(deleteFileCallBack, updateProgressCallback);
            // Handles are kept only after a successful start, which also means the previous run has
            // ended, so its handles are freed. On failure native code holds nothing: they are freed.
            if (start)
            {
                lock (Lock)
                {
                    if (_updateHandle.IsAllocated) _updateHandle.Free();
                    if (_deleteHandle.IsAllocated) _deleteHandle.Free();
                    _updateHandle = updateHandle;
                    _deleteHandle = deleteHandle;
                }
            }
            else
            {
                deleteHandle.Free();
                updateHandle.Free();
            }
            return start;
        }

        public static bool StopShredder()
        {
            // Frees the handles once the native stop returns, regardless of its result, and resets
            // them to default so IsAllocated stays false and nothing is freed twice.
            bool stop = _StopShredder();
            lock (Lock)
            {
                if (_updateHandle.IsAllocated) _updateHandle.Free();
                _updateHandle = new GCHandle();
                if (_deleteHandle.IsAllocated) _deleteHandle.Free();
                _deleteHandle = new GCHandle();
            }
            return stop;
        }
    }
}
