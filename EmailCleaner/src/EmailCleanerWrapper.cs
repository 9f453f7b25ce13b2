using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AbLogger;
using AbProcessManager;
using OutlookCleaner;

namespace EmailCleaner
{
    public class EmailCleanerWrapper : IDisposable
    {
        private static readonly object s_SyncLock = new object();
        private static EmailCleanerWrapper _instance;
        private readonly IDictionary<EmailClients, DateTime> _trashBoxCleanedDate = new Dictionary<EmailClients, DateTime>();
        private readonly IDictionary<int, IEmlCleaner> _cleanerDict = new Dictionary<int, IEmlCleaner>();
        /// <summary>
        /// The start value lies far in the past, so a delayed close check sees a large gap until
        /// the first real call sets this field.
        /// </summary>
        private DateTime _lastOutlookCleanerCall = new DateTime(1971, 1, 1);
        private DateTime _lastWinmailCleanerCall = new DateTime(1971, 1, 1);
        /// <summary>
        /// Set by any Outlook count, size or clean call. Dispose reads it to decide whether to shut
        /// Outlook down.
        /// </summary>
        private bool _outlookScannedOrCleaned;

        private EmailCleanerWrapper()
        {
        }

        /// <summary>
        /// Created lazily under s_SyncLock, so concurrent first callers share one instance.
        /// </summary>
        public static EmailCleanerWrapper Instance
        {
            get
            {
                lock (s_SyncLock)
                {
                    return _instance ?? (_instance = new EmailCleanerWrapper());
                }
            }
        }

        /// <summary>
        /// Throws NotSupportedException for LIVEMAIL and for value 2. OUTLOOK_EXPRESS and
        /// WINDOWS_MAIL share that value, so both are rejected.
        /// </summary>
        public static void isCleanerSupported(EmailClients emailClient)
        {
            if (emailClient == EmailClients.LIVEMAIL || emailClient == EmailClients.OUTLOOK_EXPRESS ||
                emailClient == EmailClients.WINDOWS_MAIL)
            {
                throw new NotSupportedException(
                    String.Format( "That EmailCliener({0}) is not supported.(EmailCleanerWrapper.isCleanerSupported())",
                                  emailClient));
            }
        }

        /// <summary>
        /// Never throws. Any failure is logged when a logger is given, and the count is 0. A client
        /// that is not installed also gives 0.
        /// </summary>
        public int GetCleanableEntriesCount(EmailClients emailClient, PostBoxTypes postBoxType, ErrorHandler logger)
        {
            int count;
            try
            {
                isCleanerSupported(emailClient);
                if (emailClient == EmailClients.OUTLOOK)
                {
                    lock (this)
                    {
                        _lastOutlookCleanerCall = DateTime.Now;
                        _outlookScannedOrCleaned = true;
                    }
                }
                else if (emailClient == EmailClients.OUTLOOK_EXPRESS)
                {
                    lock (this)
                    {
                        _lastWinmailCleanerCall = DateTime.Now;
                    }

                    ScheduleCloseWinmail();
                }
                if (!IsEmailClientInstalled(emailClient, logger))
                {
                    count = 0;
                }
                else
                {
                    IEmlCleaner cleaner = GetCleaner((int) emailClient);

                    // CheckStatus runs before every count read, on both fresh and cached cleaners.
                    cleaner.CheckStatus();
                    switch (postBoxType)
                    {
                        case PostBoxTypes.JUNK_BOX:
                            count = cleaner.GetSpamFolderNumber();
                            break;
                        case PostBoxTypes.NONE:
                            count = 0;
                            break;
                        case PostBoxTypes.SENT_BOX:
                            count = cleaner.GetSentMailsNumber();
                            break;
                        case PostBoxTypes.TRASH_BOX:
                            count = cleaner.GetDeletedObjectsNumber();
                            break;
                        default:
                            count = 0;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (logger != null) logger.LogException("Error checking for emails: " + emailClient + " , " + postBoxType + " : ", ex);
                count = 0;
            }
            return count;
        }

        /// <summary>
        /// The installation check runs outside the try, so an exception it raises reaches the
        /// caller. Later failures are logged and give 0.
        /// </summary>
        public long GetCleanableEntriesSize(EmailClients emailClient, PostBoxTypes postBoxType, ErrorHandler logger)
        {
            if (emailClient == EmailClients.OUTLOOK)
            {
                lock (this)
                {
                    _lastOutlookCleanerCall = DateTime.Now;
                    _outlookScannedOrCleaned = true;
                }
            }
            else if (emailClient == EmailClients.OUTLOOK_EXPRESS)
            {
                lock (this)
                {
                    _lastWinmailCleanerCall = DateTime.Now;
                }

                ScheduleCloseWinmail();
            }

            if (!IsEmailClientInstalled(emailClient, logger))
            {
                return 0;
            }
            try
            {
                isCleanerSupported(emailClient);
                IEmlCleaner cleaner = GetCleaner((int) emailClient);
                cleaner.CheckStatus();
                switch (postBoxType)
                {
                    case PostBoxTypes.JUNK_BOX:
                        return cleaner.GetSpamFolderSpaceUsed();

                    case PostBoxTypes.NONE:
                        return 0;

                    case PostBoxTypes.SENT_BOX:
                        return cleaner.GetSentMailsSpaceUsed();

                    case PostBoxTypes.TRASH_BOX:
                        return cleaner.GetDeletedObjectsSpaceUsed();
                }
                return 0;
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.LogException("Error checking for emails: " + emailClient + " , " + postBoxType + " : ", ex);

                return 0;
            }
        }

        /// <summary>
        /// Same debounce as ScheduleCloseWinmail, but for Outlook.
        /// </summary>
        private void ScheduleCloseOutlook()
        {
            ThreadPool.QueueUserWorkItem(c =>
                                             {
                                                 try
                                                 {
                                                     // Each call queues its own work item and moves the
                                                     // timestamp forward, so only the item queued by the
                                                     // last call closes the program. For example, with
                                                     // calls at t=0s and t=5s, the first item wakes at
                                                     // 10s, sees a 5s gap and does nothing. The second
                                                     // wakes at 15s, sees a 10s gap and closes.
                                                     Thread.Sleep(10000);
                                                     // The close runs while holding this lock. That can
                                                     // take about a second (up to ten 100 ms sleeps), and
                                                     // other callers updating timestamps wait during it.
                                                     lock (this)
                                                     {
                                                         // The threshold is 9 rather than 10 seconds, so a
                                                         // call made at the same moment the item was queued
                                                         // still counts as idle after the 10 second sleep.
                                                         if ((DateTime.Now - _lastOutlookCleanerCall).TotalSeconds > 9)
                                                             TryCloseOutlook();
                                                     }
                                                 }
                                                 catch (Exception)
                                                 {
                                                 }
                                             });
        }

        private void ScheduleCloseWinmail()
        {
            ThreadPool.QueueUserWorkItem(c =>
                                             {
                                                 try
                                                 {
                                                     Thread.Sleep(10000);
                                                     lock (this)
                                                     {
                                                         if ((DateTime.Now - _lastWinmailCleanerCall).TotalSeconds > 9)
                                                             TryCloseWinmail();
                                                     }
                                                 }
                                                 catch (Exception)
                                                 {
                                                 }
                                             });
        }

        /// <summary>
        /// Keyed by the enum's int value, so OUTLOOK_EXPRESS and WINDOWS_MAIL share one cleaner.
        /// Outlook reuses the shared OutlookCleaner singleton. Every other client gets its own
        /// EmlCleaner, created once and then cached.
        /// </summary>
        private IEmlCleaner GetCleaner(int emailClient)
        {
            lock (_cleanerDict)
            {
                if (!_cleanerDict.ContainsKey(emailClient))
                {
                    if (emailClient == (int) EmailClients.OUTLOOK)
                    {
                        _cleanerDict.Add(emailClient, OutlookCleaner.OutlookCleaner.Instance);
                    }
                    else
                    {
                        _cleanerDict.Add(emailClient, new EmlCleaner(emailClient));
                    }
                }
                return _cleanerDict[emailClient];
            }
        }

        /// <summary>
        /// Never throws. Failures are logged when a logger is given. Only one of the three folder
        /// flags is set, and NONE sets none of them.
        /// </summary>
        public void CleanEntries(EmailClients emailClient, PostBoxTypes postBoxType, ErrorHandler logger)
        {
            try
            {
                isCleanerSupported(emailClient);
                IEmlCleaner cleaner = GetCleaner((int) emailClient);
                bool sentbox = postBoxType == PostBoxTypes.SENT_BOX;
                bool spambox = postBoxType == PostBoxTypes.JUNK_BOX;
                bool trashbox = postBoxType == PostBoxTypes.TRASH_BOX;
                switch(emailClient) {
                    case EmailClients.OUTLOOK:
                        lock( this ) {
                            _lastOutlookCleanerCall = DateTime.Now;
                            _outlookScannedOrCleaned = true;
                        }
                        break;
                    case EmailClients.OUTLOOK_EXPRESS:
                        lock( this ) {
                            _lastWinmailCleanerCall = DateTime.Now;
                        }
                        break;
                }

                cleaner.CleanMails(sentbox, trashbox, spambox);
                // If the trash of this client was emptied within the last 10 seconds, cleaning the
                // sent or junk folder empties the trash once more. That keeps a sent/junk clean
                // that follows a trash clean from leaving the trash full again.
                if (!trashbox)
                {
                    lock (_trashBoxCleanedDate)
                    {
                        if (_trashBoxCleanedDate.ContainsKey(emailClient))
                        {
                            TimeSpan interval = DateTime.Now - _trashBoxCleanedDate[emailClient];
                            if (interval.TotalSeconds <= 10D)
                            {
                                cleaner.CleanMails(false, true, false);
                            }
                        }
                    }
                }
                // Only trash cleans record a time, so a sent or junk clean never extends the 10
                // second window.
                if (trashbox)
                {
                    lock (_trashBoxCleanedDate)
                    {
                        if (_trashBoxCleanedDate.ContainsKey(emailClient))
                        {
                            _trashBoxCleanedDate[emailClient] = DateTime.Now;
                        }
                        else
                        {
                            _trashBoxCleanedDate.Add(emailClient, DateTime.Now);
                        }
                    }
                }
                // The timestamp is refreshed after cleaning finishes, so the delayed close counts
                // its 10 seconds from the end of a long clean rather than from its start.
                switch (emailClient)
                {
                    case EmailClients.OUTLOOK:
                        { lock( this ) { _lastOutlookCleanerCall = DateTime.Now; } }
                        break;
                    case EmailClients.OUTLOOK_EXPRESS:
                        { lock( this ) { _lastWinmailCleanerCall = DateTime.Now; } }
                        ScheduleCloseWinmail();
                        break;
                }
            }
            catch (Exception ex)
            {
                if (logger != null) logger.LogException("Error deleting emails: " + emailClient + " , " + postBoxType + " : ", ex);
            }
        }

        /// <summary>
        /// Also disposes the shared Outlook singleton, because it sits in the dictionary like any
        /// other cleaner.
        /// </summary>
        public void Dispose()
        {
            foreach (var kvp in _cleanerDict)
            {
                kvp.Value.Dispose();
            }

            _cleanerDict.Clear();
            //If Outlook was scanned or cleaned for email - force unload Outlook.
            if (_outlookScannedOrCleaned) TryCloseOutlook();
        }

        private static void TryCloseOutlook()
        {
            try
            {
                // It is ok to try to close Outlook always here because there will be no impact when there is no Outlook loaded.
                CloseProcesses(KnownProcess.OUTLOOK);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// First asks the process to exit, up to 5 times with 100 ms pauses. It kills the process
        /// only if it is still running after that, again up to 5 tries. In the worst case this
        /// takes about 1 second, and it returns without error even if the process survives.
        /// </summary>
        private static void CloseProcesses(KnownProcess process)
        {
            for (int tryNumber = 1; tryNumber <= 5; tryNumber++)
            {
                if (!ProcessChecker.IsActive(process))
                {
                    break;
                }
                ProcessChecker.ExitProcess(process);
                Thread.Sleep(100);
            }
            if (!ProcessChecker.IsActive(process))
            {
                return;
            }
            //try kill
            for (int tryNumber = 1; tryNumber <= 5; tryNumber++)
            {
                if (!ProcessChecker.IsActive(process))
                {
                    return;
                }
                ProcessChecker.KillProcess(process);
                Thread.Sleep(100);
            }
        }

        private static void TryCloseWinmail()
        {
            try
            {
                CloseProcesses(KnownProcess.WINMAIL);
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// A null logger is allowed. Only Thunderbird is detected through the file system. Outlook
        /// and Outlook Express are detected by testing whether their cleaner can work.
        /// </summary>
        private static bool IsEmailClientInstalled(EmailClients emailClient, ErrorHandler logger)
        {
            if (logger != null)
                logger.LogInfo("Checking for Email Client installation : " + emailClient);

            // The Thunderbird profile list is looked for in the roaming ApplicationData folder.
            string applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            switch (emailClient)
            {
                case EmailClients.LIVEMAIL:
                    if (logger != null) logger.LogInfo(emailClient + " installed : false");
                    return false;
                case EmailClients.NONE:
                    if (logger != null) logger.LogInfo(emailClient + " installed : false");
                    return false;
                case EmailClients.OUTLOOK:
                    return OutlookCleaner.OutlookCleaner.Instance.IsInteropServiceWorking();
                case EmailClients.OUTLOOK_EXPRESS:
                    // Outlook Express is reported as not installed while Outlook is running.
                    if (ProcessChecker.IsActive(KnownProcess.OUTLOOK))
                    {
                        return false;
                    }
                    return EmlCleaner.CheckOutlookExpressWrapperWorks(logger);
                case EmailClients.THUNDERBIRD:
                    {
                        string path = Path.Combine(applicationData, @"Thunderbird\Profiles.ini");
                        if (logger != null) logger.LogInfo(emailClient + " installed : " + File.Exists(path));
                        return File.Exists(path);
                    }
                default:
                    return false;
            }
        }
    }

    //  Constants

    public enum EmailClients
    {
        /// <summary>
        /// OUTLOOK_EXPRESS and WINDOWS_MAIL are both 2, so a switch or comparison on either one
        /// also matches the other. THUNDERBIRD is 0, which is also the default value of an unset
        /// field of this type.
        /// </summary>
        OUTLOOK = 1,
        OUTLOOK_EXPRESS = 2,
        WINDOWS_MAIL = 2,
        THUNDERBIRD = 0,
        LIVEMAIL = 3,
        NONE = 4
    }
    internal interface IOutlookCleaner
    {
        bool IsOutlookInstalled();

        int GetEmailsCount(OutlookPostBoxType postBox);

        double GetEmailsStorageSize(OutlookPostBoxType postBox);

        void CleanOutlookPostBox(OutlookPostBoxType postBox);

        void SetSilentMode(bool silentModeTurnedOn);
    }

    internal enum OutlookPostBoxType
    {
        SENT_BOX,
        JUNK_BOX,
        TRASH_BOX,
        NONE
    }

    /// <summary>
    /// The order sets the values: SENT_BOX is 0 and NONE is 3.
    /// </summary>
    public enum PostBoxTypes
    {
        SENT_BOX,
        JUNK_BOX,
        TRASH_BOX,
        NONE
    }
}
