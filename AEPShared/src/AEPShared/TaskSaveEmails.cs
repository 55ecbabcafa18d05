namespace AEPShared
{
    /// <summary>
    /// Settings of a profile that saves the e-mail itself.
    /// </summary>
    public class TaskSaveEmails
    {
        /// <summary>
        /// Members shared with Outlook's OlSaveAsType carry its values, because FileWriter casts
        /// them; the others are always mapped before such a cast.
        /// </summary>
        public enum FileTypes
        {
            olTXT = 0,
            olRTF = 1,
            olTemplate = 2,
            olMSG = 3,
            olDoc = 4,
            olHTML = 5,
            olMSGUnicode = 9,
            olMHTML = 10,
            olOriginal = 100,
            olPdf = 101,
            olMSGEncryptionRetained = 102,
            olMSGUnicodeEncryptionRetained = 103,
        }

        public FileTypes FileType { get; set; }
        public StorageManager StorageManager { get; set; }
        public ExecutionManager ExecutionManager { get; set; }
        public PDFOptions PDFOptions { get; set; }

        public TaskSaveEmails()
        {
            FileType = FileTypes.olMSGUnicode;
            // The storage path is given without extension; FileWriter appends the one of FileType.
            StorageManager = new StorageManager() { FileName = "<" + PropertyReader.EmailProperty.Subject + ">" };
            ExecutionManager = new ExecutionManager();
            PDFOptions = new PDFOptions();
        }

        /// <summary>
        /// The extension with its leading dot. olOriginal has none of its own: FileWriter maps it
        /// to the type of the mail's body first.
        /// </summary>
        public static string GetFileTypeAsFileExtension(FileTypes fileType)
        {
            switch (fileType)
            {
                case FileTypes.olTXT:
                    return ".txt";
                case FileTypes.olRTF:
                    return ".rtf";
                case FileTypes.olTemplate:
                    return ".oft";
                case FileTypes.olMSG:
                case FileTypes.olMSGUnicode:
                case FileTypes.olMSGEncryptionRetained:
                case FileTypes.olMSGUnicodeEncryptionRetained:
                    return ".msg";
                case FileTypes.olDoc:
                    return ".doc";
                case FileTypes.olHTML:
                    return ".html";
                case FileTypes.olMHTML:
                    return ".mht";
                case FileTypes.olPdf:
                    return ".pdf";
                default:
                    return "";
            }
        }
    }
}
