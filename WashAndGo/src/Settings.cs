/*
 * Exposes application settings as static properties, each reading and writing one named entry in a
 * SettingsKeeper that uses the local-machine registry, with a default returned when the entry is
 * absent. Enums and dates are stored as integers or strings and converted back on read, and
 * several getters map unknown integers to a fallback. The language is cached in a static field
 * after its first load and announced through LanguageChanged when set. Setting AutoCleaning also
 * removes and recreates scheduled tasks and starts or stops the background cleaner, reading
 * AutoCleaningOwnTiming for custom schedules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AbSettingsKeeper;
using AbFlexTrans;
using WashAndGo.Api;
using System.Windows;
using Shredder;
namespace WashAndGo
{
    class Settings
    {
        #region members
        /// <summary>
        /// This is the single store for every property. Each getter reads it anew, so only the
        /// language is cached in memory.
        /// </summary>
        private static SettingsKeeper s_settings = new SettingsKeeper(AbSettingsKeeper.Managers.ManagerType.RegistryLocalMachine, Settings.ApplicationName, true);
        private static AbFlexTrans.AbFlexTrans m_aft = new AbFlexTrans.AbFlexTrans();
        /// <summary>
        /// Null until Language is first read; afterwards it holds the loaded or guessed language,
        /// or whatever the setter last assigned.
        /// </summary>
        private static LanguageInfo s_language = null;
        /// <summary>
        /// Replacing this store redirects all later reads and writes, including DeleteMethod and
        /// AutoCleaning, which use the backing field directly.
        /// </summary>
        public static SettingsKeeper SettingsKeeper { get { return s_settings; } set { s_settings = value; } } //needed for updater

        /// <summary>
        /// notifies, that a new language was set
        /// </summary>
        public static event EventHandler LanguageChanged;
        #endregion members

        #region variables

        //Application Settings
        public static string ApplicationName { get { return "WashAndGo"; } }

        /// <summary>
        /// Path where the Backups will be saved
        /// </summary>
        private static string getStdBackupFolder()
        {
            // Starts the default backup path in the user's Documents folder and makes sure a
            // backslash separates it from the fixed subfolder appended below.
            string backupPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (!backupPath.EndsWith(@"\"))
                backupPath = backupPath.Insert(backupPath.Length, @"\");
            backupPath = backupPath.Insert(backupPath.Length, @"Obrotia\WashAndGo\Backups\");
            return backupPath;
        }
        /// <summary>
        /// Gets/Sets the absolute path of the backup folder
        /// </summary>
        public static string BackupFolder
        {
            get
            {
                // The stored path wins and the default is used only when no entry exists. Either
                // way the folder is created on read, so callers can write into it at once.
                string backupFolder = SettingsKeeper.GetValue("BackupFolder", getStdBackupFolder());

                if (!System.IO.Directory.Exists(backupFolder))
                    System.IO.Directory.CreateDirectory(backupFolder);


                return backupFolder;
            }
            set
            {
                // Stored paths always end in a backslash, so D:\Backups is saved as D:\Backups\. A
                // null value throws here.
                string val = value;
                if (!val.EndsWith(@"\"))
                    val = val.Insert(val.Length, @"\");
                SettingsKeeper.SetEntry("BackupFolder", val);
                // Keeps the backup component's default in step with the saved setting; the getter
                // does not push its value there.
                Backup.DefaultBackupFolder = val;
            }
        }


        /// <summary>
        /// Gets/Sets the Language
        /// </summary>
        
        public static LanguageInfo Language
        {
            get
            {
                // Loads lazily: first the language saved in the store, then an automatic guess
                // when none is saved. The result is cached for all later reads.
                if (s_language == null)
                {
                    s_language = m_aft.GetLanguage(SettingsKeeper);
                    if (s_language == null)
                    {
                        s_language = m_aft.GetBestLanguageAutoGuess();
                    }
                }
                return s_language;
            }
            set
            {
                s_language = value;
                // Persists the choice before notifying, so handlers that read the store see the
                // new language. The event passes a null sender and null args.
                m_aft.SaveLanguage(SettingsKeeper, s_language);
                if (LanguageChanged != null) LanguageChanged(null, null);
            }
        }
        /// <summary>
        /// Gets all available languages
        /// </summary>
        public static LanguageInfo[] GetLanguages()
        {
            // ToArray builds a new array on each call, so callers cannot alter the internal list
            // through it.
            return m_aft.AllLanguages.ToArray();
        }

        /// <summary>
        /// Exceptions
        /// </summary>
        public static List<Dialog.SearchException> SearchExceptions
        {
            get
            {
                string SaveData = SettingsKeeper.GetValue("SearchExceptions", "");
                // An empty or whitespace entry yields the built-in default list from FromStd.
                // Otherwise the stored text is deserialized back into the list type the setter
                // wrote.
                return (string.IsNullOrWhiteSpace(SaveData)) ? Dialog.SearchException.FromStd() : (List<Dialog.SearchException>)SerializationHelper.Deserialize(typeof(List<Dialog.SearchException>), SaveData);
            }
            set
            {
                // Serializes the whole list into one string entry, which the getter reverses with
                // the same helper and type.
                SettingsKeeper.SetEntry("SearchExceptions", SerializationHelper.Serialize(value));
            }
        }

        /// <summary>
        /// Ob in der Registry gesucht werden soll
        /// </summary>
        public static bool ScanRegistry
        {
            get { return SettingsKeeper.GetValue("ScanRegistry", true); }
            set { SettingsKeeper.SetEntry("ScanRegistry", value); }
        }

        /// <summary>
        /// Starts cleaning at start up.
        /// </summary>
        public static bool StartCleaningOnStartUp
        {
            get { return SettingsKeeper.GetValue("StartCleaningOnStartUp", true); }
            set { SettingsKeeper.SetEntry("StartCleaningOnStartUp", value); }
        }

        /// <summary>
        /// Date of last Update check
        /// </summary>
        public static DateTime LastUpdateCheck
        {
            // Stored as culture-dependent ToString text and read back with DateTime.Parse. With no
            // entry, a fixed early date is returned.
            get { return DateTime.Parse(SettingsKeeper.GetValue("LastUpdateCheck", (new DateTime(2000, 1, 1, 1, 1, 1)).ToString())); }
            set { SettingsKeeper.SetEntry("LastUpdateCheck", value.ToString()); }
        }
        /// <summary>
        /// Which delete method will be used
        /// </summary>
        public static Shredder.Shredder.DeleteMethods DeleteMethod
        {
            // Persisted as its integer. The getter casts back without checking, so an out-of-range
            // integer comes through as an undefined enum value.
            get { return (Shredder.Shredder.DeleteMethods)s_settings.GetValue("DeleteMethode", (int)Shredder.Shredder.DeleteMethods.DoD3); }
            set { s_settings.SetEntry("DeleteMethode", (int)value); }
        }
        /// <summary>
        /// Soll das Programm beim ersten Start den Web-Browser automatisch Initialisieren
        /// </summary>
        public static bool DoInitQuestions
        {
            get { return SettingsKeeper.GetValue("DoInitQuestions", true); }
            set { SettingsKeeper.SetEntry("DoInitQuestions", value); }
        }
        /// <summary>
        /// Set a password to prevent changing settings
        /// </summary>
        public static string Password
        {
            get { return SettingsKeeper.GetValue("Password", ""); }
            set { SettingsKeeper.SetEntry("Password", value); }
        }
        /// <summary>
        /// Has the program a password saved?
        /// </summary>
        public static bool HasBackupPassword
        {
            // True only if the backup password is neither empty nor whitespace.
            get { return !string.IsNullOrWhiteSpace(BackupPassword); }
        }
        /// <summary>
        /// Backup password
        /// </summary>
        public static string BackupPassword
        {
            get { return SettingsKeeper.GetValue("BackupPassword", ""); }
            set { SettingsKeeper.SetEntry("BackupPassword", value); }
        }

        /// <summary>
        /// Has the program a password saved?
        /// </summary>
        public static bool HasPassword
        {
            // Suppose a password is set and PasswordOwnerNeedPassword is false: the account stored
            // in PasswordOwner gets false, and any other Windows account gets true. With the flag
            // true, every account gets true.
            get { return !string.IsNullOrWhiteSpace(Password) && (PasswordOwnerNeedPassword || PasswordOwner != System.Security.Principal.WindowsIdentity.GetCurrent().Name); }
        }

        /// <summary>
        /// Change settings, despite having set settings password
        /// </summary>
        public static bool PasswordOwnerNeedPassword
        {
            get { return SettingsKeeper.GetValue("PasswordOwnerNeedPassword", true); }
            set { SettingsKeeper.SetEntry("PasswordOwnerNeedPassword", value); }
        }

        /// <summary>
        /// Windows account name that HasPassword compares against the current identity; it is empty
        /// by default.
        /// </summary>
        public static string PasswordOwner
        {
            get { return SettingsKeeper.GetValue("PasswordOwner", System.String.Empty); }
            set { SettingsKeeper.SetEntry("PasswordOwner", value); }
        }

        /// <summary>
        /// Should the program create Backups?
        /// </summary>
        public static bool UseBackups
        {
            get { return SettingsKeeper.GetValue("UseBackups", true); }
            set { SettingsKeeper.SetEntry("UseBackups", value); }
        }

        /// <summary>
        /// Ob es regelmäßig nach Updates gesucht werden soll
        /// </summary>
        public static bool CheckForUpdates
        {
            get { return SettingsKeeper.GetValue("CheckForUpdates", true); }
            set { SettingsKeeper.SetEntry("CheckForUpdates", value); }
        }
        /// <summary>
        /// How many Backups should be saved on the system (set 0 to save all Backups).
        /// </summary>
        public static int SaveBackups
        {
            // Defaults to two when no entry exists.
            get { return SettingsKeeper.GetValue("SaveBackups", 2); }
            set { SettingsKeeper.SetEntry("SaveBackups", value); }
        }
        /// <summary>
        /// With which file size in GB should the cleaning process be skipped (0=unlimited).
        /// </summary>
        public static int MaxFileSizeInGB
        {
            // Whole gigabytes only, defaulting to 1 when unset.
            get { return SettingsKeeper.GetValue("MaxFileSizeInGB", 1); }
            set { SettingsKeeper.SetEntry("MaxFileSizeInGB", value); }
        }
        /// <summary>
        /// Display LiteReg after deleting files?
        /// </summary>
        public static bool DisplayLiteReg
        {
            get
            {
                // Minus one marks that no choice was made yet. The first read rolls a number from
                // 0 to 99 and stores it, so every later read returns the same answer.
                int r = SettingsKeeper.GetValue("DisplayLiteReg", -1);
                if (r == -1)
                {
                    Random dice = new Random();
                    r = dice.Next(0, 100);
                    SettingsKeeper.SetEntry("DisplayLiteReg", r);
                }
                // Even rolls show LiteReg and odd rolls do not, an even split. For example, a
                // stored 42 returns true and 17 returns false.
                return r % 2 == 0 ? true : false;
            }
        }

        /// <summary>
        /// Last cleaning process
        /// </summary>
        public static DateTime LastClean
        {
            // Round-trips through ToString and Convert.ToDateTime under the current culture; with
            // no entry the result is DateTime.MinValue.
            get { return Convert.ToDateTime(SettingsKeeper.GetValue("LastClean", DateTime.MinValue.ToString())); }
            set { SettingsKeeper.SetEntry("LastClean", value.ToString()); }
        }

        /// <summary>
        /// Last Cleaning on Idle (not on startup!)
        /// </summary>
        public static DateTime IdleCleanDate
        {
            // Only the date part is kept, both on write and in the default, so the value never
            // carries a time of day.
            get { return Convert.ToDateTime(SettingsKeeper.GetValue("IdleCleanDate", new DateTime(2000, 1, 1).Date.ToString() )); }
            set { SettingsKeeper.SetEntry("IdleCleanDate", value.Date.ToString()); }
        }

        /// <summary>
        /// Displays ballon tips in the task bar icon
        /// </summary>
        public static bool ShowBalloonTips
        {
            get { return SettingsKeeper.GetValue("ShowBalloonTips", true); }
            set { SettingsKeeper.SetEntry("ShowBalloonTips", value); }
        }

        /// <summary>
        /// Zeigt den Dialog bezüglich des Schließens des Browser's an
        /// </summary>
        public static bool ShowBrowserActionDialog
        {
            get { return SettingsKeeper.GetValue("ShowBrowserActionDialog", true); }
            set { SettingsKeeper.SetEntry("ShowBrowserActionDialog", value); }
        }

        /// <summary>
        /// Setting der aktuellen Aktion (Schließen oder Ignorieren von laufendem Browser) während der Benutzers einen Bereinigungsvorgang startet
        /// </summary>
        public static Dialog.CloseBrowser.Actions BrowserAction
        {
            get
            {
                // A missing entry, or any stored integer other than the two known actions, falls
                // back to IgnoreBrowser.
                int value = SettingsKeeper.GetValue("BrowserAction", (int)Dialog.CloseBrowser.Actions.IgnoreBrowser);
                switch ((Dialog.CloseBrowser.Actions)value)
                {
                    case Dialog.CloseBrowser.Actions.CloseBrowser:
                        return Dialog.CloseBrowser.Actions.CloseBrowser;
                    case Dialog.CloseBrowser.Actions.IgnoreBrowser:
                        return Dialog.CloseBrowser.Actions.IgnoreBrowser;
                    default:
                        return Dialog.CloseBrowser.Actions.IgnoreBrowser;
                }
            }
            set { SettingsKeeper.SetEntry("BrowserAction", (int)value); }
        }

        /// <summary>
        /// Setting der aktuellen Aktion (Schließen oder Ignorieren von laufendem EMail Client) während der Benutzers einen Bereinigungsvorgang startet
        /// </summary>
        public static Dialog.CloseEmailClient.Actions EmailClientAction
        {
            get
            {
                // Follows the same pattern as BrowserAction: missing or unknown integers become
                // IGNORE_EMAIL_CLIENT.
                int value = SettingsKeeper.GetValue("EmailClientAction", (int)Dialog.CloseEmailClient.Actions.IGNORE_EMAIL_CLIENT);
                switch ((Dialog.CloseEmailClient.Actions)value)
                {
                    case Dialog.CloseEmailClient.Actions.CLOSE_EMAIL_CLIENT:
                        return Dialog.CloseEmailClient.Actions.CLOSE_EMAIL_CLIENT;
                    case Dialog.CloseEmailClient.Actions.IGNORE_EMAIL_CLIENT:
                        return Dialog.CloseEmailClient.Actions.IGNORE_EMAIL_CLIENT;
                    default:
                        return Dialog.CloseEmailClient.Actions.IGNORE_EMAIL_CLIENT;
                }
            }
            set { SettingsKeeper.SetEntry("EmailClientAction", (int)value); }
        }

        /// <summary>
        /// Values are persisted as integers under AutoClean, so reordering the members changes what
        /// existing stored settings mean.
        /// </summary>
        public enum AutoClean {None, OwnSchedule, OnStartup,InBackground, OnIdle};
        /// <summary>
        /// Start cleaning automatically
        /// </summary>
        public static AutoClean AutoCleaning
        {
            get { return (AutoClean)s_settings.GetValue("AutoClean", (int)AutoClean.None); }
            set
            {
                try
                {
                    // Reads the old mode, still stored at this point, and removes only that mode's
                    // scheduled task. Leaving InBackground also stops the background cleaner and
                    // hides the tray icon.
                    if (AutoCleaning == AutoClean.OnStartup)
                        AbScheduler.ScheduleTask.RemoveJobFromScheduler("WashAndGoNGStart");
                    else if (AutoCleaning == AutoClean.OnIdle)
                        AbScheduler.ScheduleTask.RemoveJobFromScheduler("WashAndGoNGIdle");
                    else if (AutoCleaning == AutoClean.InBackground)
                    {
                        AbScheduler.ScheduleTask.RemoveJobFromScheduler("WashAndGoNGBackground");
                        App.BackgroundCleaner.Stop();
                        App.TrayIcon.Visible = false;
                    }
                    else if (AutoCleaning == AutoClean.OwnSchedule)
                        AbScheduler.ScheduleTask.RemoveJobFromScheduler("WashAndGoNGOwnSchedule");
                    // The new mode is saved before any task is created; if task creation below
                    // throws, the stored mode stays at the new value.
                    s_settings.SetEntry("AutoClean", (int)value);
                    // None removes all four task names, not just the previous mode's one.
                    if (value == AutoClean.None)
                    {
                        AbScheduler.ScheduleTask.RemoveJobFromScheduler("WashAndGoNGStart");
                        AbScheduler.ScheduleTask.RemoveJobFromScheduler("WashAndGoNGIdle");
                        AbScheduler.ScheduleTask.RemoveJobFromScheduler("WashAndGoNGBackground");
                        AbScheduler.ScheduleTask.RemoveJobFromScheduler("WashAndGoNGOwnSchedule");
                    }
                    else if (value == AutoClean.OnStartup)
                    {
                        // Creates a logon task that runs this executable with -force.
                        AbScheduler.ScheduleTask st = new AbScheduler.ScheduleTask(System.Windows.Forms.Application.ExecutablePath, "WashAndGoNGStart", "-force");
                        st.CreateLogonTask();
                    }
                    else if (value == AutoClean.OnIdle)
                    {
                        // Uses an idle trigger; the task runs the executable with -force.
                        TaskScheduler.OnIdleTrigger cleaningTrigger = new TaskScheduler.OnIdleTrigger();
                        AbScheduler.ScheduleTask st = new AbScheduler.ScheduleTask(System.Windows.Forms.Application.ExecutablePath, "WashAndGoNGIdle", "-force");
                        st.CreateTask(cleaningTrigger);
                    }
                    else if (value == AutoClean.InBackground)
                    {
                        // Background mode passes -background instead of -force. It also starts the
                        // in-process cleaner and shows the tray icon immediately.
                        AbScheduler.ScheduleTask st = new AbScheduler.ScheduleTask(System.Windows.Forms.Application.ExecutablePath, "WashAndGoNGBackground", "-background");
                        st.CreateLogonTask();
                        App.BackgroundCleaner.Start();
                        App.TrayIcon.Visible = true;
                    }
                    else if (value == AutoClean.OwnSchedule)
                    {
                        Dialog.Schedule.Container cont = AutoCleaningOwnTiming;
                        // The getter throws a plain Exception if no custom timing was ever saved.
                        // That is not a NullReferenceException, so it escapes the catch below.
                        if (cont as Dialog.Schedule.DailyContainer != null)
                        {
                            Dialog.Schedule.DailyContainer dCont = cont as Dialog.Schedule.DailyContainer;
                            AbScheduler.ScheduleTask st = new AbScheduler.ScheduleTask(System.Windows.Forms.Application.ExecutablePath, "WashAndGoNGOwnSchedule", "-force");
                            // EveryWorkday overrides Interval and uses a weekly trigger fixed to
                            // Monday through Friday at the saved hour and minute.
                            if (dCont.EveryWorkday)
                            {
                                TaskScheduler.WeeklyTrigger wt = new TaskScheduler.WeeklyTrigger((short)dCont.Hour, (short)dCont.Minute, TaskScheduler.DaysOfTheWeek.Monday | TaskScheduler.DaysOfTheWeek.Tuesday | TaskScheduler.DaysOfTheWeek.Wednesday | TaskScheduler.DaysOfTheWeek.Thursday | TaskScheduler.DaysOfTheWeek.Friday);
                                st.CreateTask(wt);
                            }
                            else
                            {
                                // Otherwise it uses a daily trigger at the saved hour and minute,
                                // with Interval passed through as the third argument.
                                TaskScheduler.DailyTrigger dt = new TaskScheduler.DailyTrigger((short)dCont.Hour, (short)dCont.Minute, (short)dCont.Interval);
                                st.CreateTask(dt);
                            }
                        }
                        else if (cont as Dialog.Schedule.WeeklyContainer != null)
                        {
                            Dialog.Schedule.WeeklyContainer wCont = cont as Dialog.Schedule.WeeklyContainer;
                            // With no days selected no weekly task is created, although the
                            // previous mode's task was already removed above.
                            if (wCont.Days.Count > 0)
                            {
                                // The first selected day seeds the flag set and the loop ORs in
                                // the rest. Days Tuesday and Friday give Tuesday | Friday, and a
                                // duplicate just sets the same bit again.
                                TaskScheduler.DaysOfTheWeek doW = TaskScheduler.DaysOfTheWeek.Monday;
                                if (wCont.Days[0] == DayOfWeek.Monday)
                                    doW = TaskScheduler.DaysOfTheWeek.Monday;
                                else if (wCont.Days[0] == DayOfWeek.Tuesday)
                                    doW = TaskScheduler.DaysOfTheWeek.Tuesday;
                                else if (wCont.Days[0] == DayOfWeek.Wednesday)
                                    doW = TaskScheduler.DaysOfTheWeek.Wednesday;
                                else if (wCont.Days[0] == DayOfWeek.Thursday)
                                    doW = TaskScheduler.DaysOfTheWeek.Thursday;
                                else if (wCont.Days[0] == DayOfWeek.Friday)
                                    doW = TaskScheduler.DaysOfTheWeek.Friday;
                                else if (wCont.Days[0] == DayOfWeek.Saturday)
                                    doW = TaskScheduler.DaysOfTheWeek.Saturday;
                                else if (wCont.Days[0] == DayOfWeek.Sunday)
                                    doW = TaskScheduler.DaysOfTheWeek.Sunday;
                                for (int i = 1; i < wCont.Days.Count; i++)
                                {
                                    if (wCont.Days[i] == DayOfWeek.Monday)
                                        doW = doW | TaskScheduler.DaysOfTheWeek.Monday;
                                    else if (wCont.Days[i] == DayOfWeek.Tuesday)
                                        doW = doW | TaskScheduler.DaysOfTheWeek.Tuesday;
                                    else if (wCont.Days[i] == DayOfWeek.Wednesday)
                                        doW = doW | TaskScheduler.DaysOfTheWeek.Wednesday;
                                    else if (wCont.Days[i] == DayOfWeek.Thursday)
                                        doW = doW | TaskScheduler.DaysOfTheWeek.Thursday;
                                    else if (wCont.Days[i] == DayOfWeek.Friday)
                                        doW = doW | TaskScheduler.DaysOfTheWeek.Friday;
                                    else if (wCont.Days[i] == DayOfWeek.Saturday)
                                        doW = doW | TaskScheduler.DaysOfTheWeek.Saturday;
                                    else if (wCont.Days[i] == DayOfWeek.Sunday)
                                        doW = doW | TaskScheduler.DaysOfTheWeek.Sunday;
                                }
                                AbScheduler.ScheduleTask st = new AbScheduler.ScheduleTask(System.Windows.Forms.Application.ExecutablePath, "WashAndGoNGOwnSchedule", "-force");
                                // Passes Interval as the fourth argument, together with the
                                // combined day flags.
                                TaskScheduler.WeeklyTrigger wt = new TaskScheduler.WeeklyTrigger((short)wCont.Hour, (short)wCont.Minute, doW, (short)wCont.Interval);
                                st.CreateTask(wt);
                            }
                        }
                    }
                }
                catch (NullReferenceException)
                {
                    // Any NullReferenceException in the setter is caught and reported with the
                    // localized dlg.enable.task.scheduler message. Other exceptions propagate.
                    MessageBox.Show(Settings.Language.GetEntry("dlg.enable.task.scheduler"));
                }
            }
        }

        public static bool AutoCleaningForce
        {
            get { return SettingsKeeper.GetValue("AutoCeaningForce", true); }
            set { SettingsKeeper.SetEntry("AutoCeaningForce", value); }
        }
        /// <summary>
        /// Records which container class was serialized, so the AutoCleaningOwnTiming getter knows
        /// which type to deserialize; it defaults to Weekly.
        /// </summary>
        private static Dialog.Schedule.Container.Types autoCleaningOwnTimingType
        {
            get { return (Dialog.Schedule.Container.Types)SettingsKeeper.GetValue("autoCleaningOwnTimingType", (int)Dialog.Schedule.Container.Types.Weekly); }
            set { s_settings.SetEntry("autoCleaningOwnTimingType", (int)value); }
        }

        public static Dialog.Schedule.Container AutoCleaningOwnTiming
        {
            get
            {
                // Throws when nothing is stored, unlike the other getters, which fall back to a
                // default.
                string SaveData = SettingsKeeper.GetValue("AutoCleaningOwnTiming", "");
                if (string.IsNullOrWhiteSpace(SaveData))
                    throw new Exception("no value");
                // A stored Daily type deserializes a DailyContainer, and any other type a
                // WeeklyContainer. The type entry and the serialized text must therefore be
                // written together, as the setter does.
                return (Dialog.Schedule.Container.Types.Daily == autoCleaningOwnTimingType) ? (Dialog.Schedule.Container)SerializationHelper.Deserialize(typeof(Dialog.Schedule.DailyContainer), SaveData) : (Dialog.Schedule.WeeklyContainer)SerializationHelper.Deserialize(typeof(Dialog.Schedule.WeeklyContainer), SaveData);
            }
            set
            {
                SettingsKeeper.SetEntry("AutoCleaningOwnTiming", SerializationHelper.Serialize(value));
                autoCleaningOwnTimingType = value.Type;
                // Assigning AutoCleaning to itself reruns its setter, so the current mode's task
                // is removed and recreated with the new timing.
                AutoCleaning = AutoCleaning;
            }
        }
        /// <summary>
        /// Should a dialog be displayed when email clients are still running when trying to clean?
        /// </summary>
        public static bool ShowEmailClientActionDialog
        {
            get { return SettingsKeeper.GetValue("ShowEmailClientActionDialog", true); }
            set { SettingsKeeper.SetEntry("ShowEmailClientActionDialog", value); }
        }
        /// <summary>
        /// Backup and deletion of protocols type
        /// </summary>
        public static ProtocolsType ProtocolsType
        {
            get
            {
                // A missing entry or an unknown integer maps to Usefull.
                int type = SettingsKeeper.GetValue("ProtocolsType", (int)ProtocolsType.Usefull); // Standard = usefull protocols
                switch (type)
                {
                    case (int)ProtocolsType.All: return ProtocolsType.All; // Every protocol
                    case (int)ProtocolsType.Usefull: return ProtocolsType.Usefull; // Usefull protocols
                    case (int)ProtocolsType.None: return ProtocolsType.None; // No entry
                    default: return ProtocolsType.Usefull; // Standard
                }
            }
            set
            {
                // Writes only when the value differs from what the getter returns. An unknown
                // stored integer reads as Usefull, so setting Usefull leaves that entry untouched.
                if (ProtocolsType != value)
                    SettingsKeeper.SetEntry("ProtocolsType", (int)value);
            }
        }

        /// <summary>
        /// checks if current language is german or (fallback) language name is null (something went wrong)
        /// </summary>
        public static bool IsGermanLanguage
        {
            get
            {
                // German is the fallback: a null language or a null culture name both count as
                // German.
                if (Language == null) return true;
                var cultureName = Language.LanguageCultureName;

                // Only the exact culture name "de" matches, ignoring case; a name such as "de-AT"
                // returns false.
                return (cultureName == null || cultureName.Equals("de", StringComparison.CurrentCultureIgnoreCase));
            }
        }



        #endregion
    }
}
