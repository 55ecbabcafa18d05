/*
 * Holds the mail values that placeholders in paths and file names are replaced with. Its static
 * helpers read SMTP addresses and transport headers from both Outlook interop and Redemption mail
 * objects. The two families of overloads follow the same logic and differ only in the API they
 * read from: Outlook reads through PropertyAccessor.GetProperty, Redemption through Fields, both
 * with the same MAPI property names. Each helper catches every exception, logs it to ErrorLog and
 * returns "", so a caller cannot tell a failed read from a missing value.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Exception = System.Exception;

namespace AEPShared
{
    /// <summary>
    /// The values of one mail that placeholders in paths and file names are replaced with, and
    /// helpers that read SMTP addresses and transport headers from Outlook and Redemption mails.
    /// </summary>
    public class MailWrapper
    {
        /// <summary>
        /// These are MAPI property names in schema form, accepted both by Outlook's
        /// PropertyAccessor and by Redemption's Fields indexer.
        /// </summary>
        private const string cPrTransportMessageHeaders = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
        private const string cPrSenderSmtpAddress = "http://schemas.microsoft.com/mapi/proptag/0x5D01001F";
        private const string cPrSmtpAddress = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";

        /// <summary>
        /// String values start as "" rather than null, so a placeholder left unset is replaced with
        /// nothing.
        /// </summary>
        public string SenderName { get; set; } = "";
        public string SenderAddress { get; set; } = "";
        public string SenderDomain { get; set; } = "";
        public string RecipientName { get; set; } = "";
        public string RecipientAddress { get; set; } = "";
        public string RecipientDomain { get; set; } = "";
        public string Subject { get; set; } = "";
        public string FileName { get; set; } = "";
        public string MessageHeader { get; set; } = "";
        /// <summary>
        /// EmailDate has no initializer and stays DateTime.MinValue until it is assigned.
        /// </summary>
        public DateTime EmailDate { get; set; }
        /// <summary>
        /// This is set once, when the wrapper is created, and does not advance afterwards.
        /// </summary>
        public DateTime TodaysDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Exchange senders ("EX") carry an X.500 address; their SMTP address is read from
        /// PR_SENDER_SMTP_ADDRESS. Every other sender address is already SMTP.
        /// </summary>
        public static string GetSenderSMTPAddress(MailItem mail)
        {
            try
            {
                if (mail.SenderEmailType == "EX")
                {
                    // The "as string" cast turns a property of another type into null, and the
                    // null then falls through to the X.500 address below.
                    string smtpAddress = mail.PropertyAccessor.GetProperty(cPrSenderSmtpAddress) as string;
                    if (!string.IsNullOrEmpty(smtpAddress))
                    {
                        return smtpAddress;
                    }
                }
                // This return is also reached for an Exchange sender whose SMTP property is empty,
                // in which case the X.500 address is returned unchanged.
                return mail.SenderEmailAddress ?? "";
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
                return "";
            }
        }

        public static string GetSenderSMTPAddress(RDOMail mail)
        {
            try
            {
                if (mail.SenderEmailType == "EX")
                {
                    // Redemption reads the same property through Fields; a missing value gives
                    // null or a non-string, which also falls back to SenderEmailAddress.
                    string smtpAddress = mail.Fields[cPrSenderSmtpAddress] as string;
                    if (!string.IsNullOrEmpty(smtpAddress))
                    {
                        return smtpAddress;
                    }
                }
                return mail.SenderEmailAddress ?? "";
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
                return "";
            }
        }

        /// <summary>
        /// An address without "@" is an Exchange address; its SMTP address is read from
        /// PR_SMTP_ADDRESS.
        /// </summary>
        public static string GetRecipientSMTPAddress(Recipient recipient)
        {
            try
            {
                string address = recipient.Address ?? "";
                // A null Address has already become "", which has no "@", so the property lookup
                // is still tried.
                if (!address.Contains("@"))
                {
                    string smtpAddress = recipient.PropertyAccessor.GetProperty(cPrSmtpAddress) as string;
                    if (!string.IsNullOrEmpty(smtpAddress))
                    {
                        return smtpAddress;
                    }
                }
                // If the property is also empty, the returned address is the non-SMTP Address, or
                // "" when it was null.
                return address;
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
                return "";
            }
        }

        public static string GetRecipientSMTPAddress(RDORecipient recipient)
        {
            try
            {
                string address = recipient.Address ?? "";
                if (!address.Contains("@"))
                {
                    // This works the same way as the Outlook overload, with Fields in place of
                    // PropertyAccessor.
                    string smtpAddress = recipient.Fields[cPrSmtpAddress] as string;
                    if (!string.IsNullOrEmpty(smtpAddress))
                    {
                        return smtpAddress;
                    }
                }
                return address;
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
                return "";
            }
        }

        /// <summary>
        /// The internet headers the mail arrived with; empty for mails that have none, such as
        /// drafts.
        /// </summary>
        public static string GetOutlookMailHeader(MailItem mail)
        {
            try
            {
                // Mails without transport headers, or with a non-string value, yield "" rather
                // than null.
                return mail.PropertyAccessor.GetProperty(cPrTransportMessageHeaders) as string ?? "";
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
                return "";
            }
        }

        public static string GetRDOMailHeader(RDOMail mail)
        {
            try
            {
                // Both an absent field and a non-string value end as "".
                return mail.Fields[cPrTransportMessageHeaders] as string ?? "";
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
                return "";
            }
        }
    }
}
