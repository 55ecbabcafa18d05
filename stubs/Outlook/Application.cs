// Stand-in for Microsoft Outlook's interop library: the application over the .eml mail store (see MailStore.cs).
using OutlookStandIn;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        private NameSpace _session;

        public NameSpace Session => _session ?? (_session = new NameSpace(this, StoreSession.FromEnvironment()));

        public NameSpace GetNamespace(string Type)
        {
            return Session;
        }

        /// <summary>A new, empty mail that is not in the store yet.</summary>
        public dynamic CreateItem(OlItemType ItemType)
        {
            return new MailItem(StoreMail.CreateNew(Session.Store), this);
        }

        /// <summary>Reads back a MIME message that SaveAs or SaveAsFile wrote.</summary>
        public dynamic CreateItemFromTemplate(string TemplatePath, object InFolder = null)
        {
            return new MailItem(StoreMail.FromFile(TemplatePath, Session.Store), this);
        }
    }

    public class NameSpace
    {
        internal StoreSession Store { get; }

        internal NameSpace(Application application, StoreSession store)
        {
            Application = application;
            Store = store;
        }

        public Application Application { get; }

        /// <summary>The session handed to Redemption's RDOSession.MAPIOBJECT.</summary>
        public object MAPIOBJECT => Store;

        /// <summary>The stores: the top folders of the store folder.</summary>
        public Folders Folders => new Folders(Store.Stores(), Application);

        public dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            return new MailItem(Store.GetById(EntryIDItem), Application);
        }
    }
}
