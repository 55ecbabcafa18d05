/*
 * Records one handled mail. The constructors copy the sender, entry id, received time, subject and
 * attachment names from either an Outlook MailItem or a Redemption RDOMail, and keep the live
 * object alongside. COM and session handles are excluded from JSON and dropped by
 * CleanUpComObjects. AddTaskData sorts task results into one typed list per task kind, and
 * GetTaskDataList merges them back. The static caption methods and the instance value methods
 * build matching two-line texts with non-breaking spaces, and the Short format cuts each part at
 * 40 characters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Redemption;

namespace AEPShared
{
    [Serializable]
    public class ProcessedItem
    {
        public enum ItemProcessType
        {
            Regular,
            Subsequent
        }

        public enum DataFormats
        {
            Short,
            Long
        }

        public ItemProcessType ProcessType { get; set; }
        public DateTime ReceivedDate { get; set; }
        public DateTime ProcessedDate { get; set; }
        public string SenderAddress { get; set; }
        public string EmailId { get; set; }
        public string EmailFolderPath { get; set; }
        public string Subject { get; set; }
        public List<string> Attachments { get; set; }
        public bool Visible { get; set; }
        public List<TaskDataSaveAttachments> DataListSaveAttachments { get; set; }
        public List<TaskDataSaveEmails> DataListSaveEmails { get; set; }
        public List<TaskDataPrint> DataListPrint { get; set; }

        /// <summary>
        /// Newtonsoft skips these JsonIgnore members, so only the plain data above is written to
        /// the file.
        /// </summary>
        [JsonIgnore]
        public MailItem EMail { get; set; }

        [JsonIgnore]
        public Microsoft.Office.Interop.Outlook.Attachment Attachment { get; set; }

        [JsonIgnore]
        public RDOMail OriginalEMailRDO { get; set; }

        [JsonIgnore]
        public RDOMail EMailRDO { get; set; }

        [JsonIgnore]
        public RDOAttachment AttachmentRDO { get; set; }

        [JsonIgnore]
        public Microsoft.Office.Interop.Outlook.Application OutlookApplication { get; set; }

        [JsonIgnore]
        public Microsoft.Office.Interop.Word.Application WordApplication { get; set; }

        [JsonIgnore]
        public RDOSession Session { get; set; }

        [JsonIgnore]
        public Profile Profile { get; set; }

        [JsonIgnore]
        public string CommonFolderPath { get; set; }

        /// <summary>
        /// Runs the default constructor first, so the lists and defaults exist before anything
        /// else. Each try block logs and swallows its own failure, so a broken attachment
        /// collection does not stop the header fields from being read. A failure partway leaves the
        /// remaining fields at their defaults.
        /// </summary>
        public ProcessedItem(MailItem email) : this()
        {
            Attachments = new List<string>();
            try
            {
                var attachments = email.Attachments;
                // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (var i = 1; i <= attachments.Count; i++)
                {
                    var attachment = attachments[i];
                    Attachments.Add(attachment.DisplayName);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
            try
            {
                SenderAddress = MailWrapper.GetSenderSMTPAddress(email);
                EmailId = email.EntryID;
                ReceivedDate = email.ReceivedTime;
                Subject = email.Subject;
                EMail = email;
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }

        /// <summary>
        /// The header fields are read from the message as it was passed in. Only the attachment
        /// names come from the decrypted copy.
        /// </summary>
        public ProcessedItem(RDOMail email) : this()
        {
            try
            {
                SenderAddress = MailWrapper.GetSenderSMTPAddress(email);
                EmailId = email.EntryID;
                ReceivedDate = email.ReceivedTime;
                Subject = email.Subject;
                EMailRDO = email;
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
            // For an encrypted message, the attachments are read from GetDecryptedMessage's
            // result. EMailRDO still refers to the original message.
            if (email is RDOEncryptedMessage)
            {
                email = (email as RDOEncryptedMessage).GetDecryptedMessage();
            }
            Attachments = new List<string>();
            try
            {
                var attachments = email.Attachments;
                for (var i = 1; i <= attachments.Count; i++)
                {
                    var attachment = attachments[i];
                    Attachments.Add(attachment.DisplayName);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }

        public ProcessedItem()
        {
            ProcessType = ItemProcessType.Regular;
            ProcessedDate = DateTime.Now;
            Subject = "";
            Attachments = new List<string>();
            Visible = true;
            DataListSaveAttachments = new List<TaskDataSaveAttachments>();
            DataListSaveEmails = new List<TaskDataSaveEmails>();
            DataListPrint = new List<TaskDataPrint>();
        }

        /// <summary>
        /// Only clears the references by setting them to null; no explicit COM release call is made
        /// here.
        /// </summary>
        public void CleanUpComObjects()
        {
            OutlookApplication = null;
            WordApplication = null;
            Session = null;
            Attachment = null;
            AttachmentRDO = null;
            EMail = null;
            EMailRDO = null;
            OriginalEMailRDO = null;
        }

        /// <summary>
        /// Clears the list first, so the names replace the list rather than being appended to it.
        /// </summary>
        public void SetAttachmentList(RDOAttachments attachments)
        {
            Attachments.Clear();
            foreach (RDOAttachment attachment in attachments)
            {
                Attachments.Add(attachment.DisplayName);
            }
        }

        /// <summary>
        /// Task data of any other subtype is ignored without error.
        /// </summary>
        public void AddTaskData(TaskData taskData)
        {
            if (taskData is TaskDataSaveAttachments)
            {
                DataListSaveAttachments.Add(taskData as TaskDataSaveAttachments);
            }
            else if (taskData is TaskDataSaveEmails)
            {
                DataListSaveEmails.Add(taskData as TaskDataSaveEmails);
            }
            else if (taskData is TaskDataPrint)
            {
                DataListPrint.Add(taskData as TaskDataPrint);
            }
        }

        /// <summary>
        /// Returns a new list in a fixed order: save-attachment entries first, then save-email
        /// entries, then print entries.
        /// </summary>
        public List<TaskData> GetTaskDataList()
        {
            var lst = new List<TaskData>();
            lst.AddRange(DataListSaveAttachments);
            lst.AddRange(DataListSaveEmails);
            lst.AddRange(DataListPrint);
            return lst;
        }

        /// <summary>
        /// Replaces only ordinary spaces with U+00A0, so the text is not broken at those spaces
        /// when it wraps. Newlines and other whitespace stay as they are.
        /// </summary>
        public static string ReplaceWhiteSpace(string text)
        {
            return text.Replace(' ', '\u00A0');
        }

        public static string GetDateCaption()
        {
            // The two caption lines pair with GetDateValues: processed date first, received date
            // second.
            return ReplaceWhiteSpace($"{SharedGlobalStrings.Bearbeitet}:{Environment.NewLine}{SharedGlobalStrings.Empfangen}");
        }

        public string GetDateValues(CultureInfo cultureInfo)
        {
            return ReplaceWhiteSpace($"{ProcessedDate.ToString(cultureInfo)}{Environment.NewLine}{ReceivedDate.ToString(cultureInfo)}");
        }

        public static string GetData1Caption()
        {
            return ReplaceWhiteSpace($"{SharedGlobalStrings.Absender}:{Environment.NewLine}{SharedGlobalStrings.Empfänger}:");
        }

        public static string GetData2Caption()
        {
            return ReplaceWhiteSpace($"{SharedGlobalStrings.Betreff}:{Environment.NewLine}{SharedGlobalStrings.Anhänge}:");
        }

        /// <summary>
        /// In Short format, text longer than 40 characters is cut to its first 40 characters plus
        /// "...". For example, a 45-character subject becomes 43 characters. Long format and null
        /// text are returned unchanged.
        /// </summary>
        static string GetTextLimited(DataFormats format, string text)
        {
            if (format == DataFormats.Short)
            {
                const int maxLength = 40;
                if (text != null && text.Length > maxLength)
                {
                    return $"{text.Substring(0, maxLength)}...";
                }
            }
            return text;
        }

        public string GetData1Values(DataFormats format = DataFormats.Short)
        {
            // Every double backslash is removed, such as the one that starts an Outlook folder
            // path, before the path is shortened.
            return ReplaceWhiteSpace($"{GetTextLimited(format, SenderAddress)}{Environment.NewLine}{GetTextLimited(format, EmailFolderPath.Replace("\\\\", ""))}");
        }

        public string GetData2Values(DataFormats format = DataFormats.Short)
        {
            // The attachment names are joined with "; " before shortening, so in Short format the
            // whole list shares one 40-character limit.
            return ReplaceWhiteSpace($"{GetTextLimited(format, Subject)}{Environment.NewLine}{GetTextLimited(format, string.Join("; ", Attachments))}");
        }
    }
}
