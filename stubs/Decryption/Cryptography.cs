// Stand-in for the maker's licence library: the product hides its own keys with it; no decoder is reproduced here.
namespace Decryption
{
    public static class Cryptography
    {
        /// <summary>
        /// Gives no bytes: the hidden keys are not reproduced.
        /// </summary>
        public static byte[] GetBytesFromHexString(string hex)
        {
            return new byte[0];
        }

        /// <summary>
        /// Gives an empty key, so the PDF libraries run their own licence steps without one.
        /// </summary>
        public static string DecryptFromByteArray(byte[] data, string key)
        {
            return "";
        }
    }
}
