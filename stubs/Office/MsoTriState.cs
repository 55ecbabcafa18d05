#pragma warning disable 1591

namespace Microsoft.Office.Core
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Office tri-state: true is -1, as in COM booleans, not 1.
    /// </summary>
    [TypeIdentifierAttribute("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
    }
}
