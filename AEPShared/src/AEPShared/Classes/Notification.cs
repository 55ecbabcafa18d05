/*
 * Builds and sends a status mail for one processed email and its task, and can play a sound.
 * SendMail routes by the global notification account type: Standard uses the Outlook instance
 * carried by the processed item, and any other type uses SMTP. Both routes first ask
 * GetMessageData whether the task's outcome should be reported at all. Only SendMail catches
 * errors, so the two send methods throw to their caller when called directly.
 */
using AEPShared.Classes.Options;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Linq;
using System.Media;
using System.Net;
using System.Net.Mail;

namespace AEPShared.Classes
{
    public class Notification
    {
        public bool PlaySound { get; set; }
        public string SoundFilename { get; set; }
        public bool NotifyOnSuccess { get; set; }
        public bool NotifyOnError { get; set; }
        public string Recipients { get; set; }

        public Notification()
        {
            PlaySound = false;
            SoundFilename = "";
            NotifyOnSuccess = false;
            NotifyOnError = false;
            Recipients = "";
        }

        /// <summary>
        /// The password is decrypted from the options on every call. A Timeout of 20000 ms means a
        /// send gives up after 20 seconds.
        /// </summary>
        public static SmtpClient GetSmtpClientFromOptionsNotifications(OptionsNotifications sendOptions)
        {
            return new SmtpClient
            {
                Host = sendOptions.Host,
                Port = sendOptions.Port,
                EnableSsl = sendOptions.EnableSSL,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Credentials = new NetworkCredential(sendOptions.UserName, sendOptions.GetPasswordDecrypted()),
                Timeout = 20000
            };

        }

        /// <summary>
        /// Returns false when the outcome has no matching flag enabled, and nothing is sent.
        /// Example: NotifyOnSuccess is true and NotifyOnError is false, and the task ended with
        /// Error, so the result is false. The out values are assigned even then.
        /// </summary>
        public bool GetMessageData(ProcessedItem processedItem, TaskData taskData, out string subject, out string body)
        {
            subject = "AEP-Status: ";
            body = "";

            if (NotifyOnSuccess && taskData.ProcessStatus == TaskData.TaskProcessStatus.Success)
            {
                subject += SharedGlobalStrings.Erfolg;
            }
            else if (NotifyOnError && taskData.ProcessStatus == TaskData.TaskProcessStatus.Error)
            {
                subject += SharedGlobalStrings.Fehler;
            }
            else
            {
                return false;
            }

            // Caption and value texts are split into lines with empty ones dropped. Caption line i
            // pairs with value line i.
            string[] tempCaption = taskData.GetStatusCaption().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            string[] tempValue = taskData.GetStatusValues().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // Only the first and last status lines are used, so a single-line status appears
            // twice. Replace strips every double backslash from the folder path, turning
            // \\Mailbox\Inbox into Mailbox\Inbox.
            body = SharedGlobalStrings.Profil + ": " + taskData.ProfileName + Environment.NewLine +
                   SharedGlobalStrings.Aufgabe + ": " + Task.GetTaskTypeAsString(taskData.GetTaskType()) + Environment.NewLine + Environment.NewLine +
                   SharedGlobalStrings.EmailDaten + ": " + Environment.NewLine +
                   SharedGlobalStrings.Bearbeitet + ": " + processedItem.ProcessedDate.ToString() + Environment.NewLine +
                   SharedGlobalStrings.Empfangen + ": " + processedItem.ReceivedDate.ToString() + Environment.NewLine +
                   SharedGlobalStrings.Absender + ": " + processedItem.SenderAddress + Environment.NewLine +
                   SharedGlobalStrings.Empfänger + ": " + processedItem.EmailFolderPath.Replace("\\\\", "") + Environment.NewLine +
                   SharedGlobalStrings.Betreff + ": " + processedItem.Subject + Environment.NewLine + Environment.NewLine +
                   SharedGlobalStrings.Status + ": " + Environment.NewLine + tempCaption.First() + " " + tempValue.First() + Environment.NewLine + tempCaption.Last() + " " + tempValue.Last();

            return true;
        }

        public void SendMail(ProcessedItem processedItem, TaskData taskData)
        {
            try
            {
                if (AEPShared.Options.Instance.Notifications.AccountType == OptionsNotifications.AccountTypes.Standard)
                {
                    SendMailViaOutlook(processedItem.OutlookApplication, processedItem, taskData);
                }
                else
                {
                    SendMailViaSmtp(processedItem, taskData);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }

        public void SendMailViaSmtp(ProcessedItem processedItem, TaskData taskData)
        {
            if (!GetMessageData(processedItem, taskData, out string subject, out string body))
            {
                return;
            }

            SmtpClient smtpClient = Notification.GetSmtpClientFromOptionsNotifications(AEPShared.Options.Instance.Notifications);

            // The sender is the SMTP user name. Recipients goes to SmtpClient as is, where
            // addresses are comma-separated.
            string from = AEPShared.Options.Instance.Notifications.UserName;
            string to = Recipients;

            smtpClient.Send(from, to, subject, body);
        }

        public void SendMailViaOutlook(Application outlookApplication, ProcessedItem processedItem, TaskData taskData)
        {
            if (!GetMessageData(processedItem, taskData, out string subject, out string body))
            {
                return;
            }

            MailItem outlookMail = outlookApplication.CreateItem(OlItemType.olMailItem);
            // Outlook separates addresses in To with semicolons, so commas from the shared
            // Recipients string are converted.
            outlookMail.To = Recipients.Replace(',', ';');
            outlookMail.Subject = subject;
            outlookMail.Body = body;
            outlookMail.Send();
        }

        public void ExecutePlaySound()
        {
            try
            {
                if (PlaySound)
                {
                    SoundPlayer player = new SoundPlayer(SoundFilename);
                    // PlaySync blocks until playback ends. A missing or unreadable file is only
                    // logged.
                    player.PlaySync();
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }
    }
}
