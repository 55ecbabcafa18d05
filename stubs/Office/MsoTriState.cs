// Stand-in for the Office core interop library: the tri-state Office passes for booleans.
#pragma warning disable 1591

namespace Microsoft.Office.Core
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Office tri-state: true is -1, as in COM booleans, not 1.
    /// </summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
    }
}
