// Stand-in for Microsoft Outlook's interop library: a mail item backed by one .eml file of the mail store.
using System.Collections.Generic;
using System.Linq;
using MimeKit;
using OutlookStandIn;

namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem
    {
        internal StoreMail Mail { get; }

        internal MailItem(StoreMail mail, Application application)
        {
            Mail = mail;
            Application = application;
        }

        public Application Application { get; }

        public string EntryID => Mail.EntryID;

        public string Subject
        {
            get => Mail.Subject;
            set => Mail.Subject = value;
        }

        public string SenderName => Mail.SenderName;

        public string SenderEmailAddress => Mail.SenderEmailAddress;

        /// <summary>
        /// Always SMTP here, while Outlook gives EX for an Exchange sender.
        /// </summary>
        public string SenderEmailType => "SMTP";

        public string To
        {
            get => Mail.To;
            set => Mail.To = value;
        }

        public Recipients Recipients => new Recipients(Mail.Recipients);

        public System.DateTime ReceivedTime => Mail.ReceivedTime;

        public OlBodyFormat BodyFormat
        {
            get => (OlBodyFormat)Mail.BodyFormat;
            set => Mail.BodyFormat = (int)value;
        }

        public string Body
        {
            get => Mail.Body;
            set => Mail.Body = value;
        }

        /// <summary>
        /// Read-only here, though Outlook lets HTMLBody be set.
        /// </summary>
        public string HTMLBody => Mail.HTMLBody;

        public bool UnRead
        {
            get => Mail.UnRead;
            set => Mail.UnRead = value;
        }

        public Attachments Attachments => new Attachments(Mail.Attachments());

        /// <summary>PR_TRANSPORT_MESSAGE_HEADERS and PR_SENDER_SMTP_ADDRESS.</summary>
        public PropertyAccessor PropertyAccessor => new PropertyAccessor(Mail.ReadProperty);

        /// <summary>Moves the mail's file into the folder; gives the moved item.</summary>
        public object Move(MAPIFolder DestFldr)
        {
            return new MailItem(Mail.MoveTo(DestFldr.StoreFolder), Application);
        }

        public void SaveAs(string Path, object Type = null)
        {
            Mail.SaveAs(Path, Type);
        }

        public void Delete()
        {
            // Removes the .eml file outright, whereas Outlook's Delete moves an item from another
            // folder into Deleted Items.
            Mail.Delete();
        }

        public void Send()
        {
            // Nothing is transmitted: the mail is written into the first store's Sent Items and
            // its own file, if any, is removed, where Outlook hands the mail to its transport.
            Mail.Send();
        }
    }

    public class Recipient
    {
        internal Recipient(MailboxAddress address)
        {
            Name = StoreMail.DisplayName(address);
            Address = address.Address;
        }

        public string Name { get; }

        public string Address { get; }

        /// <summary>PR_SMTP_ADDRESS.</summary>
        public PropertyAccessor PropertyAccessor => new PropertyAccessor(tag => tag == StoreMail.SmtpAddressTag ? Address : null);
    }

    /// <summary>To, Cc and Bcc.</summary>
    public class Recipients : OneBasedList<Recipient>
    {
        internal Recipients(List<MailboxAddress> addresses) : base(addresses.Select(a => new Recipient(a)))
        {
        }
    }

    public class Attachment
    {
        internal StoreAttachment Part { get; }

        internal Attachment(StoreAttachment part)
        {
            Part = part;
        }

        public int Index => Part.Index;

        public string FileName => Part.FileName;

        public string DisplayName => Part.DisplayName;

        public int Size => Part.Size;

        public OlAttachmentType Type => Part.IsEmbedded ? OlAttachmentType.olEmbeddeditem : OlAttachmentType.olByValue;

        /// <summary>PR_ATTACH_CONTENT_ID (missing, so the read throws, when none) and PR_ATTACH_DATA_BIN (byte[]).</summary>
        public PropertyAccessor PropertyAccessor => new PropertyAccessor(tag => tag == "0x3712001E" ? (Part.ContentId.Length > 0 ? Part.ContentId : null) : tag == "0x37010102" ? (object)Part.Data : null);

        /// <summary>An embedded message is saved as its MIME bytes, which CreateItemFromTemplate reads.</summary>
        public void SaveAsFile(string Path)
        {
            Part.SaveAsFile(Path);
        }
    }

    public class Attachments : OneBasedList<Attachment>
    {
        internal Attachments(List<StoreAttachment> parts) : base(parts.Select(p => new Attachment(p)))
        {
        }
    }

    /// <summary>Reads the MAPI properties the store knows by their "…/proptag/0x…" names; setting is accepted.</summary>
    public class PropertyAccessor
    {
        private readonly System.Func<string, object> _read;

        internal PropertyAccessor(System.Func<string, object> read)
        {
            _read = read;
        }

        public dynamic GetProperty(string SchemaName)
        {
            object value = _read(StoreMail.PropertyTag(SchemaName));
            if (value == null)
            {
                throw new System.Runtime.InteropServices.COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            }
            return value;
        }

        /// <summary>
        /// Setting does nothing here, whereas Outlook stores the value on the item.
        /// </summary>
        public void SetProperty(string SchemaName, object Value)
        {
        }
    }
}
