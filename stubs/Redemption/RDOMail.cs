// Stand-in for the Redemption library: a mail backed by one .eml file of the mail store; S/MIME enveloped mails are RDOEncryptedMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using MimeKit;
using OutlookStandIn;

namespace Redemption
{
    public class RDOMail
    {
        internal StoreMail Mail { get; }

        internal RDOMail(StoreMail mail, RDOSession session)
        {
            Mail = mail;
            Session = session;
        }

        internal static RDOMail Wrap(StoreMail mail, RDOSession session)
        {
            return mail.IsEncrypted ? new RDOEncryptedMessage(mail, session) : new RDOMail(mail, session);
        }

        public RDOSession Session { get; }

        public string EntryID => Mail.EntryID;

        public string Subject => Mail.Subject;

        public string SenderName => Mail.SenderName;

        public string SenderEmailAddress => Mail.SenderEmailAddress;

        public string SenderEmailType => "SMTP";

        public RDORecipients Recipients => new RDORecipients(Mail.Recipients);

        public DateTime ReceivedTime => Mail.ReceivedTime;

        /// <summary>Outlook's OlBodyFormat values.</summary>
        public int BodyFormat => Mail.BodyFormat;

        public string Body => Mail.Body;

        public string HTMLBody => Mail.HTMLBody;

        public bool UnRead => Mail.UnRead;

        /// <summary>PR_TRANSPORT_MESSAGE_HEADERS and PR_SENDER_SMTP_ADDRESS.</summary>
        public RDOFields Fields => new RDOFields(Mail.ReadProperty);

        public RDOAttachments Attachments => new RDOAttachments(Mail.Attachments(), Session);

        public void MarkRead(bool SuppressReceipt)
        {
            Mail.UnRead = false;
        }

        /// <summary>Moves the mail's file into the folder; gives the moved mail.</summary>
        public RDOMail Move(RDOFolder DestFolder)
        {
            return Wrap(Mail.MoveTo(DestFolder.StoreFolder), Session);
        }

        public void SaveAs(string Path, object Type = null)
        {
            Mail.SaveAs(Path, Type);
        }

        /// <summary>Removes a stored mail's file; a mail outside the store is left alone.</summary>
        public void Delete(object DeleteFlags = null)
        {
            Mail.Delete();
        }
    }

    /// <summary>A mail whose .eml is S/MIME application/pkcs7-mime enveloped data.</summary>
    public class RDOEncryptedMessage : RDOMail
    {
        internal RDOEncryptedMessage(StoreMail mail, RDOSession session) : base(mail, session)
        {
        }

        /// <summary>Decrypted with the key in the store folder's "smime.pfx"; null when that fails.</summary>
        public RDOMail GetDecryptedMessage()
        {
            StoreMail decrypted = Mail.Decrypt();
            return decrypted == null ? null : Wrap(decrypted, Session);
        }
    }

    /// <summary>MAPI properties by tag: "…/proptag/0x007D001E" or 0x007D001E; null when unknown.</summary>
    public class RDOFields
    {
        private readonly Func<string, object> _read;

        internal RDOFields(Func<string, object> read)
        {
            _read = read;
        }

        public object this[object PropTag]
        {
            get
            {
                return _read(PropTag is string name ? StoreMail.PropertyTag(name) : "0x" + Convert.ToInt32(PropTag).ToString("X8"));
            }
        }
    }

    public class RDORecipient
    {
        internal RDORecipient(MailboxAddress address)
        {
            Name = StoreMail.DisplayName(address);
            Address = address.Address;
        }

        public string Name { get; }

        public string Address { get; }

        /// <summary>PR_SMTP_ADDRESS.</summary>
        public RDOFields Fields => new RDOFields(tag => tag == StoreMail.SmtpAddressTag ? Address : null);
    }

    /// <summary>To, Cc and Bcc.</summary>
    public class RDORecipients : OneBasedList<RDORecipient>
    {
        internal RDORecipients(List<MailboxAddress> addresses) : base(addresses.Select(a => new RDORecipient(a)))
        {
        }
    }

    public class RDOAttachment
    {
        internal StoreAttachment Part { get; }
        private readonly RDOSession _session;

        internal RDOAttachment(StoreAttachment part, RDOSession session)
        {
            Part = part;
            _session = session;
        }

        public int Index => Part.Index;

        public string FileName => Part.FileName;

        public string DisplayName => Part.DisplayName;

        public int Size => Part.Size;

        public int FileSize => Part.Size;

        /// <summary>An inline part whose Content-Id the HTML body references.</summary>
        public bool Hidden => Part.Hidden;

        public rdoAttachmentType Type => Part.IsEmbedded ? rdoAttachmentType.olEmbeddedItem : rdoAttachmentType.olByValue;

        public RDOMail EmbeddedMsg
        {
            get
            {
                StoreMail mail = Part.EmbeddedMail;
                return mail == null ? null : RDOMail.Wrap(mail, _session);
            }
        }

        public string AsText => Part.AsText;

        /// <summary>An embedded message is saved as its MIME bytes.</summary>
        public void SaveAsFile(string Path)
        {
            Part.SaveAsFile(Path);
        }
    }

    public class RDOAttachments : OneBasedList<RDOAttachment>
    {
        internal RDOAttachments(List<StoreAttachment> parts, RDOSession session) : base(parts.Select(p => new RDOAttachment(p, session)))
        {
        }
    }
}
