using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using ChuckCore.Perform;
using Timer = System.Timers.Timer;

namespace ChuckCore.Helpers
{
    /// <summary>
    /// Finds files under a drive-rooted path whose parts may be wildcard folder names, skipping
    /// reparse points and stopping once the timeout passes.
    /// </summary>
    public class FileFinder
    {
        private readonly long _executionTimeout;
        /// <summary>
        /// Set from the timer thread and read by the search thread; it is reset at the start of
        /// every FindFiles call.
        /// </summary>
        private bool _forceStop;

        /// <summary>
        /// Returns whether true if the maximum execution timeout has been reached.
        /// </summary>
        public bool TimeoutReached
        {
            get { return _forceStop; }
        }

        /// <summary>
        /// This event is raised when ExecutionTimeout is reached.
        /// </summary>
        public event EventHandler ExcecutionTimeoutReached;

        private void InvokeExcecutionTimeoutReached(EventArgs e)
        {
            //---Thread-Safety-way
            EventHandler eventHanlder = ExcecutionTimeoutReached;
            if (eventHanlder != null)
            {
                eventHanlder(this, e);
            }
        }

        public FileFinder(long executionTimeoutInMs)
        {
            if (executionTimeoutInMs <= 0)
            {
                // Zero or negative timeouts are rejected because the timer interval has to be
                // positive.
                throw new ArgumentException("Value is too small", "executionTimeoutInMs");
            }
            _executionTimeout = executionTimeoutInMs;
        }

        public IEnumerable<FileInfo> FindFiles(string directory, string fileRegex)
        {
            _forceStop = false;
            var retVal = new List<FileInfo>();

            // Example: C:\Users\*\Temp gives C:, Users, * and Temp.
            var splitDirectory = directory.Split(new[] {'\\'}, StringSplitOptions.RemoveEmptyEntries);

            var timer = new Timer(_executionTimeout);
            try
            {
                timer.Elapsed += TimerTick;

                lock (this)
                {
                    timer.Start();
                }

                timer.Start();
                // Once the timeout fires, the search stops going deeper and returns the partial
                // results gathered so far; check TimeoutReached to tell them apart.
                retVal.AddRange(FindFilesRecursively(splitDirectory, fileRegex, 0));
                timer.Stop();

                return retVal;
            }
            finally
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
            }

        }

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            var timer = sender as Timer;
            if (timer == null)
            {
                throw new Exception("Timer is null");
            }

            // Unsubscribing makes the handler run only once for this timer.
            timer.Elapsed -= TimerTick;

            lock (this)
            {
                if (timer.Enabled)
                {
                    timer.Stop();
                }
            }

            // The event is raised on the timer thread, not on the caller's thread.
            _forceStop = true;
            InvokeExcecutionTimeoutReached(e);
        }

        private IEnumerable<FileInfo> FindFilesRecursively(string[] splitDirectory, string fileRegex, int i, DirectoryInfo baseDirectory = null)
        {
            if (_forceStop)
            {
                return new List<FileInfo>();
            }

            if (baseDirectory == null)
            {
                // Es ist die Basis
                if (i != 0)
                {
                    throw new ArgumentException("BaseDir == null but i!=0");
                }
                // The first part must be a drive such as C:; relative and UNC paths are rejected.
                if (splitDirectory[i].Length < 2)
                {
                    throw new ArgumentException("splitDirectory[0].Length<2!");
                }
                if (splitDirectory[0][1] != ':')
                {
                    throw new ArgumentException("splitDirectory[0][1]!=':'" + splitDirectory[0]);
                }

                // Setze die Basis
                baseDirectory = new DirectoryInfo(splitDirectory[0] + @"\");
                return FindFilesRecursively(splitDirectory, fileRegex, i + 1, baseDirectory);
            }

            // Überprüfe ob BaseDir link oder reparse point
            if (IsReparsePoint(baseDirectory.FullName))
            {
                return new List<FileInfo>();
            }

            // Schaue ob alle Verzeichnisse abgearbeitet wurden
            if (i < splitDirectory.Length)
            {
                IEnumerable<DirectoryInfo> subdirs = GetMatchingSubdirs(splitDirectory, i, baseDirectory);
                var retVal = new List<FileInfo>();

                foreach (DirectoryInfo currentSubDir in subdirs)
                {
                    retVal.AddRange(FindFilesRecursively(splitDirectory, fileRegex, i + 1, currentSubDir));
                }

                // Falls das gewünschte Verzeichnis ein Wildcard enthält
                if (splitDirectory[i].Equals("*"))
                {
                    retVal.AddRange(LookForFilesInDir(baseDirectory, fileRegex));
                }

                return retVal;
            }
            else
            {
                return LookForFilesInDir(baseDirectory, fileRegex);
            }
        }

        private static bool IsReparsePoint(string fullName)
        {
            try
            {
                return (File.GetAttributes(fullName) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
            }
            catch
            {
                // An unreadable folder counts as a link, so the search skips it instead of
                // failing.
                return true;
            }
        }

        private static IEnumerable<FileInfo> LookForFilesInDir(DirectoryInfo baseDirectory, string fileRegex)
        {
            // Überprüfe ob BaseDir link oder reparse point
            if (IsReparsePoint(baseDirectory.FullName))
            {
                return new List<FileInfo>();
            }
            try
            {
                // Returns the array of matches; read errors are logged and give an empty result.
                return baseDirectory.GetFiles(fileRegex, SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex)
            {
                ActionPerformer.Log.LogInfo("Can't read directory " + baseDirectory.FullName, ex);
                return new List<FileInfo>();
            }
        }

        private IEnumerable<DirectoryInfo> GetMatchingSubdirs(string[] splitDirectory, int i,
                                                              DirectoryInfo baseDirectory)
        {
            // Überprüfe ob BaseDir link oder reparse point
            if (IsReparsePoint(baseDirectory.FullName))
            {
                return new List<DirectoryInfo>();
            }

            string subdirName = splitDirectory[i];

            // A part ending in * matches the folders at this level and also their entire subtrees,
            // so the next part is searched at any depth below.
            IEnumerable<DirectoryInfo> subdirs = subdirName.EndsWith("*")
                ? GetAllSubdirsRecursion(baseDirectory, subdirName)
                : GetAllSubdirsNoRecursion(baseDirectory, subdirName);
            return subdirs;
        }

        private IEnumerable<DirectoryInfo> GetAllSubdirsRecursion(DirectoryInfo baseDirectory, string subdirName)
        {
            // Überprüfe ob BaseDir link oder reparse point
            if (IsReparsePoint(baseDirectory.FullName))
            {
                return new List<DirectoryInfo>();
            }

            var retVal = new List<DirectoryInfo>();

            if (_forceStop)
            {
                return retVal;
            }

            try
            {
                // Get all recursively fitting subdirs
                IEnumerable<DirectoryInfo> fittingSubdirs = GetAllSubdirsNoRecursion(baseDirectory, subdirName);
                retVal.AddRange(fittingSubdirs);
                foreach (DirectoryInfo fittingSubdir in fittingSubdirs)
                {
                    try
                    {
                        var subdirs = GetSubtreeOfDirectory(fittingSubdir);
                        // The subtree starts with the fitting subdir, which is already listed.
                        subdirs.Remove(fittingSubdir);
                        retVal.AddRange(subdirs);
                    }
                    catch (Exception ex)
                    {
                        ActionPerformer.Log.LogInfo("(1) Can't read subdirs of " + fittingSubdir.FullName, ex);
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                ActionPerformer.Log.LogInfo("(2) Can't read subdirs of " + baseDirectory.FullName, ex);
                return new List<DirectoryInfo>();
            }
        }

        private static IEnumerable<DirectoryInfo> GetAllSubdirsNoRecursion(DirectoryInfo baseDirectory,
                                                                           string subdirName)
        {
            return GetAllSubdirsNoRecursionRegex(baseDirectory, subdirName);
        }

        private static IEnumerable<DirectoryInfo> GetAllSubdirsNoRecursionRegex(DirectoryInfo baseDirectory,
                                                                           string subdirName)
        {
            // Only * is a wildcard and becomes .*; other regex characters in the name keep their
            // regex meaning. Matching ignores case. Example: Temp* becomes ^Temp.*$.
            System.Text.RegularExpressions.Regex containsPattern = subdirName.Contains("*") ? new System.Text.RegularExpressions.Regex("^" + subdirName.Replace("*", ".*") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase) : null;

            var subDirectoryInfoList = new List<DirectoryInfo>();
            // Versuche erstmal die Directories zu ermitteln
            try
            {
                foreach (DirectoryInfo info in baseDirectory.GetDirectories())
                {
                    try
                    {
                        if (containsPattern == null)
                        {
                            if (info.Name.Equals(subdirName, StringComparison.CurrentCultureIgnoreCase)
                                && !IsReparsePoint(info.FullName))
                            {
                                subDirectoryInfoList.Add(info);
                            }
                        }
                        else
                        {
                            if (containsPattern.IsMatch(info.Name)
                                && !IsReparsePoint(info.FullName))
                            {
                                subDirectoryInfoList.Add(info);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ActionPerformer.Log.LogInfo("(8) Can't read subdirs of " + baseDirectory.FullName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ActionPerformer.Log.LogInfo("(3) Can't read subdirs of " + baseDirectory.FullName, ex);
            }
            return subDirectoryInfoList;
        }

        private IList<DirectoryInfo> GetSubtreeOfDirectory(DirectoryInfo baseDir,
                                                           IList<DirectoryInfo> visitedDirs = null)
        {
            if (_forceStop)
            {
                return new List<DirectoryInfo>();
            }

            // Überprüfe ob BaseDir link oder reparse point
            if (IsReparsePoint(baseDir.FullName))
            {
                return new List<DirectoryInfo>();
            }

            if (visitedDirs == null)
            {
                visitedDirs = new List<DirectoryInfo>();
            }

            // Contains compares DirectoryInfo references, so this check only catches the same
            // object appearing twice, not the same path reached again.
            if (visitedDirs.Contains(baseDir))
            {
                return visitedDirs;
            }

            visitedDirs.Add(baseDir);
            try
            {
                DirectoryInfo[] subdirs = baseDir.GetDirectories();

                foreach (DirectoryInfo subdir in subdirs)
                {
                    try
                    {
                        GetSubtreeOfDirectory(subdir, visitedDirs);
                    }
                    catch (Exception ex)
                    {
                        ActionPerformer.Log.LogInfo("(4) Can't read subdirs of " + subdir.FullName, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ActionPerformer.Log.LogInfo("(5) Can't read subdirs of " + baseDir.FullName, ex);
            }
            // The result holds baseDir itself followed by its descendants in depth-first order.
            return visitedDirs;
        }
    }
}
