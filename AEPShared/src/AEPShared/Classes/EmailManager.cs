/*
 * Applies follow-up actions to one mail: marking it read and moving it to a folder given by path.
 * It works for both the Outlook object model's MailItem and Redemption's RDOMail. The static
 * Process picks a single entry from the list, so settings from several entries are never combined.
 * Moving hands the moved item back to the read-state step, so the mark is also applied to the item
 * in its new folder. Every failure is written to ErrorLog and swallowed, so the caller carries on
 * with the next mail.
 */
using Microsoft.Office.Interop.Outlook;
using Redemption;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AEPShared.Classes
{
    public class EmailManager
    {
        /// <summary>
        /// NoChange leaves the mail untouched. On a MailItem, both MarkAsRead and
        /// MarkAsReadSuppressReceipt just clear UnRead. Only the RDOMail path tells the two apart.
        /// </summary>
        public enum ReadStateOptions
        {
            NoChange = 0,
            MarkAsRead = 1,
            MarkAsReadSuppressReceipt = 2,
        }

        public ReadStateOptions ReadStateOption { get; set; }
        public bool MoveEmail { get; set; }
        /// <summary>
        /// A folder path resolved by OutlookHelper.GetFolderFromPath or by the Redemption session.
        /// It is only used when MoveEmail is true.
        /// </summary>
        public string MoveDestination { get; set; }

        public EmailManager()
        {
            ReadStateOption = ReadStateOptions.NoChange;
            MoveEmail = false;
            MoveDestination = "";
        }

        /// <summary>
        /// Priority is: the first entry that both changes read state and moves, else the first that
        /// changes read state, else the first that moves. Example: with A (MarkAsRead, no move) and
        /// B (NoChange, move), no entry does both, so only A runs and the mail is not moved.
        /// </summary>
        public static void Process(MailItem email, List<EmailManager> emailManagers)
        {
            if (emailManagers.Any(e => e.ReadStateOption != ReadStateOptions.NoChange && e.MoveEmail))
            {
                // Both First calls return the entry that Any just matched. The read state is
                // changed before the move, and the move then repeats the read-state step on the
                // moved item.
                emailManagers.First(e => e.ReadStateOption != ReadStateOptions.NoChange && e.MoveEmail).ProcessChangeReadState(email);
                emailManagers.First(e => e.ReadStateOption != ReadStateOptions.NoChange && e.MoveEmail).ProcessMoveEmail(email);
            }
            else if (emailManagers.Any(e => e.ReadStateOption != ReadStateOptions.NoChange))
            {
                emailManagers.First(e => e.ReadStateOption != ReadStateOptions.NoChange).ProcessChangeReadState(email);
            }
            else if (emailManagers.Any(e => e.MoveEmail))
            {
                emailManagers.First(e => e.MoveEmail).ProcessMoveEmail(email);
            }
        }

        /// <summary>
        /// Same selection rules as the MailItem overload, applied to a Redemption item.
        /// </summary>
        public static void Process(RDOMail email, List<EmailManager> emailManagers)
        {
            if (emailManagers.Any(e => e.ReadStateOption != ReadStateOptions.NoChange && e.MoveEmail))
            {
                emailManagers.First(e => e.ReadStateOption != ReadStateOptions.NoChange && e.MoveEmail).ProcessChangeReadState(email);
                emailManagers.First(e => e.ReadStateOption != ReadStateOptions.NoChange && e.MoveEmail).ProcessMoveEmail(email);
            }
            else if (emailManagers.Any(e => e.ReadStateOption != ReadStateOptions.NoChange))
            {
                emailManagers.First(e => e.ReadStateOption != ReadStateOptions.NoChange).ProcessChangeReadState(email);
            }
            else if (emailManagers.Any(e => e.MoveEmail))
            {
                emailManagers.First(e => e.MoveEmail).ProcessMoveEmail(email);
            }
        }

        public void ProcessChangeReadState(MailItem email)
        {
            try
            {
                // Only unread mail is touched, so mail that is already read stays as it is.
                if (email.UnRead && ReadStateOption != ReadStateOptions.NoChange)
                {
                    email.UnRead = false;
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }

        public void ProcessChangeReadState(RDOMail mail)
        {
            try
            {
                if (mail.UnRead && ReadStateOption != ReadStateOptions.NoChange)
                {
                    // The argument is true only for MarkAsReadSuppressReceipt, which asks
                    // Redemption to mark the mail read without sending a read receipt.
                    mail.MarkRead(ReadStateOption == ReadStateOptions.MarkAsReadSuppressReceipt);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }

        public void ProcessMoveEmail(MailItem email)
        {
            if (MoveEmail == false)
            {
                return;
            }

            try
            {
                // If the path resolves to no folder, the mail stays where it is and nothing is
                // logged.
                Folder folder = OutlookHelper.GetFolderFromPath(email.Application.GetNamespace("MAPI"), MoveDestination);
                if (folder != null)
                {
                    // Move returns the item in its new folder. The read-state step runs only when
                    // that result is a MailItem.
                    if (email.Move(folder) is MailItem mail)
                    {
                        ProcessChangeReadState(mail);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }

        public void ProcessMoveEmail(RDOMail email)
        {
            if (MoveEmail == false)
            {
                return;
            }

            try
            {
                RDOFolder folder = email.Session.GetFolderFromPath(MoveDestination);
                if (folder != null)
                {
                    // A null result from Move skips the read-state step without any error.
                    RDOMail mail = email.Move(folder);
                    if (mail != null)
                    {
                        ProcessChangeReadState(mail);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }
    }
}
