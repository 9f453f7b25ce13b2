using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EmailCleaner;

namespace ChuckCore.Perform.RegexInterpreter
{
    /// <summary>
    /// Cleans the mail boxes of one mail client through the mail cleaner. The content is the
    /// pattern's regex, matched ignoring case against the box names SENT_BOX, JUNK_BOX and
    /// TRASH_BOX; the mails in the matching boxes are the entries.
    /// </summary>
    public class EmailRegexInterpreter : IRegexInterpreter
    {
        private readonly EmailClients _emailClient;
        private int _entriesCount;

        public EmailRegexInterpreter(EmailClients emailClient)
        {
            _emailClient = emailClient;
        }

        public string GetReplacedText(string text)
        {
            foreach (var postBox in GetPostBoxes(text))
                EmailCleanerWrapper.Instance.CleanEntries(_emailClient, postBox, ActionPerformer.Log);
            return text;
        }

        public bool IsMatch(string content)
        {
            _entriesCount = GetEntriesCount(content);
            return _entriesCount > 0;
        }

        public int GetEntriesCount(string content = null)
        {
            if (content == null)
                return _entriesCount;
            return GetPostBoxes(content).Sum(postBox => EmailCleanerWrapper.Instance.GetCleanableEntriesCount(_emailClient, postBox, ActionPerformer.Log));
        }

        public long GetDataSize(string content)
        {
            return GetPostBoxes(content).Sum(postBox => EmailCleanerWrapper.Instance.GetCleanableEntriesSize(_emailClient, postBox, ActionPerformer.Log));
        }

        private static IEnumerable<PostBoxTypes> GetPostBoxes(string regex)
        {
            return Enum.GetValues(typeof(PostBoxTypes)).Cast<PostBoxTypes>()
                .Where(postBox => postBox != PostBoxTypes.NONE && Regex.IsMatch(postBox.ToString(), regex, RegexOptions.IgnoreCase));
        }
    }
}
