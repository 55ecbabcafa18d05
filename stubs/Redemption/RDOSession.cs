// Stand-in for the Redemption library: a session over the .eml mail store of the Outlook stand-in (shared through MAPIOBJECT).
using System;
using OutlookStandIn;

namespace Redemption
{
    public static class RedemptionLoader
    {
        public static RDOSession new_RDOSession()
        {
            return new RDOSession();
        }
    }

    public class RDOSession
    {
        private StoreSession _store;

        /// <summary>Set from Outlook's NameSpace.MAPIOBJECT: both then see the same store.</summary>
        public object MAPIOBJECT
        {
            get => _store;
            set => _store = value as StoreSession;
        }

        internal StoreSession Store => _store ?? throw new InvalidOperationException("The RDO session is not logged on (MAPIOBJECT is not set).");

        /// <summary>"\\Store\Folder\Sub", or null when there is no such folder.</summary>
        public RDOFolder GetFolderFromPath(string Path)
        {
            StoreFolder folder = Store.GetFolderFromPath(Path);
            return folder == null ? null : new RDOFolder2(folder, this);
        }

        public RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore = null, object Flags = null)
        {
            return RDOMail.Wrap(Store.GetById(EntryIDMessage), this);
        }

        /// <summary>Reads back a MIME message that SaveAs wrote; the file is not part of the store.</summary>
        public RDOMail GetMessageFromMsgFile(string FileName, bool CreateNew = false)
        {
            return RDOMail.Wrap(StoreMail.FromFile(FileName, _store), this);
        }
    }
}
