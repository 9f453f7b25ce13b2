// Stand-in for the Office Outlook interop assembly (Microsoft.Office.Interop.Outlook). Outlook is
// a host program, so this is a plain stand-in: it holds one mail store in memory (shared by every
// Application, as Outlook's profile is) with the default folders, their items and subfolders, and
// has only the members the Outlook cleaner calls. The two Add members load the store.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderSentMail = 5,
        olFolderJunk = 23
    }

    public class Application
    {
        private static readonly NameSpace s_Session = new NameSpace();

        public NameSpace Session
        {
            get { return s_Session; }
        }

        public NameSpace GetNamespace(string type)
        {
            if (type != "MAPI")
                throw new ArgumentException("Only the MAPI namespace exists.", "type");
            return s_Session;
        }

        public void Quit()
        {
        }
    }

    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, MAPIFolder> _defaultFolders = new Dictionary<OlDefaultFolders, MAPIFolder>();

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            lock (_defaultFolders)
            {
                MAPIFolder folder;
                if (!_defaultFolders.TryGetValue(folderType, out folder))
                    _defaultFolders.Add(folderType, folder = new MAPIFolder(folderType.ToString()));
                return folder;
            }
        }

        public void Logoff()
        {
        }
    }

    public class MAPIFolder
    {
        private readonly Items _items = new Items();
        private readonly Folders _folders = new Folders();

        public MAPIFolder(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public Items Items
        {
            get { return _items; }
        }

        public Folders Folders
        {
            get { return _folders; }
        }
    }

    /// <summary>A mail; the cleaner reads its Size late-bound.</summary>
    public class MailItem
    {
        public int Size { get; set; }
    }

    /// <summary>Indexes are 1-based, as in Outlook.</summary>
    public class Items : IEnumerable
    {
        private readonly List<object> _items = new List<object>();

        public int Count
        {
            get { return _items.Count; }
        }

        public object Add(object item)
        {
            _items.Add(item);
            return item;
        }

        public void Remove(int index)
        {
            _items.RemoveAt(index - 1);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.ToArray().GetEnumerator();
        }
    }

    /// <summary>Indexes are 1-based, as in Outlook.</summary>
    public class Folders : IEnumerable
    {
        private readonly List<MAPIFolder> _folders = new List<MAPIFolder>();

        public int Count
        {
            get { return _folders.Count; }
        }

        public MAPIFolder Add(string name)
        {
            var folder = new MAPIFolder(name);
            _folders.Add(folder);
            return folder;
        }

        public void Remove(int index)
        {
            _folders.RemoveAt(index - 1);
        }

        public IEnumerator GetEnumerator()
        {
            return _folders.ToArray().GetEnumerator();
        }
    }
}
