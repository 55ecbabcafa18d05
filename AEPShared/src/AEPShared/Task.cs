/*
 * Maps each task type to its display caption from SharedGlobalStrings; a value outside the enum
 * gets an empty string.
 */
namespace AEPShared
{
    /// <summary>
    /// The kinds of task a profile can carry out.
    /// </summary>
    public class Task
    {
        public enum Types
        {
            SaveAttachments,
            SaveEmailContent,
            Print,
        }

        public static string GetTaskTypeAsString(Types type)
        {
            switch (type)
            {
                case Types.SaveAttachments:
                    return SharedGlobalStrings.AnhängeSpeichern;
                case Types.SaveEmailContent:
                    return SharedGlobalStrings.EmailSpeichern;
                case Types.Print:
                    return SharedGlobalStrings.Drucken;
                // Reached only by values cast from integers outside Types, e.g. (Types)7.
                default:
                    return "";
            }
        }
    }
}
