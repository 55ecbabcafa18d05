// Stand-in for Microsoft Outlook's interop library: folders and item collections over the .eml mail store.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OutlookStandIn;

namespace Microsoft.Office.Interop.Outlook
{
    public class MAPIFolder
    {
        internal StoreFolder StoreFolder { get; }
        internal Application Application { get; }

        internal MAPIFolder(StoreFolder storeFolder, Application application)
        {
            StoreFolder = storeFolder;
            Application = application;
        }

        public string Name => StoreFolder.Name;

        public string FolderPath => StoreFolder.FolderPath;

        /// <summary>The parent folder, or the NameSpace for a store's top folder.</summary>
        public dynamic Parent => StoreFolder.Parent == null ? (object)Application.Session : new Folder(StoreFolder.Parent, Application);

        public Folders Folders => new Folders(StoreFolder.SubFolders(), Application);

        public Items Items => new Items(StoreFolder.Mails(), Application);
    }

    public class Folder : MAPIFolder
    {
        internal Folder(StoreFolder storeFolder, Application application) : base(storeFolder, application)
        {
        }
    }

    public class Folders : OneBasedList<MAPIFolder>
    {
        internal Folders(List<StoreFolder> folders, Application application) : base(folders.Select(f => new Folder(f, application)))
        {
        }
    }

    /// <summary>1-based; Restrict and Sort handle the filter forms the programs write.</summary>
    public class Items : IEnumerable
    {
        private readonly List<StoreMail> _mails;
        private readonly Application _application;

        internal Items(List<StoreMail> mails, Application application)
        {
            _mails = mails;
            _application = application;
        }

        public int Count => _mails.Count;

        /// <summary>
        /// An index of 0 or past Count throws ArgumentOutOfRangeException here, where Outlook
        /// raises a COM error.
        /// </summary>
        public object this[object Index] => new MailItem(_mails[System.Convert.ToInt32(Index) - 1], _application);

        public Items Restrict(string Filter)
        {
            // Only the filter forms ItemFilter recognises work here, whereas Outlook accepts any
            // Jet or DASL filter.
            return new Items(ItemFilter.Restrict(_mails, Filter), _application);
        }

        public void Sort(string Property, object Descending = null)
        {
            ItemFilter.Sort(_mails, Property, Descending is bool descending && descending);
        }

        public IEnumerator GetEnumerator()
        {
            return _mails.Select(m => new MailItem(m, _application)).GetEnumerator();
        }
    }
}
