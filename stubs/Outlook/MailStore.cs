// Stand-in for Outlook's message store: a folder tree of .eml files under the folder named by AEP_MAILSTORE (top folders are stores); the S/MIME key is "smime.pfx" (no password) in that folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

[assembly: InternalsVisibleTo("Redemption")]

namespace OutlookStandIn
{
    /// <summary>The session object handed around as MAPIOBJECT: the store's root folder.</summary>
    internal sealed class StoreSession
    {
        public const string RootVariable = "AEP_MAILSTORE";
        public const string SentFolderName = "Sent Items";

        public string Root { get; }

        public StoreSession(string root)
        {
            Root = root;
        }

        public static StoreSession FromEnvironment()
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                throw new InvalidOperationException("The mail store folder (environment variable " + RootVariable + ") is not set or does not exist: " + root);
            }
            return new StoreSession(Path.GetFullPath(root));
        }

        public List<StoreFolder> Stores()
        {
            return Directory.GetDirectories(Root).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).Select(d => new StoreFolder(this, d, null)).ToList();
        }

        /// <summary>"\\Store\Folder\Sub" (names may carry %2F / %5C for slashes) or null.</summary>
        public StoreFolder GetFolderFromPath(string path)
        {
            string[] names = (path ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0)
            {
                return null;
            }
            List<StoreFolder> candidates = Stores();
            StoreFolder folder = null;
            foreach (string name in names)
            {
                string plain = name.Replace("%2F", "/").Replace("%5C", "\\");
                folder = candidates.FirstOrDefault(f => string.Equals(f.Name, plain, StringComparison.OrdinalIgnoreCase));
                if (folder == null)
                {
                    return null;
                }
                candidates = folder.SubFolders();
            }
            return folder;
        }

        /// <summary>Throws as Outlook does when no message has the entry ID.</summary>
        public StoreMail GetById(string entryId)
        {
            foreach (string file in Directory.EnumerateFiles(Root, "*.eml", SearchOption.AllDirectories))
            {
                string dir = Path.GetDirectoryName(file);
                if (string.Equals(dir, Root, StringComparison.Ordinal))
                {
                    continue;
                }
                var mail = StoreMail.Load(file, this);
                if (mail.EntryID == entryId)
                {
                    return mail;
                }
            }
            throw new System.Runtime.InteropServices.COMException("The message with this entry ID was not found: " + entryId);
        }

        /// <summary>The store that receives sent mail: the first store.</summary>
        public StoreFolder SentFolder()
        {
            // Sent mail goes to the first store in case-insensitive name order, whereas Outlook
            // uses the Sent Items folder of the default store; the folder is created when absent.
            StoreFolder store = Stores().FirstOrDefault();
            if (store == null)
            {
                throw new InvalidOperationException("The mail store has no store folder to send from.");
            }
            string dir = Path.Combine(store.Directory, SentFolderName);
            System.IO.Directory.CreateDirectory(dir);
            return new StoreFolder(this, dir, store);
        }
    }

    internal sealed class StoreFolder
    {
        public StoreSession Session { get; }
        public string Directory { get; }
        /// <summary>null for a store's top folder.</summary>
        public StoreFolder Parent { get; }

        public StoreFolder(StoreSession session, string directory, StoreFolder parent)
        {
            Session = session;
            Directory = directory;
            Parent = parent;
        }

        public string Name => Path.GetFileName(Directory.TrimEnd(Path.DirectorySeparatorChar));

        public string FolderPath => Parent == null ? "\\\\" + Name : Parent.FolderPath + "\\" + Name;

        public List<StoreFolder> SubFolders()
        {
            return System.IO.Directory.GetDirectories(Directory).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).Select(d => new StoreFolder(Session, d, this)).ToList();
        }

        public List<StoreMail> Mails()
        {
            return System.IO.Directory.GetFiles(Directory, "*.eml").OrderBy(f => f, StringComparer.Ordinal).Select(f => StoreMail.Load(f, Session)).ToList();
        }
    }

    /// <summary>One mail: a parsed MIME message, kept in a store file or only in memory.</summary>
    internal sealed class StoreMail
    {
        public const string UnreadHeader = "X-Unread";
        public const string HeadersTag = "0x007D001E";
        public const string SenderSmtpTag = "0x5D01001F";
        public const string SmtpAddressTag = "0x39FE001F";

        public MimeMessage Message { get; private set; }
        /// <summary>The .eml file in the store; null for a mail that is not in the store.</summary>
        public string FilePath { get; private set; }
        public StoreSession Session { get; }

        private bool _unread;

        public StoreMail(MimeMessage message, string filePath, StoreSession session)
        {
            Message = message;
            FilePath = filePath;
            Session = session;
            // Only 2 (HTML) or 1 (plain) is derived from the file, so a mail never starts as rich
            // text (3), though Outlook reports olFormatRichText for RTF mail.
            BodyFormat = message.HtmlBody != null ? 2 : 1;
            string unread = message.Headers[UnreadHeader];
            // The read state lives in the file's X-Unread header rather than in a store property:
            // a store mail without that header counts as unread, and a mail outside the store
            // never does.
            _unread = filePath != null && unread != "0";
        }

        public static StoreMail Load(string file, StoreSession session)
        {
            return new StoreMail(MimeMessage.Load(file), file, session);
        }

        /// <summary>A mail read from a file outside the store (what SaveAs wrote).</summary>
        public static StoreMail FromFile(string file, StoreSession session)
        {
            return new StoreMail(MimeMessage.Load(file), null, session);
        }

        public static StoreMail CreateNew(StoreSession session)
        {
            var message = new MimeMessage();
            message.Body = new TextPart("plain") { Text = "" };
            return new StoreMail(message, null, session);
        }

        /// <summary>Stable per message: from the Message-Id header, else from the file name.</summary>
        public string EntryID
        {
            get
            {
                // Unlike Outlook, where the store assigns entry IDs, the ID here is "00000000"
                // plus the SHA-1 hex of the Message-Id (else of the file name), so two files with
                // the same Message-Id share one ID and GetById gives the first one enumerated, and
                // a mail with a Message-Id keeps its ID when moved.
                string key = !string.IsNullOrEmpty(Message.MessageId) ? Message.MessageId : Path.GetFileName(FilePath ?? "");
                using (var sha = SHA1.Create())
                {
                    return "00000000" + BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", "");
                }
            }
        }

        public string Subject
        {
            get => Message.Subject ?? "";
            set => Message.Subject = value;
        }

        /// <summary>The name, or the address when the name is empty.</summary>
        public static string DisplayName(MailboxAddress address)
        {
            return string.IsNullOrEmpty(address.Name) ? address.Address : address.Name;
        }

        public string SenderName
        {
            get
            {
                var sender = Message.From.Mailboxes.FirstOrDefault();
                return sender == null ? "" : DisplayName(sender);
            }
        }

        public string SenderEmailAddress => Message.From.Mailboxes.FirstOrDefault()?.Address ?? "";

        public List<MailboxAddress> Recipients => Message.To.Mailboxes.Concat(Message.Cc.Mailboxes).Concat(Message.Bcc.Mailboxes).ToList();

        public string To
        {
            get => string.Join("; ", Message.To.Mailboxes.Select(DisplayName));
            set
            {
                Message.To.Clear();
                foreach (string part in (value ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Message.To.Add(MailboxAddress.TryParse(part.Trim(), out MailboxAddress address) ? address : new MailboxAddress(part.Trim(), part.Trim()));
                }
            }
        }

        public DateTime ReceivedTime
        {
            get
            {
                // ReceivedTime comes from the Date header, which is the sending time, then falls
                // back to the file's last write time and finally to now; Outlook's ReceivedTime is
                // the delivery time.
                if (Message.Headers.Contains(HeaderId.Date) && Message.Date != DateTimeOffset.MinValue)
                {
                    return Message.Date.LocalDateTime;
                }
                return FilePath != null && File.Exists(FilePath) ? File.GetLastWriteTime(FilePath) : DateTime.Now;
            }
        }

        public string MessageClass => IsEncrypted ? "IPM.Note.SMIME" : "IPM.Note";

        public bool IsEncrypted => Message.Body is MimeKit.Cryptography.ApplicationPkcs7Mime p7 && (p7.SecureMimeType == MimeKit.Cryptography.SecureMimeType.EnvelopedData || p7.SecureMimeType == MimeKit.Cryptography.SecureMimeType.AuthEnvelopedData);

        /// <summary>OlBodyFormat values: 1 plain, 2 HTML, 3 rich text.</summary>
        public int BodyFormat { get; set; }

        public string Body
        {
            get => Message.TextBody ?? HtmlToText(Message.HtmlBody) ?? "";
            set
            {
                var builder = new BodyBuilder { TextBody = value ?? "" };
                foreach (var attachment in Message.Attachments)
                {
                    builder.Attachments.Add(attachment);
                }
                Message.Body = builder.ToMessageBody();
                BodyFormat = 1;
            }
        }

        public string HTMLBody => BodyFormat == 2 && Message.HtmlBody != null ? Message.HtmlBody : TextToHtml(Body);

        public string HeaderText
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    Message.Headers.WriteTo(stream);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        /// <summary>The "0x…" tag that ends a "…/proptag/0x…" name.</summary>
        public static string PropertyTag(string schemaName)
        {
            return schemaName.Substring(schemaName.LastIndexOf('/') + 1).ToUpperInvariant().Replace("0X", "0x");
        }

        /// <summary>PR_TRANSPORT_MESSAGE_HEADERS and PR_SENDER_SMTP_ADDRESS; null for other tags.</summary>
        public object ReadProperty(string tag)
        {
            return tag == HeadersTag ? HeaderText : tag == SenderSmtpTag ? SenderEmailAddress : null;
        }

        public bool UnRead
        {
            get => _unread;
            set
            {
                _unread = value;
                Message.Headers[UnreadHeader] = value ? "1" : "0";
                if (FilePath != null)
                {
                    WriteMime(FilePath);
                }
            }
        }

        public List<StoreAttachment> Attachments()
        {
            var list = new List<StoreAttachment>();
            foreach (MimeEntity entity in Message.BodyParts)
            {
                bool bodyText = entity is TextPart text && !text.IsAttachment && string.IsNullOrEmpty(text.FileName);
                if (!bodyText)
                {
                    list.Add(new StoreAttachment(entity, list.Count + 1, this));
                }
            }
            return list;
        }

        /// <summary>Moves the file into the folder and gives the mail at its new place.</summary>
        public StoreMail MoveTo(StoreFolder folder)
        {
            string target = UniqueFile(folder.Directory, FilePath != null ? Path.GetFileName(FilePath) : Guid.NewGuid().ToString("N") + ".eml");
            if (FilePath != null)
            {
                File.Move(FilePath, target);
            }
            else
            {
                WriteMime(target);
            }
            return Load(target, folder.Session);
        }

        public void Delete()
        {
            if (FilePath != null && File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
            FilePath = null;
        }

        /// <summary>Puts the mail into the first store's "Sent Items" folder.</summary>
        public void Send()
        {
            Message.Date = DateTimeOffset.Now;
            if (string.IsNullOrEmpty(Message.MessageId))
            {
                Message.MessageId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            }
            Message.Headers[UnreadHeader] = "0";
            StoreFolder sent = Session.SentFolder();
            string target = UniqueFile(sent.Directory, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml");
            WriteMime(target);
            Delete();
        }

        /// <summary>Writes the kind asked (OlSaveAsType / rdoSaveAsType values); null means MSG.</summary>
        public void SaveAs(string path, object type)
        {
            int kind = type == null || type is System.Reflection.Missing ? 3 : Convert.ToInt32(type);
            switch (kind)
            {
            case 0: // olTXT
                File.WriteAllText(path, Body, Encoding.UTF8);
                break;
            // olRTF and olDoc both write the plain body as minimal RTF, so formatting is lost and
            // olDoc gives no Word document, unlike Outlook.
            case 1: // olRTF
            case 4: // olDoc
                File.WriteAllText(path, TextToRtf(Body), Encoding.ASCII);
                break;
            case 5: // olHTML: inline images go to "<name>_files" beside the page, as Outlook does
                File.WriteAllText(path, WriteInlineImages(path, HTMLBody), Encoding.UTF8);
                break;
            // These kinds write MIME (.eml) bytes rather than Outlook's binary .msg, .oft or its
            // MHTML output, so a file saved as olMSG here is MIME text.
            default: // olMSG, olMSGUnicode, olTemplate, olMHTML and the rest: the MIME message
                WriteMime(path);
                break;
            }
        }

        private string WriteInlineImages(string path, string html)
        {
            string folderName = Path.GetFileNameWithoutExtension(path) + "_files";
            foreach (StoreAttachment attachment in Attachments().Where(a => a.Hidden))
            {
                if (!html.Contains("cid:" + attachment.ContentId))
                {
                    continue;
                }
                string folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), folderName);
                System.IO.Directory.CreateDirectory(folder);
                attachment.SaveAsFile(Path.Combine(folder, attachment.FileName));
                html = html.Replace("cid:" + attachment.ContentId, Uri.EscapeDataString(folderName) + "/" + Uri.EscapeDataString(attachment.FileName));
            }
            return html;
        }

        public void WriteMime(string path)
        {
            string temp = path + ".tmp-" + Guid.NewGuid().ToString("N");
            Message.WriteTo(temp);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temp, path);
        }

        /// <summary>The decrypted copy of an S/MIME enveloped mail (not in the store), or null.</summary>
        public StoreMail Decrypt()
        {
            if (!IsEncrypted || Session == null)
            {
                return null;
            }
            // The key is read from smime.pfx in the store root with an empty password, instead of
            // from the user's certificate store as Outlook's S/MIME does; any failure gives null.
            string keyFile = Path.Combine(Session.Root, "smime.pfx");
            if (!File.Exists(keyFile))
            {
                return null;
            }
            try
            {
                using (var context = new MimeKit.Cryptography.TemporarySecureMimeContext())
                {
                    using (var stream = File.OpenRead(keyFile))
                    {
                        context.Import(stream, "");
                    }
                    MimeEntity entity = ((MimeKit.Cryptography.ApplicationPkcs7Mime)Message.Body).Decrypt(context);
                    if (entity is MimeKit.Cryptography.MultipartSigned signed)
                    {
                        entity = signed[0];
                    }
                    MimeMessage copy;
                    using (var stream = new MemoryStream())
                    {
                        Message.WriteTo(stream);
                        stream.Position = 0;
                        copy = MimeMessage.Load(stream);
                    }
                    copy.Body = entity;
                    return new StoreMail(copy, null, Session);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string UniqueFile(string dir, string name)
        {
            string target = Path.Combine(dir, name);
            for (int n = 2; File.Exists(target); n++)
            {
                target = Path.Combine(dir, Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name));
            }
            return target;
        }

        private static string HtmlToText(string html)
        {
            if (html == null)
            {
                return null;
            }
            string text = Regex.Replace(html, @"<(style|script|head)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</p>|</div>|</tr>|</h\d>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return System.Net.WebUtility.HtmlDecode(text).Trim();
        }

        private static string TextToHtml(string text)
        {
            return "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body><pre>" + System.Net.WebUtility.HtmlEncode(text ?? "") + "</pre></body></html>";
        }

        private static string TextToRtf(string text)
        {
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Calibri;}}\f0\fs22 ");
            foreach (char c in (text ?? "").Replace("\r\n", "\n"))
            {
                switch (c)
                {
                case '\\': rtf.Append(@"\\"); break;
                case '{': rtf.Append(@"\{"); break;
                case '}': rtf.Append(@"\}"); break;
                case '\n': rtf.Append("\\par\r\n"); break;
                default:
                    if (c < 128)
                    {
                        rtf.Append(c);
                    }
                    else
                    {
                        rtf.Append(@"\u").Append((int)(short)c).Append('?');
                    }
                    break;
                }
            }
            return rtf.Append('}').ToString();
        }
    }

    internal sealed class StoreAttachment
    {
        public MimeEntity Entity { get; }
        public int Index { get; }
        public StoreMail Mail { get; }

        public StoreAttachment(MimeEntity entity, int index, StoreMail mail)
        {
            Entity = entity;
            Index = index;
            Mail = mail;
        }

        public bool IsEmbedded => Entity is MessagePart;

        public string FileName
        {
            get
            {
                if (Entity is MessagePart part)
                {
                    string subject = part.Message?.Subject;
                    string name = string.IsNullOrEmpty(subject) ? "Untitled" : subject;
                    foreach (char c in Path.GetInvalidFileNameChars())
                    {
                        name = name.Replace(c, '_');
                    }
                    return name + ".msg";
                }
                string fileName = (Entity as MimePart)?.FileName;
                return string.IsNullOrEmpty(fileName) ? "Untitled Attachment" : fileName;
            }
        }

        public string DisplayName => Entity is MessagePart part && !string.IsNullOrEmpty(part.Message?.Subject) ? part.Message.Subject : FileName;

        public string ContentId => Entity.ContentId ?? "";

        /// <summary>An inline part whose Content-Id the HTML body references.</summary>
        public bool Hidden => !string.IsNullOrEmpty(Entity.ContentId) && (Mail.Message.HtmlBody ?? "").Contains("cid:" + Entity.ContentId);

        public byte[] Data
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    if (Entity is MessagePart part)
                    {
                        part.Message.WriteTo(stream);
                    }
                    else if (Entity is MimePart mimePart && mimePart.Content != null)
                    {
                        mimePart.Content.DecodeTo(stream);
                    }
                    return stream.ToArray();
                }
            }
        }

        public int Size => Data.Length;

        public string AsText => Encoding.UTF8.GetString(Data);

        /// <summary>An embedded message is written as its MIME bytes.</summary>
        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, Data);
        }

        public StoreMail EmbeddedMail => Entity is MessagePart part && part.Message != null ? new StoreMail(part.Message, null, Mail.Session) : null;
    }

    /// <summary>The two filter forms the programs write for Items.Restrict, and Sort by ReceivedTime.</summary>
    internal static class ItemFilter
    {
        private static readonly Regex ClassClause = new Regex(@"0x001a001e""?\s*(=|Like)\s*'([^']*)'", RegexOptions.IgnoreCase);
        /// <summary>
        /// Dates must be written year-month-day with optional hours:minutes and seconds; the locale
        /// date forms Outlook also accepts do not match here and, when they are the only clause,
        /// make Restrict throw.
        /// </summary>
        private static readonly Regex TimeClause = new Regex(@"\[?ReceivedTime\]?\s*(>=|<=|<>|>|<|=)\s*'(\d{4})-(\d{1,2})-(\d{1,2})(?:\s+(\d{1,2}):(\d{2})(?::(\d{2}))?)?'", RegexOptions.IgnoreCase);

        public static List<StoreMail> Restrict(List<StoreMail> mails, string filter)
        {
            var classClauses = ClassClause.Matches(filter ?? "").Cast<Match>().ToList();
            var timeClauses = TimeClause.Matches(filter ?? "").Cast<Match>().ToList();
            // Only message-class (0x001a001e) and ReceivedTime conditions count; any other
            // condition in the filter is silently ignored, and AND, OR and NOT words play no part:
            // class clauses are ORed while every time clause must hold, so two time clauses joined
            // by OR still both apply. Outlook evaluates the whole filter.
            if (classClauses.Count == 0 && timeClauses.Count == 0)
            {
                throw new ArgumentException("Cannot parse the condition: " + filter);
            }
            return mails.Where(m => (classClauses.Count == 0 || classClauses.Any(c => ClassMatches(m.MessageClass, c)))
                                    && timeClauses.All(c => TimeMatches(m.ReceivedTime, c))).ToList();
        }

        private static bool ClassMatches(string messageClass, Match clause)
        {
            string value = clause.Groups[2].Value;
            if (clause.Groups[1].Value == "=")
            {
                return string.Equals(messageClass, value, StringComparison.OrdinalIgnoreCase);
            }
            string pattern = "^" + Regex.Escape(value).Replace("%", ".*") + "$";
            return Regex.IsMatch(messageClass, pattern, RegexOptions.IgnoreCase);
        }

        private static bool TimeMatches(DateTime received, Match clause)
        {
            GroupCollection g = clause.Groups;
            var bound = new DateTime(int.Parse(g[2].Value), int.Parse(g[3].Value), int.Parse(g[4].Value),
                g[5].Success ? int.Parse(g[5].Value) : 0, g[6].Success ? int.Parse(g[6].Value) : 0, g[7].Success ? int.Parse(g[7].Value) : 0);
            int compare = received.CompareTo(bound);
            switch (g[1].Value)
            {
            case ">=": return compare >= 0;
            case "<=": return compare <= 0;
            case ">": return compare > 0;
            case "<": return compare < 0;
            case "<>": return compare != 0;
            default: return compare == 0;
            }
        }

        public static void Sort(List<StoreMail> mails, string property, bool descending)
        {
            // Only ReceivedTime sorts here; Outlook's Sort takes any item property, while any
            // other name throws ArgumentException here.
            if ((property ?? "").Trim('[', ']', ' ') != "ReceivedTime")
            {
                throw new ArgumentException("Sorting is supported by ReceivedTime only: " + property);
            }
            List<StoreMail> sorted = (descending ? mails.OrderByDescending(m => m.ReceivedTime) : mails.OrderBy(m => m.ReceivedTime)).ToList();
            mails.Clear();
            mails.AddRange(sorted);
        }
    }

    /// <summary>The 1-based collections of both stand-ins (folders, recipients, attachments).</summary>
    public abstract class OneBasedList<T> : IEnumerable
    {
        private readonly List<T> _items;

        internal OneBasedList(IEnumerable<T> items)
        {
            _items = items.ToList();
        }

        public int Count => _items.Count;

        /// <summary>
        /// The index must convert to an integer from 1 to Count; Outlook's Folders also accept a
        /// folder name, which here fails in Convert.ToInt32.
        /// </summary>
        public T this[object Index] => _items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
