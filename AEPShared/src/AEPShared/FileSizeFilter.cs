namespace AEPShared
{
    /// <summary>
    /// Limits the attachments a profile handles by size; the bounds are exclusive.
    /// </summary>
    public class FileSizeFilter
    {
        public enum ComparisonOperators
        {
            None,
            LowerThan,
            GreaterThan,
            Between,
        }

        public ComparisonOperators Operator { get; set; }
        /// <summary>
        /// The bound for LowerThan and GreaterThan, the lower bound for Between.
        /// </summary>
        public FileSizeValue Value1 { get; set; }
        /// <summary>
        /// The upper bound for Between.
        /// </summary>
        public FileSizeValue Value2 { get; set; }

        public FileSizeFilter()
        {
            Operator = ComparisonOperators.None;
            Value1 = new FileSizeValue();
            Value2 = new FileSizeValue();
        }
    }
}
