using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChuckCore.Model;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform.RegexInterpreter;
using EmailCleaner;

namespace ChuckCore.Perform.ActionSteps
{
    /// <summary>
    /// Rewrites the matched content for each FileContentState of a group, as its content pattern's
    /// interpreter and replacement say. A changed content state and its file state count as
    /// successfully changed, a failing one as unsuccessfully changed. Other states, inverted
    /// patterns (the file lacks the content) and files that are gone are not changeable.
    /// </summary>
    public class FileContentReplacementAction : IActionStep
    {
        private readonly CGroup _group;

        public FileContentReplacementAction(CGroup group)
        {
            _group = group;
            NotChangableStates = new List<AbstractState>();
            SuccessfullyChangedFiles = new List<AbstractState>();
            UnsuccessfullyChangedFiles = new List<AbstractState>();
        }

        /// <summary>
        /// Raised before each content state is rewritten, with the number of its entries and those
        /// of the states before it.
        /// </summary>
        public event Action<FileContentState, long> ChangingFileContent;

        public List<AbstractState> NotChangableStates { get; private set; }
        public List<AbstractState> SuccessfullyChangedFiles { get; private set; }
        public List<AbstractState> UnsuccessfullyChangedFiles { get; private set; }

        public void DoAction()
        {
            // This is a running total over changeable states only. States with 3 and 5 entries
            // report 3, then 8.
            long offset = 0;
            foreach (var state in _group.States.GetCopyOfElements().ToList())
            {
                var contentState = state as FileContentState;
                if (contentState == null)
                {
                    NotChangableStates.Add(state);
                    continue;
                }
                // This cast is outside the try, so a content pattern of another type ends the
                // whole action instead of marking one file as failed.
                var pattern = (CFileContentPattern) contentState.FileContentPattern;
                var file = contentState.FileState.FileInfoObject;
                if (pattern.InvertRegex || file == null || !File.Exists(file.FullName))
                {
                    NotChangableStates.Add(contentState);
                    continue;
                }
                // The offset is raised before the event, so the reported total includes the state
                // being rewritten. Skipped states never add to it.
                offset += contentState.NumberOfCountableEntries;
                // The handler is copied first, so an unsubscribe between the check and the call
                // cannot leave a null delegate.
                var handler = ChangingFileContent;
                if (handler != null) handler(contentState, offset);
                // A failure is logged and recorded for this file only, and the loop goes on with
                // the next state.
                try
                {
                    ReplaceContent(pattern, file);
                    SuccessfullyChangedFiles.Add(contentState);
                    // The file state is added once for each of its content states, so a file with
                    // two content states appears twice.
                    SuccessfullyChangedFiles.Add(contentState.FileState);
                }
                catch (Exception ex)
                {
                    // The log can be null. Without it, the failure is only recorded in the list.
                    if (ActionPerformer.Log != null) ActionPerformer.Log.LogException("Error while replacing the content of " + file.FullName, ex);
                    UnsuccessfullyChangedFiles.Add(contentState);
                    UnsuccessfullyChangedFiles.Add(contentState.FileState);
                }
            }
        }

        /// <summary>
        /// Text files are read, replaced and written back in their encoding when the text changed.
        /// The other interpreters do their cleaning in GetReplacedText, given the content the scan
        /// gave them: the regex for mail and jump lists, else nothing.
        /// </summary>
        private static void ReplaceContent(CFileContentPattern pattern, FileInfo file)
        {
            var interpreter = CreateInterpreter(pattern, file);
            if (pattern.RegexType != RegexFileInterpreterType.REGULAR_EXPRESSION && pattern.RegexType != RegexFileInterpreterType.INI_FILE)
            {
                // The return value is ignored and this method writes no file.
                interpreter.GetReplacedText(interpreter is EmailRegexInterpreter || interpreter is JumpListRegexInterpreter ? pattern.ContentRegex : "");
                return;
            }
            string content;
            ReadFileContentAction reader;
            // The reader is closed before the write, but its Encoding and HasPreamble stay
            // readable afterwards.
            using (reader = new ReadFileContentAction(file))
            {
                content = reader.GetContent();
            }
            var replaced = interpreter.GetReplacedText(content);
            // Text that did not change is not written back, so the file's bytes stay as they were.
            // The state still counts as successfully changed.
            if (replaced == content)
                return;
            // The text is encoded again in the encoding that was read. A byte order mark is
            // written only when the file had one.
            var bytes = reader.Encoding.GetBytes(replaced);
            if (reader.HasPreamble)
                bytes = reader.Encoding.GetPreamble().Concat(bytes).ToArray();
            // WriteAllBytes replaces the whole file, so a file that was longer before is cut to
            // the new length.
            File.WriteAllBytes(file.FullName, bytes);
        }

        private static IRegexInterpreter CreateInterpreter(CFileContentPattern pattern, FileInfo file)
        {
            switch (pattern.RegexType)
            {
                case RegexFileInterpreterType.REGULAR_EXPRESSION:
                    return new RegularRegexInterpreter(pattern.ContentRegex, pattern.ContentRegexReplacement, pattern.ContentRegexReplacedGroup);
                case RegexFileInterpreterType.INI_FILE:
                    return new IniFileRegexInterpreter(pattern.ContentRegex, pattern.ContentRegexReplacement);
                case RegexFileInterpreterType.SQLITE_DATABASE:
                    return new SqLiteRegexInterpreter(file, pattern.ContentRegex);
                case RegexFileInterpreterType.OFFICE_FILE_METADATA_CLEANER:
                    return new OfficeFileRegexInterpreter(file, pattern.ContentRegex);
                case RegexFileInterpreterType.WINDOWS_EVENT_LOGS_CLEANER:
                    return new WindowsEventLogsFileRegexInterpreter();
                case RegexFileInterpreterType.WINDOWS_RESORE_POINTS_CLEANER:
                    return new WindowsRestorePointsRegexInterpreter();
                case RegexFileInterpreterType.WINDOWS_INDEX_DAT_BROWSER_HISTORY_CONTENT_CLEANER:
                    return new WindowsBrowserHistoryRegexInterpreter();
                case RegexFileInterpreterType.WINDOWS_RECYCLE_BIN_CLEANER:
                    return new RecycleBinRegexInterpreter();
                case RegexFileInterpreterType.EMAIL_OUTLOOK_CLEANER:
                    return new EmailRegexInterpreter(EmailClients.OUTLOOK);
                case RegexFileInterpreterType.EMAIL_OUTLOOK_EXPRESS_CLEANER:
                case RegexFileInterpreterType.EMAIL_WINMAIL_CLEANER:
                    return new EmailRegexInterpreter(EmailClients.OUTLOOK_EXPRESS);
                case RegexFileInterpreterType.EMAIL_THUNDERBIRD_CLEANER:
                    return new EmailRegexInterpreter(EmailClients.THUNDERBIRD);
                case RegexFileInterpreterType.JUMP_LISTS:
                    return new JumpListRegexInterpreter(ActionPerformer.Log);
                default:
                    // This throws inside ReplaceContent, so an unknown type marks the file as
                    // unsuccessfully changed instead of ending the action.
                    throw new Exception("Unknown file content regex interpreter : " + pattern.RegexType);
            }
        }
    }
}
