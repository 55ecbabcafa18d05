namespace AEPShared
{
    /// <summary>
    /// The licence manager of the AEP programs.
    /// </summary>
    public class AEPLManager : Decryption.LManager
    {
        public AEPLManager()
        {
        }
    }
}
