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
                    return "Anhänge speichern";
                case Types.SaveEmailContent:
                    return "E-Mail speichern";
                case Types.Print:
                    return "Drucken";
                default:
                    return "";
            }
        }
    }
}
