using System;

namespace AEPShared
{
    /// <summary>
    /// One entry of the error log: the exception and an optional text such as the mail subject.
    /// </summary>
    public class ErrorLogItem
    {
        public DateTime Time { get; set; }
        public Exception Exception { get; set; }
        public string AdditionalText { get; set; }

        public ErrorLogItem(Exception exception, string additionalText = "")
        {
            Time = DateTime.Now;
            Exception = exception;
            AdditionalText = additionalText ?? "";
        }
    }
}
