namespace AEPShared
{
    /// <summary>
    /// A size as a number and a unit, e.g. 1.5 MB.
    /// </summary>
    public class FileSizeValue
    {
        public enum Units
        {
            Byte,
            KB,
            MB,
            GB,
        }

        public double Value { get; set; }
        public Units Unit { get; set; }

        public FileSizeValue()
        {
            Value = 0;
            Unit = Units.KB;
        }

        /// <summary>
        /// Units are powers of 1024, e.g. 1 MB gives 1048576.
        /// </summary>
        public long GetFileSizeInBytes()
        {
            double factor = 1;
            switch (Unit)
            {
                case Units.KB:
                    factor = 1024d;
                    break;
                case Units.MB:
                    factor = 1024d * 1024d;
                    break;
                case Units.GB:
                    factor = 1024d * 1024d * 1024d;
                    break;
            }
            return (long)(Value * factor);
        }
    }
}
