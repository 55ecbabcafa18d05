using System;
using System.IO;
using System.Text.RegularExpressions;
using Outlook = Microsoft.Office.Interop.Outlook;
using Redemption;

namespace AEPShared
{
    /// <summary>
    /// Where a task stores its files. StoragePath (the folder) and FileName may hold placeholders
    /// written &lt;Name&gt; with the names of PropertyReader.EmailProperty; the part properties
    /// take a start and a length, e.g. &lt;SubjectPartL{0,10}&gt;.
    /// </summary>
    public class StorageManager
    {
        public enum FileExistsOption
        {
            Overwrite,
            AddNumbering,
            AddDateProcessed,
            AddTimeProcessed,
            Cancel,
        }

        // Group 1 is the property name, group 2 the start and group 3 the length.
        private static readonly Regex cPlaceholderRegex = new Regex(@"<(\w+)(?:\{(\d*)(?:,(\d*))?\})?>");
        private const string cInvalidFileNameChars = "\"<>|:*?\\/";

        public string StoragePath { get; set; }
        /// <summary>
        /// Empty takes the attachment's own file name, or the subject when there is no attachment.
        /// For save-e-mail tasks it is given without extension.
        /// </summary>
        public string FileName { get; set; }
        public FileExistsOption ExistsOption { get; set; }
        /// <summary>
        /// All attachments of a mail go to the folder of its first matching attachment.
        /// </summary>
        public bool SaveAllAttachments { get; set; }

        public StorageManager()
        {
            StoragePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            FileName = "";
            ExistsOption = FileExistsOption.AddNumbering;
            SaveAllAttachments = false;
        }

        /// <summary>
        /// True when the path or file name takes text from the attachment's file name, so each
        /// attachment of a mail can give its own path.
        /// </summary>
        public bool GetUsesFileNameProperties()
        {
            return GetUsesProperty(PropertyReader.EmailProperty.FileName) ||
                   GetUsesProperty(PropertyReader.EmailProperty.FileNamePartL) ||
                   GetUsesProperty(PropertyReader.EmailProperty.FileNamePartR);
        }

        public string GetStoragePathCombined(Outlook.MailItem mail, Outlook.Attachment attachment)
        {
            return GetStoragePathCombined(mail, attachment, null);
        }

        /// <summary>
        /// With a commonFolderPath the file goes there instead of the StoragePath folder.
        /// </summary>
        public string GetStoragePathCombined(Outlook.MailItem mail, Outlook.Attachment attachment, string commonFolderPath)
        {
            var mailWrapper = new MailWrapper()
            {
                SenderName = mail.SenderName ?? "",
                SenderAddress = MailWrapper.GetSenderSMTPAddress(mail),
                Subject = mail.Subject ?? "",
                FileName = attachment != null ? attachment.FileName ?? "" : "",
                // Reading the header is extra work per mail, so it is done only when it is used.
                MessageHeader = GetUsesProperty(PropertyReader.EmailProperty.MessageHeader) ? MailWrapper.GetOutlookMailHeader(mail) : "",
                EmailDate = mail.ReceivedTime,
                TodaysDate = DateTime.Now,
            };
            Outlook.Recipients recipients = mail.Recipients;
            if (recipients != null && recipients.Count > 0)
            {
                mailWrapper.RecipientName = recipients[1].Name ?? "";
                mailWrapper.RecipientAddress = MailWrapper.GetRecipientSMTPAddress(recipients[1]);
            }
            return Combine(mailWrapper, commonFolderPath);
        }

        public string GetStoragePathCombined(RDOMail mail, RDOAttachment attachment)
        {
            return GetStoragePathCombined(mail, attachment, null);
        }

        public string GetStoragePathCombined(RDOMail mail, RDOAttachment attachment, string commonFolderPath)
        {
            var mailWrapper = new MailWrapper()
            {
                SenderName = mail.SenderName ?? "",
                SenderAddress = MailWrapper.GetSenderSMTPAddress(mail),
                Subject = mail.Subject ?? "",
                FileName = attachment != null ? attachment.FileName ?? "" : "",
                MessageHeader = GetUsesProperty(PropertyReader.EmailProperty.MessageHeader) ? MailWrapper.GetRDOMailHeader(mail) : "",
                EmailDate = mail.ReceivedTime,
                TodaysDate = DateTime.Now,
            };
            RDORecipients recipients = mail.Recipients;
            if (recipients != null && recipients.Count > 0)
            {
                mailWrapper.RecipientName = recipients[1].Name ?? "";
                mailWrapper.RecipientAddress = MailWrapper.GetRecipientSMTPAddress(recipients[1]);
            }
            return Combine(mailWrapper, commonFolderPath);
        }

        /// <summary>
        /// The first free name of the form "name (n).ext", counting from 1.
        /// </summary>
        public static string GetFilenameWithNumber(string path)
        {
            string folder = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int number = 1; ; number++)
            {
                string numberedPath = Path.Combine(folder, name + " (" + number + ")" + extension);
                if (!File.Exists(numberedPath))
                {
                    return numberedPath;
                }
            }
        }

        /// <summary>
        /// Adds today's date (AddDateProcessed) or date and time (AddTimeProcessed) to the name,
        /// e.g. "name 2024-05-31.ext"; if that name is taken too, it is numbered.
        /// </summary>
        public static string GetFilenameWithDateProcessed(string path, FileExistsOption option)
        {
            string format = option == FileExistsOption.AddTimeProcessed ? "yyyy-MM-dd HH-mm-ss" : "yyyy-MM-dd";
            string datedPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + " " + DateTime.Now.ToString(format) + Path.GetExtension(path));
            return File.Exists(datedPath) ? GetFilenameWithNumber(datedPath) : datedPath;
        }

        private bool GetUsesProperty(PropertyReader.EmailProperty property)
        {
            foreach (Match match in cPlaceholderRegex.Matches((StoragePath ?? "") + (FileName ?? "")))
            {
                if (match.Groups[1].Value == property.ToString())
                {
                    return true;
                }
            }
            return false;
        }

        private string Combine(MailWrapper mailWrapper, string commonFolderPath)
        {
            mailWrapper.SenderDomain = GetDomain(mailWrapper.SenderAddress);
            mailWrapper.RecipientDomain = GetDomain(mailWrapper.RecipientAddress);

            string folder = string.IsNullOrEmpty(commonFolderPath) ? ReplacePlaceholders(StoragePath ?? "", mailWrapper) : commonFolderPath;
            string fileNamePattern = FileName;
            if (string.IsNullOrEmpty(fileNamePattern))
            {
                fileNamePattern = "<" + (mailWrapper.FileName.Length > 0 ? nameof(PropertyReader.EmailProperty.FileName) : nameof(PropertyReader.EmailProperty.Subject)) + ">";
            }
            return Path.Combine(folder, ReplacePlaceholders(fileNamePattern, mailWrapper));
        }

        /// <summary>
        /// Unknown names stay as written. Values lose characters not allowed in file names; only
        /// the separator placeholders add separators.
        /// </summary>
        private static string ReplacePlaceholders(string pattern, MailWrapper mailWrapper)
        {
            var propertyReader = new PropertyReader();
            return cPlaceholderRegex.Replace(pattern, match =>
            {
                string name = match.Groups[1].Value;
                if (!Enum.IsDefined(typeof(PropertyReader.EmailProperty), name))
                {
                    return match.Value;
                }
                var property = (PropertyReader.EmailProperty)Enum.Parse(typeof(PropertyReader.EmailProperty), name);
                switch (property)
                {
                    case PropertyReader.EmailProperty.PathSeparatorLocal:
                        return Path.DirectorySeparatorChar.ToString();
                    case PropertyReader.EmailProperty.PathSeparatorNetwork:
                        return new string(Path.DirectorySeparatorChar, 2);
                }
                // Without braces the part properties take the whole value.
                GroupCollection args = match.Groups[2].Success ? match.Groups : null;
                return ToValidFileName(propertyReader.GetPropertyValue(mailWrapper, property, args));
            });
        }

        private static string ToValidFileName(string value)
        {
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (char.IsControl(chars[i]) || cInvalidFileNameChars.IndexOf(chars[i]) >= 0 || Array.IndexOf(Path.GetInvalidFileNameChars(), chars[i]) >= 0)
                {
                    chars[i] = '-';
                }
            }
            return new string(chars);
        }

        private static string GetDomain(string address)
        {
            int at = address.LastIndexOf('@');
            return at >= 0 ? address.Substring(at + 1) : "";
        }
    }
}
