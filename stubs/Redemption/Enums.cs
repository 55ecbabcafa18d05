// Stand-in for the Redemption library: the enumerations the programs use, with Redemption's values.
namespace Redemption
{
    public enum rdoAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddedItem = 5,
        olOLE = 6
    }

    /// <summary>The same values as Outlook's OlSaveAsType.</summary>
    public enum rdoSaveAsType
    {
        olTXT = 0,
        olRTF = 1,
        olTemplate = 2,
        olMSG = 3,
        olDoc = 4,
        olHTML = 5,
        olVCard = 6,
        olVCal = 7,
        olICal = 8,
        olMSGUnicode = 9,
        olMHTML = 10
    }

    public enum rdoMailType
    {
        olMailItem = 0
    }
}
