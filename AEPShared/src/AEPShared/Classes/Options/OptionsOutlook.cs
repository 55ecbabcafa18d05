/*
 * Outlook access settings. Redemption, a separate Outlook instance and an extra thread all start
 * off. The full check interval starts at 15 times the regular one: 900 against 60.
 */
using Microsoft.Office.Interop.Outlook;

namespace AEPShared.Classes.Options
{
    public class OptionsOutlook
    {
        public bool UseRedemption { get; set; }

        public bool UseOwnOutlookInstance { get; set; }

        public bool UseExtraThread { get; set; }

        public int CheckInterval { get; set; }
        public int FullCheckInterval { get; set; }

        public OptionsOutlook()
        {
            UseRedemption = false;
            UseOwnOutlookInstance = false;
            UseExtraThread = false;
            CheckInterval = 60;
            FullCheckInterval = 900;
        }
    }
}
