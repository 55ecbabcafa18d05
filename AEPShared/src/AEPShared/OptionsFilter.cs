namespace AEPShared
{
    public class OptionsFilter
    {
        /// <summary>
        /// Displayed is the size the mail client reports; Actual is the length of the attachment's
        /// data.
        /// </summary>
        public enum SizeTypes
        {
            Displayed,
            Actual
        }

        public SizeTypes SizeType { get; set; } = SizeTypes.Displayed;
    }
}
