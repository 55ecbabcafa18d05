// Stand-in for the Redemption library: folders and item collections over the .eml mail store.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OutlookStandIn;

namespace Redemption
{
    public class RDOFolder
    {
        internal StoreFolder StoreFolder { get; }
        internal RDOSession Session { get; }

        internal RDOFolder(StoreFolder storeFolder, RDOSession session)
        {
            StoreFolder = storeFolder;
            Session = session;
        }

        public string Name => StoreFolder.Name;

        public string FolderPath => StoreFolder.FolderPath;

        /// <summary>The parent folder; null for a store's top folder.</summary>
        public object Parent => StoreFolder.Parent == null ? null : new RDOFolder2(StoreFolder.Parent, Session);

        public RDOFolders Folders => new RDOFolders(StoreFolder.SubFolders(), Session);

        public RDOItems Items => new RDOItems(StoreFolder.Mails(), Session);
    }

    public class RDOFolder2 : RDOFolder
    {
        internal RDOFolder2(StoreFolder storeFolder, RDOSession session) : base(storeFolder, session)
        {
        }
    }

    public class RDOFolders : OneBasedList<RDOFolder>
    {
        internal RDOFolders(List<StoreFolder> folders, RDOSession session) : base(folders.Select(f => new RDOFolder2(f, session)))
        {
        }
    }

    /// <summary>1-based; Restrict and Sort handle the filter forms the programs write.</summary>
    public class RDOItems : IEnumerable
    {
        private readonly List<StoreMail> _mails;
        private readonly RDOSession _session;

        internal RDOItems(List<StoreMail> mails, RDOSession session)
        {
            _mails = mails;
            _session = session;
        }

        public int Count => _mails.Count;

        /// <summary>
        /// Index passes through Convert.ToInt32 and counts from 1; a position outside the list
        /// throws the List's ArgumentOutOfRangeException here rather than the COM error the real
        /// library raises.
        /// </summary>
        public object this[object Index] => RDOMail.Wrap(_mails[System.Convert.ToInt32(Index) - 1], _session);

        public RDOItems Restrict(string Filter)
        {
            return new RDOItems(ItemFilter.Restrict(_mails, Filter), _session);
        }

        public void Sort(object Columns, object Descending = null)
        {
            ItemFilter.Sort(_mails, Columns as string, Descending is bool descending && descending);
        }

        public IEnumerator GetEnumerator()
        {
            return _mails.Select(m => RDOMail.Wrap(m, _session)).GetEnumerator();
        }
    }
}
