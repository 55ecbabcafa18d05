// Stand-in for the Redemption library: the enumerations the programs use, with Redemption's values.
namespace Redemption
{
    public enum rdoAttachmentType
    {
        olByValue = 1,
        olEmbeddedItem = 5
    }

    /// <summary>The same values as Outlook's OlSaveAsType.</summary>
    public enum rdoSaveAsType
    {
        olMSG = 3,
        olMSGUnicode = 9
    }

    public enum rdoMailType
    {
        olMailItem = 0
    }
}
