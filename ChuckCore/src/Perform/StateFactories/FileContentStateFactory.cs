using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChuckCore.Model;
using ChuckCore.Model.Enums;
using EmailCleaner;
using ChuckCore.Helpers;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform.ActionSteps;
using ChuckCore.Perform.RegexInterpreter;

namespace ChuckCore.Perform.StateFactories {
    /// <summary>
    /// Creates a FileContentState for each file found by the parent file pattern whose content
    /// matches, or with InvertRegex set does not match, the content regex.
    /// </summary>
    internal class FileContentStateFactory : StateFactory<CFileContentPattern, FileContentState> {
        /// <summary>
        /// The three caches share one key and are guarded by a lock on this dictionary; a key
        /// present in it is always present in the other two.
        /// </summary>
        private readonly Dictionary<string, bool> _regexContentMatchResultsCache = new Dictionary<string, bool>();
        private readonly Dictionary<string, int> _regexContentMatchResultsEntriesCountCache = new Dictionary<string, int>();
        private readonly Dictionary<string, long> _regexContentMatchResultsEntriesSizeCache = new Dictionary<string, long>();
        private readonly List<FileState> _fileStates;
        private static int count;

        public FileContentStateFactory(CFileContentPattern pattern, List<FileState> fileStates) : base(pattern) {
        	_fileStates = fileStates;
        }

        internal override void ExecuteScanForPattern() {
            try
            {
                foreach (var fileState in _fileStates.Where(fileState => fileState.FilePattern.Id == Pattern.ParentFilePatternId))
                {
                    try
                    {
                        var fi = fileState.FileInfoObject;
                        // A missing file gets no state; the scan goes on with the next file.
                        if (!fi.Exists) continue;
                        bool fileContainsRegex;
                        int fileContentEntries;
                        long fileContentSize;
                        if (Pattern.InvertRegex)
                            fileContainsRegex = !CheckFileContainsRegex(fi, out fileContentEntries, out fileContentSize);
                        else
                            fileContainsRegex = CheckFileContainsRegex(fi, out fileContentEntries, out fileContentSize);

                        // Files that do not meet the match rule get no state.
                        if (!fileContainsRegex) continue;

                        var fileContentState = new FileContentState(Pattern, fileState, fileContentEntries, fileContentSize);
                        AddState(fileContentState, true);
                    }
                    catch (Exception ex)
                    {
                        // A failure in one file is logged and the loop goes on with the next file.
                        ActionPerformer.Log.LogException($"Error while scanning for patterns in file {fileState.FileInfoObject.FullName}'.", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ActionPerformer.Log.LogException("Error while scanning for patterns.", ex);
                // Rethrowing the caught exception this way resets its stack trace.
                throw ex;
            }
        }


        /// <summary>
        /// Entry count and size are reported for the raw match even when InvertRegex flips the
        /// result.
        /// </summary>
        private bool CheckFileContainsRegex(FileInfo fi, out int fileContentEntries, out long fileContentSize)
        {
            using (var readFileContentAction = new ReadFileContentAction(fi))
            {
                // The key joins path and regex in lower case, e.g. "c:\a.txt+foo", so the same
                // file and regex is only evaluated once whatever the case.
                var key = fi.FullName.ToLowerInvariant() + "+" + Pattern.ContentRegex.ToLowerInvariant();
                lock (_regexContentMatchResultsCache)
                {
                    if (_regexContentMatchResultsCache.ContainsKey(key))
                    {
                        {
                            fileContentEntries = _regexContentMatchResultsEntriesCountCache[key];
                            fileContentSize = _regexContentMatchResultsEntriesSizeCache[key];
                            return _regexContentMatchResultsCache[key];
                        }
                    }
                }

                // Only the regex and INI interpreters read the file text; the others get an empty
                // string, or the regex itself for mail and jump lists.
                var createContentFromFile = Pattern.RegexType == RegexFileInterpreterType.REGULAR_EXPRESSION || Pattern.RegexType == RegexFileInterpreterType.INI_FILE;
                var regexContent = createContentFromFile ? readFileContentAction.GetContent() : "";
                IRegexInterpreter regexInterpreter;
                switch (Pattern.RegexType) {
                    case RegexFileInterpreterType.REGULAR_EXPRESSION:
                        regexInterpreter = new RegularRegexInterpreter(Pattern.ContentRegex, Pattern.ContentRegexReplacement, Pattern.ContentRegexReplacedGroup);
                        break;
                    case RegexFileInterpreterType.INI_FILE:
                        regexInterpreter = new IniFileRegexInterpreter(Pattern.ContentRegex, Pattern.ContentRegexReplacement);
                        break;
                    case RegexFileInterpreterType.SQLITE_DATABASE:
                        regexInterpreter = new SqLiteRegexInterpreter(fi, Pattern.ContentRegex);
                        break;
                    case RegexFileInterpreterType.OFFICE_FILE_METADATA_CLEANER:
                        regexInterpreter = new OfficeFileRegexInterpreter(fi, Pattern.ContentRegex);
                        break;
                    case RegexFileInterpreterType.WINDOWS_EVENT_LOGS_CLEANER:
                        regexInterpreter = new WindowsEventLogsFileRegexInterpreter();
                        break;
                    case RegexFileInterpreterType.WINDOWS_RESORE_POINTS_CLEANER:
                        regexInterpreter = new WindowsRestorePointsRegexInterpreter();
                        break;
                    case RegexFileInterpreterType.WINDOWS_INDEX_DAT_BROWSER_HISTORY_CONTENT_CLEANER:
                        regexInterpreter = new WindowsBrowserHistoryRegexInterpreter();
                        break;
                    case RegexFileInterpreterType.WINDOWS_RECYCLE_BIN_CLEANER:
                        regexInterpreter = new RecycleBinRegexInterpreter();
                        break;
                    case RegexFileInterpreterType.EMAIL_OUTLOOK_CLEANER:
                        regexInterpreter = new EmailRegexInterpreter(EmailClients.OUTLOOK);
                        regexContent = Pattern.ContentRegex;
                        break;
                    case RegexFileInterpreterType.EMAIL_OUTLOOK_EXPRESS_CLEANER:
                        regexInterpreter = new EmailRegexInterpreter(EmailClients.OUTLOOK_EXPRESS);
                        regexContent = Pattern.ContentRegex;
                        break;
                    case RegexFileInterpreterType.EMAIL_WINMAIL_CLEANER:
                        // WinMail is handled by the Outlook Express interpreter.
                        regexInterpreter = new EmailRegexInterpreter(EmailClients.OUTLOOK_EXPRESS);
                        regexContent = Pattern.ContentRegex;
                        break;
                    case RegexFileInterpreterType.EMAIL_THUNDERBIRD_CLEANER:
                        regexInterpreter = new EmailRegexInterpreter(EmailClients.THUNDERBIRD);
                        regexContent = Pattern.ContentRegex;
                        break;
                    case RegexFileInterpreterType.JUMP_LISTS:
                        regexInterpreter = new JumpListRegexInterpreter(ActionPerformer.Log);
                        regexContent = Pattern.ContentRegex;
                        break;
                    default:
                        // An unhandled RegexType throws and is logged by the caller for this file
                        // only.
                        throw new Exception("Unknown file content regex interpreter : " + Pattern.RegexType);
                }
                var regexIsMatch = regexInterpreter.IsMatch(regexContent);

                fileContentSize = 0;
                // Mail interpreters count entries from the regex; the others count from their own
                // state after IsMatch.
                if (regexInterpreter is EmailRegexInterpreter)
                    fileContentEntries = regexInterpreter.GetEntriesCount(regexContent);
                else
                    fileContentEntries = regexInterpreter.GetEntriesCount();

                fileContentSize = regexInterpreter.GetDataSize(regexContent);

                // Stored after the lock is released, so two threads may both evaluate the same
                // key; the last result wins.
                AddResultToRegexResults(key, regexIsMatch, fileContentEntries, fileContentSize);
                return regexIsMatch;
            }
        }

        private void AddResultToRegexResults(string key, bool isMatch, int entriesCount, long dataSize) {
            lock (_regexContentMatchResultsCache) {
                if (_regexContentMatchResultsEntriesCountCache.ContainsKey(key)) _regexContentMatchResultsEntriesCountCache[key] = entriesCount; else _regexContentMatchResultsEntriesCountCache.Add(key, entriesCount);
                if (_regexContentMatchResultsCache.ContainsKey(key)) _regexContentMatchResultsCache[key] = isMatch; else _regexContentMatchResultsCache.Add(key, isMatch);
                if (_regexContentMatchResultsEntriesSizeCache.ContainsKey(key)) _regexContentMatchResultsEntriesSizeCache[key] = dataSize; else _regexContentMatchResultsEntriesSizeCache.Add(key, dataSize);
            }
        }
    }
}
