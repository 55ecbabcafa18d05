/*
 * Holds the log setting SafekeepingPeriod, which starts at 30.
 */
namespace AEPShared.Classes.Options
{
    public class OptionsLog
    {
        public int SafekeepingPeriod { get; set; } = 30;

        public OptionsLog()
        { }
    }
}
