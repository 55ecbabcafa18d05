/*
 * Builds the text for one file-name placeholder from a MailWrapper. GetPropertyValue picks a
 * sender, recipient, subject, file name, header or date part by the EmailProperty value. For the
 * PartL and PartR variants it passes the regex groups of the matched placeholder to GetPartL or
 * GetPartR. Those read a start and a length through GetGroupCollectionAsTuple and cut a left- or
 * right-anchored slice, clamped to the value's bounds. Every result then has path-invalid
 * characters replaced and is trimmed.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace AEPShared
{
    /// <summary>
    /// Turns placeholders used in file names into text taken from a message and the current date.
    /// </summary>
    public class PropertyReader
    {
        /// <summary>
        /// Each member selects one case in GetPropertyValue; the Email members read the wrapper's
        /// EmailDate and the Todays members read its TodaysDate.
        /// </summary>
        public enum EmailProperty
        {
            SenderName,
            SenderAddress,
            SenderDomain,
            Subject,
            EmailYear4,
            EmailYear2,
            EmailMonth,
            EmailDay,
            EmailHour,
            EmailMinute,
            EmailSecond,
            TodaysYear4,
            TodaysYear2,
            TodaysMonth,
            TodaysDay,
            TodaysHour,
            TodaysMinute,
            TodaysSecond,
            FileName,
            PathSeparatorLocal,
            PathSeparatorNetwork,
            FileNamePartL,
            FileNamePartR,
            SubjectPartL,
            SubjectPartR,
            RecipientName,
            RecipientAddress,
            RecipientDomain,
            MessageHeader,
            EmailMonthName,
            EmailMonthNameAbbreviated,
            TodaysMonthName,
            TodaysMonthNameAbbreviated
        }

        /// <summary>
        /// Characters invalid in paths become "-" and the result is trimmed; a null property value
        /// throws here.
        /// </summary>
        public string GetPropertyValue(MailWrapper mailWrapper, EmailProperty property, GroupCollection args = null)
        {
            // Any property without a case below, such as PathSeparatorLocal and
            // PathSeparatorNetwork, keeps this empty string.
            string ret = "";
            switch (property)
            {
                case EmailProperty.SenderName:
                    ret = mailWrapper.SenderName;
                    break;
                case EmailProperty.SenderAddress:
                    ret = mailWrapper.SenderAddress;
                    break;
                case EmailProperty.SenderDomain:
                    ret = mailWrapper.SenderDomain;
                    break;
                case EmailProperty.RecipientName:
                    ret = mailWrapper.RecipientName;
                    break;
                case EmailProperty.RecipientAddress:
                    ret = mailWrapper.RecipientAddress;
                    break;
                case EmailProperty.RecipientDomain:
                    ret = mailWrapper.RecipientDomain;
                    break;
                case EmailProperty.Subject:
                    ret = mailWrapper.Subject;
                    break;
                case EmailProperty.SubjectPartL:
                    ret = GetPartL(mailWrapper.Subject, args);
                    break;
                case EmailProperty.SubjectPartR:
                    ret = GetPartR(mailWrapper.Subject, args);
                    break;
                case EmailProperty.EmailYear4:
                    ret = mailWrapper.EmailDate.Year.ToString();
                    break;
                case EmailProperty.EmailYear2:
                    // Last two digits of a four-digit year, e.g. 2024 gives "24".
                    ret = mailWrapper.EmailDate.Year.ToString().Substring(2);
                    break;
                case EmailProperty.EmailMonth:
                    // D2 pads to two digits, e.g. month 3 gives "03"; the day, hour, minute and
                    // second parts below are padded the same way.
                    ret = mailWrapper.EmailDate.Month.ToString("D2");
                    break;
                case EmailProperty.EmailMonthName:
                    // Month names follow the current thread culture.
                    ret = mailWrapper.EmailDate.ToString("MMMM");
                    break;
                case EmailProperty.EmailMonthNameAbbreviated:
                    ret = mailWrapper.EmailDate.ToString("MMM");
                    break;
                case EmailProperty.EmailDay:
                    ret = mailWrapper.EmailDate.Day.ToString("D2");
                    break;
                case EmailProperty.EmailHour:
                    ret = mailWrapper.EmailDate.Hour.ToString("D2");
                    break;
                case EmailProperty.EmailMinute:
                    ret = mailWrapper.EmailDate.Minute.ToString("D2");
                    break;
                case EmailProperty.EmailSecond:
                    ret = mailWrapper.EmailDate.Second.ToString("D2");
                    break;
                // Today's values come from the wrapper's TodaysDate, not from reading the clock
                // here.
                case EmailProperty.TodaysYear4:
                    ret = mailWrapper.TodaysDate.Year.ToString();
                    break;
                case EmailProperty.TodaysYear2:
                    ret = mailWrapper.TodaysDate.Year.ToString().Substring(2);
                    break;
                case EmailProperty.TodaysMonth:
                    ret = mailWrapper.TodaysDate.Month.ToString("D2");
                    break;
                case EmailProperty.TodaysMonthName:
                    ret = mailWrapper.TodaysDate.ToString("MMMM");
                    break;
                case EmailProperty.TodaysMonthNameAbbreviated:
                    ret = mailWrapper.TodaysDate.ToString("MMM");
                    break;
                case EmailProperty.TodaysDay:
                    ret = mailWrapper.TodaysDate.Day.ToString("D2");
                    break;
                case EmailProperty.TodaysHour:
                    ret = mailWrapper.TodaysDate.Hour.ToString("D2");
                    break;
                case EmailProperty.TodaysMinute:
                    ret = mailWrapper.TodaysDate.Minute.ToString("D2");
                    break;
                case EmailProperty.TodaysSecond:
                    ret = mailWrapper.TodaysDate.Second.ToString("D2");
                    break;
                case EmailProperty.FileName:
                    ret = mailWrapper.FileName;
                    break;
                case EmailProperty.FileNamePartL:
                    ret = GetPartL(mailWrapper.FileName, args);
                    break;
                case EmailProperty.FileNamePartR:
                    ret = GetPartR(mailWrapper.FileName, args);
                    break;
                case EmailProperty.MessageHeader:
                    ret = mailWrapper.MessageHeader;
                    break;
            }
            // Only characters invalid in a path are replaced, so backslashes in the value survive
            // this step.
            foreach (var c in Path.GetInvalidPathChars())
            {
                ret = ret.Replace(c, '-');
            }
            // Trim runs after the replacement, so leading or trailing whitespace from the message
            // value never reaches the file name.
            return ret.Trim();
        }

        /// <summary>
        /// Reads the start from group 2 and the length from group 3. A group that is empty or not a
        /// number leaves 0, and the callers treat 0 as not given, so an explicit 0 behaves like an
        /// absent value.
        /// </summary>
        private Tuple<int, int> GetGroupCollectionAsTuple(GroupCollection args)
        {
            // third Group (2) is the start index, forth Group (3) is the length
            int startIndex = 0;
            int length = 0;
            if (args == null)
            {
                return Tuple.Create(0, 0);
            }
            if (args[2] != null)
            {
                Int32.TryParse(args[2].ToString(), out startIndex);
            }
            if (args[3] != null)
            {
                Int32.TryParse(args[3].ToString(), out length);
            }
            return Tuple.Create(startIndex, length);
        }

        /// <summary>
        /// Takes a slice counted from the left. For "Invoice2024", start 2 with length 3 gives
        /// "voi", length 4 alone gives "Invo", and start 7 alone gives "2024". With neither given,
        /// the length stays 0 and the result is empty.
        /// </summary>
        private string GetPartL(string propertyValue, GroupCollection args)
        {
            int startIndex = 0;
            int length = 0;
            Tuple<int, int> startAndLength = GetGroupCollectionAsTuple(args);
            // With no groups the whole value is returned; the tuple above is (0, 0) in that case
            // and is not used.
            if (args == null)
            {
                return propertyValue;
            }
            // Both set: substring from start with that length. Only length: prefix of that length.
            // Only start: everything from start on.
            if (startAndLength.Item1 != 0 && startAndLength.Item2 != 0)
            {
                startIndex = startAndLength.Item1;
                length = startAndLength.Item2;
            }
            else if (startAndLength.Item1 == 0)
            {
                startIndex = 0;
                length = startAndLength.Item2;
            }
            else
            {
                startIndex = startAndLength.Item1;
                // Math.Max keeps the length from going negative when the start lies past the end.
                length = Math.Max(0, propertyValue.Length - startIndex);
            }
            // Start and length are clamped so an oversized request returns what is there instead
            // of throwing.
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            // A start beyond the end is moved to the end and the length clipped to 0, so start 20
            // alone on "report" returns "".
            if (startIndex > propertyValue.Length)
            {
                startIndex = propertyValue.Length;
            }
            // For example, start 2 with length 10 on "report" clips the length to 4 and returns
            // "port".
            if ((startIndex + length) > propertyValue.Length)
            {
                length = propertyValue.Length - startIndex;
            }
            return propertyValue.Substring(startIndex, length);
        }

        /// <summary>
        /// Takes a slice whose start is counted back from the right end. For "Invoice2024" (11
        /// characters), start 4 with length 2 begins at index 7 and gives "20", and length 3 alone
        /// begins at index 8 and gives "024". With neither given, the start is the end of the value
        /// and the result is empty.
        /// </summary>
        private string GetPartR(string propertyValue, GroupCollection args)
        {
            int startIndex = 0;
            int length = 0;
            Tuple<int, int> startAndLength = GetGroupCollectionAsTuple(args);
            if (args == null)
            {
                return propertyValue;
            }
            // Both set: start counted back from the end, then that length. Only length: last that
            // many characters. Only start: last that many characters, e.g. start 3 on "report"
            // gives "ort".
            if (startAndLength.Item1 != 0 && startAndLength.Item2 != 0)
            {
                startIndex = propertyValue.Length - startAndLength.Item1;
                length = startAndLength.Item2;
            }
            else if (startAndLength.Item1 == 0)
            {
                startIndex = propertyValue.Length - startAndLength.Item2;
                length = startAndLength.Item2;
            }
            else
            {
                startIndex = propertyValue.Length - startAndLength.Item1;
                length = startAndLength.Item1;
            }
            // A request longer than the value makes the start negative. For example, length 20
            // alone on "report" gives start -14, which becomes 0; the length is then clipped to 6,
            // so the whole word is returned.
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            if (startIndex > propertyValue.Length)
            {
                startIndex = propertyValue.Length;
            }
            // Clipping the length keeps Substring within the value, e.g. start 3 with length 5 on
            // "report" starts at index 3 and returns only "ort".
            if ((startIndex + length) > propertyValue.Length)
            {
                length = propertyValue.Length - startIndex;
            }
            return propertyValue.Substring(startIndex, length);
        }
    }
}
