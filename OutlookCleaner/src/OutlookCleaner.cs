/*
 * Counts, sizes and empties the Junk E-Mail, Deleted Items and Sent Items default folders through
 * Outlook COM automation, behind the IEmlCleaner interface of a single lazily created instance.
 * Every folder operation takes the static lock, gets an Application from GetOutlookInstance
 * (attaching to a running Outlook or starting a new one), opens the MAPI namespace and one default
 * folder, and works on it. Its finally block then calls CloseOutlookInstances, which logs off the
 * session, quits Outlook only if it was started here, and releases the COM objects.
 * IsInteropServiceWorking probes whether automation can be started at all, asking RegistryFix to
 * check and, after a failed probe, repair the registry before trying again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using Exception = System.Exception;

namespace OutlookCleaner
{
    public interface IEmlCleaner
    {
        void CheckStatus();
        int GetSpamFolderNumber();
        int GetSentMailsNumber();
        int GetDeletedObjectsNumber();
        long GetSpamFolderSpaceUsed();
        long GetSentMailsSpaceUsed();
        long GetDeletedObjectsSpaceUsed();
        void Dispose();
        void CleanMails(bool deleteSent, bool deleteTrash, bool deleteJunk);
    }

    public class OutlookCleaner : IEmlCleaner
    {
        /// <summary>
        /// Guards both the lazy creation of the singleton and every Outlook operation, so only one
        /// automation session runs at a time across threads; the lock is re-entrant, so a locked
        /// method may call another.
        /// </summary>
        private static object SyncLock = new Object();
        private static OutlookCleaner _instance;
        /// <summary>
        /// Set only when the first probe path in IsInteropServiceWorking succeeds; after that the
        /// method returns true without touching the registry or Outlook again.
        /// </summary>
        private Boolean _isOutlookInstalled = false;

        public static OutlookCleaner Instance
        {
            get
            {
                lock (SyncLock)
                {
                    // Creating inside the lock keeps two threads from each building their own
                    // instance.
                    return _instance ?? (_instance = new OutlookCleaner());
                }
            }
        }

        private OutlookCleaner()
        {
            Console.WriteLine();
        }

        /// <summary>
        /// Counts the number of elements in the Junk E-Mail folder, items and subfolders together.
        /// </summary>
        /// <returns>Element count</returns>
        internal int CountJunkElements()
        {
            lock (SyncLock)
            {
                Microsoft.Office.Interop.Outlook.Application application = null;
                NameSpace mapiNamespace = null;
                MAPIFolder mapiFolder = null;
                // GetOutlookInstance overwrites this; if that call throws, application stays null
                // and the finally block never reaches Quit, so the initial value has no effect.
                Boolean closeOutlook = true;

                try
                {
                    application = GetOutlookInstance(ref closeOutlook);
                    mapiNamespace = application.GetNamespace("MAPI");
                    mapiFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderJunk);

                    // Counts only direct children: 5 mails plus 2 subfolders gives 7, no matter
                    // what those subfolders hold.
                    return (mapiFolder.Folders.Count + mapiFolder.Items.Count);
                }
                finally
                {
                    // Runs on return and on exceptions, so an Outlook started here is quit even
                    // when the folder lookup fails.
                    CloseOutlookInstances(application, mapiFolder, closeOutlook);
                }
            }
        }

        /// <summary>
        /// Deletes all emails from the Junk E-Mail folder.
        /// </summary>
        internal void DeleteJunkElements()
        {
            lock (SyncLock)
            {
                Microsoft.Office.Interop.Outlook.Application application = null;
                NameSpace mapiNamespace = null;
                MAPIFolder mapiFolder = null;
                Boolean closeOutlook = true;

                try
                {
                    application = GetOutlookInstance(ref closeOutlook);
                    mapiNamespace = application.GetNamespace("MAPI");
                    mapiFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderJunk);

                    RemoveItemsAndFolders(mapiFolder);
                }
                finally
                {
                    CloseOutlookInstances(application, mapiFolder, closeOutlook);
                }
            }
        }

        /// <summary>
        /// Helper method to delete items and folders of the passed in MAPI folder.
        /// </summary>
        private static void RemoveItemsAndFolders(MAPIFolder mapiFolder)
        {
            // Outlook collections are 1-based and removing index i shifts later entries down, so
            // this goes from Count to 1. Going upward over 3 items would remove the 1st, then the
            // original 3rd (now at index 2), then fail at index 3 and leave the original 2nd
            // behind.
            for (int i = mapiFolder.Items.Count; i > 0; i--)
            {
                try
                {
                    // A failure on one item is swallowed so the loop goes on; that item simply
                    // stays in the folder.
                    mapiFolder.Items.Remove(i);
                }
                catch (Exception)
                {
                }
            }

            // Subfolders are removed after the items, also from the highest index down and with
            // the same per-entry error swallowing.
            for (int i = mapiFolder.Folders.Count; i > 0; i--)
            {
                try
                {
                    mapiFolder.Folders.Remove(i);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Counts the number of elements in the Deleted Items folder.
        /// </summary>
        internal int CountDeletedElements()
        {
            lock (SyncLock)
            {

                Microsoft.Office.Interop.Outlook.Application application = null;
                NameSpace mapiNamespace = null;
                MAPIFolder mapiFolder = null;
                Boolean closeOutlook = true;

                try
                {
                    application = GetOutlookInstance(ref closeOutlook);
                    mapiNamespace = application.GetNamespace("MAPI");
                    mapiFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);

                    return (mapiFolder.Folders.Count + mapiFolder.Items.Count);
                }
                finally
                {
                    CloseOutlookInstances(application, mapiFolder, closeOutlook);
                }
            }
        }

        /// <summary>
        /// Deletes all emails from the Deleted Items folder and subfolder, if there are any.
        /// </summary>
        internal void DeleteDeletedElements()
        {
            lock (SyncLock)
            {
                Microsoft.Office.Interop.Outlook.Application application = null;
                NameSpace mapiNamespace = null;
                MAPIFolder mapiFolder = null;
                Boolean closeOutlook = true;

                try
                {
                    application = GetOutlookInstance(ref closeOutlook);
                    mapiNamespace = application.GetNamespace("MAPI");
                    mapiFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);

                    RemoveItemsAndFolders(mapiFolder);
                }
                finally
                {
                    CloseOutlookInstances(application, mapiFolder, closeOutlook);
                }
            }
        }

        /// <summary>
        /// Counts the number of elements in the Sent Items folder.
        /// </summary>
        private int CountSentElements()
        {
            lock (SyncLock)
            {

                Microsoft.Office.Interop.Outlook.Application application = null;
                NameSpace mapiNamespace = null;
                MAPIFolder mapiFolder = null;
                Boolean closeOutlook = true;

                try
                {
                    application = GetOutlookInstance(ref closeOutlook);
                    mapiNamespace = application.GetNamespace("MAPI");
                    mapiFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);

                    // Like the other count methods, this counts direct children only; the size
                    // methods, by contrast, recurse.
                    return (mapiFolder.Folders.Count + mapiFolder.Items.Count);
                }
                finally
                {
                    CloseOutlookInstances(application, mapiFolder, closeOutlook);
                }
            }
        }

        /// <summary>
        /// Deletes all emails from the Sent Items folder and subfolder, if there are any.
        /// </summary>
        private void DeleteSentElements()
        {
            lock (SyncLock)
            {

                Microsoft.Office.Interop.Outlook.Application application = null;
                NameSpace mapiNamespace = null;
                MAPIFolder mapiFolder = null;
                Boolean closeOutlook = true;

                try
                {
                    application = GetOutlookInstance(ref closeOutlook);
                    mapiNamespace = application.GetNamespace("MAPI");
                    mapiFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);

                    RemoveItemsAndFolders(mapiFolder);
                }
                finally
                {
                    CloseOutlookInstances(application, mapiFolder, closeOutlook);
                }
            }
        }

        /// <summary>
        /// Counts the occupied space in Junk E-Mail folder
        /// </summary>
        /// <returns>Folder size</returns>
        internal long CountJunkElementsSize()
        {
            lock (SyncLock)
            {

                Microsoft.Office.Interop.Outlook.Application application = null;
                NameSpace mapiNamespace = null;
                MAPIFolder mapiFolder = null;
                Boolean closeOutlook = true;

                try
                {
                    application = GetOutlookInstance(ref closeOutlook);
                    mapiNamespace = application.GetNamespace("MAPI");
                    mapiFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderJunk);

                    // Sums the whole subtree, unlike CountJunkElements, which stops at direct
                    // children.
                    return GetFolderSize(mapiFolder);
                }
                finally
                {
                    CloseOutlookInstances(application, mapiFolder, closeOutlook);
                }
            }
        }

        /// <summary>
        /// Counts the occupied space in Sent Items folder
        /// </summary>
        /// <returns>Folder size</returns>
        internal long CountSentElementsSize()
        {
            lock (SyncLock)
            {

                Microsoft.Office.Interop.Outlook.Application application = null;
                NameSpace mapiNamespace = null;
                MAPIFolder mapiFolder = null;
                Boolean closeOutlook = true;

                try
                {
                    application = GetOutlookInstance(ref closeOutlook);
                    mapiNamespace = application.GetNamespace("MAPI");
                    mapiFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);

                    return GetFolderSize(mapiFolder);
                }
                finally
                {
                    CloseOutlookInstances(application, mapiFolder, closeOutlook);
                }
            }
        }

        /// <summary>
        /// Counts the occupied space in Deleted Items folder
        /// </summary>
        /// <returns>Folder size</returns>
        internal long CountDeletedElementsSize()
        {
            lock (SyncLock)
            {
                Microsoft.Office.Interop.Outlook.Application application = null;
                NameSpace mapiNamespace = null;
                MAPIFolder mapiFolder = null;
                Boolean closeOutlook = true;

                try
                {
                    application = GetOutlookInstance(ref closeOutlook);
                    mapiNamespace = application.GetNamespace("MAPI");
                    mapiFolder = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);

                    return GetFolderSize(mapiFolder);
                }
                finally
                {
                    CloseOutlookInstances(application, mapiFolder, closeOutlook);
                }
            }
        }

        /// <summary>
        /// Helper method for closing after usage and cleaning the Outlook instance
        /// </summary>
        private static void CloseOutlookInstances(Microsoft.Office.Interop.Outlook.Application application, MAPIFolder mapiFolder, Boolean closeOutlook)
        {
            // Either argument may be null when setup failed part-way, so each is released only if
            // it was obtained.
            if (mapiFolder != null)
            {
                ReleaseItem(mapiFolder);
            }

            if (application != null)
            {
                // The session is logged off and released before Quit, so the application object is
                // the last thing released.
                if (application.Session != null)
                {
                    application.Session.Logoff();
                    ReleaseItem(application.Session);
                }
                // Quits only an Outlook this class launched; an instance the user already had open
                // keeps running and is merely detached from.
                if (closeOutlook)
                {
                    application.Quit();
                }

                ReleaseItem(application);
                // Collecting and waiting for finalizers frees the wrappers of intermediate COM
                // objects never released by hand, such as the Items and Folders collections and
                // the namespace, which can otherwise keep the Outlook process alive.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Helper method to release objects
        /// </summary>
        private static void ReleaseItem(object item)
        {
            try
            {
                // Drops the wrapper's reference count to zero at once instead of by one; any
                // exception is written to the console and ignored, so cleanup continues.
                Marshal.FinalReleaseComObject(item);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
           }
        }

        /// <summary>
        /// Helper Method to get properties from an Outlook object
        /// </summary>
        private static object GetPropertyValue(string propertyName, Type type, object item)
        {
            // Late-bound lookup by name lets one call read the same member from mail, meeting,
            // report or any other item type, without casting to each interop interface.
            return type.InvokeMember(propertyName,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.GetProperty,
                null, item, null);
        }

        /// <summary>
        /// Method that gets the size of an Outlook item
        /// </summary>
        private static int GetSize(object item)
        {
            try
            {
                // An item without a Size member, or whose value isn't a boxed int, counts as 0
                // instead of aborting the folder total.
                return (int)GetPropertyValue("Size", item.GetType(), item);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Recursive method to iterate over folders
        /// </summary>
        private static long GetFolderSize(MAPIFolder mapiFolder)
        {
            try
            {
                // Summed as long, so a tree holding more than 2 GB still totals right.
                long folderSize = 0;

                // Items are enumerated as object because these folders can hold item types other
                // than mail.
                foreach (object item in mapiFolder.Items)
                {
                    folderSize = folderSize + GetSize(item);
                }

                foreach (MAPIFolder subFolder in mapiFolder.Folders)
                {
                    // Recursion adds each subtree: a folder with 10 bytes of items and one
                    // subfolder holding 20 gives 30.
                    folderSize = folderSize + GetFolderSize(subFolder);
                }

                return folderSize;
            }
            catch (Exception)
            {
                // Any enumeration failure makes this folder, including whatever was summed so far
                // and its subfolders, count as 0 in its parent's total.
                return 0;
            }
        }

        public void CheckStatus()
        {

        }

        /// <summary>
        /// The public interface methods forward to the locked methods above, so each call opens and
        /// closes its own Outlook connection.
        /// </summary>
        public int GetSpamFolderNumber()
        {
            return CountJunkElements();
        }

        public int GetSentMailsNumber()
        {
            return CountSentElements();
        }

        public int GetDeletedObjectsNumber()
        {
            return CountDeletedElements();
        }

        public long GetSpamFolderSpaceUsed()
        {
            return CountJunkElementsSize();
        }

        public long GetSentMailsSpaceUsed()
        {
            return CountSentElementsSize();
        }

        public long GetDeletedObjectsSpaceUsed()
        {
            return CountDeletedElementsSize();
        }

        public void Dispose()
        {
            Console.WriteLine("Disposing");
        }

        /// <summary>
        /// Runs in fixed order: Sent, Deleted Items, then Junk, each in its own Outlook session. An
        /// exception from one, for example when getting Outlook or the folder fails, propagates and
        /// skips the folders after it.
        /// </summary>
        public void CleanMails(bool deleteSent, bool deleteTrash, bool deleteJunk)
        {
            if (deleteSent)
            {
                DeleteSentElements();
            }
            if (deleteTrash)
            {
                DeleteDeletedElements();
            }
            if (deleteJunk)
            {
                DeleteJunkElements();
            }
        }

        public Boolean IsInteropServiceWorking()
        {
            lock (SyncLock)
            {

                // A cached success skips the registry check and the Outlook start-up.
                if (_isOutlookInstalled)
                {
                    return true;
                }

                try
                {
                    // When the registry check finds no usable registration, this returns false
                    // without starting Outlook. Otherwise the probe must start or attach to
                    // Outlook without throwing before success is cached.
                    if (RegistryFix.CheckInteropAvailable() && !_isOutlookInstalled)
                    {
                        TryGetOutlookAppInstance();
                        _isOutlookInstalled = true;
                        return true;
                    }

                    return false;
                }
                catch (Exception)
                {
                    // Reached only when something in the try block throws. The win64 registration
                    // is repaired from win32 and Outlook is probed once more; if the repair fails
                    // or the second probe throws, the result is false.
                    var fixesResult = RegistryFix.RepairInteropRegistryKeys();

                    if (!fixesResult)
                    {
                        return false;
                    }

                    try
                    {
                        TryGetOutlookAppInstance();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        private void TryGetOutlookAppInstance()
        {
            Boolean createdNewInstance = true;
            // Gets Outlook only to prove automation works, then shuts it down if it was started here.
            Microsoft.Office.Interop.Outlook.Application application = GetOutlookInstance(ref createdNewInstance);
            CloseOutlookInstances(application, null, createdNewInstance);
        }

        private Microsoft.Office.Interop.Outlook.Application GetOutlookInstance(ref Boolean createdNewInstance)
        {
            // Prefers an Outlook the user already runs, so their window isn't closed afterwards;
            // the ref flag tells the caller whether Quit is allowed.
            Microsoft.Office.Interop.Outlook.Application runningApplication = GetRunningOutlookInstance();

            if (runningApplication == null)
            {
                createdNewInstance = true;
                return new Microsoft.Office.Interop.Outlook.Application();
            }

            createdNewInstance = false;
            return runningApplication;
        }

        private static Microsoft.Office.Interop.Outlook.Application GetRunningOutlookInstance()
        {
            try
            {
                // Checking the process list first avoids calling GetActiveObject, which throws
                // when no instance is registered, in the usual case where Outlook isn't running. A
                // process that isn't registered yet still throws; the exception is printed and
                // null is returned, so a new instance gets created.
                if (Process.GetProcessesByName("OUTLOOK").Length > 0)
                {
                    // If the active object isn't an Outlook Application, the cast gives null and
                    // the caller starts a new instance.
                    return Marshal.GetActiveObject("Outlook.Application") as Microsoft.Office.Interop.Outlook.Application;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return null;
        }
    }
}
