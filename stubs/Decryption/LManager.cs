// Stand-in for the maker's licence library: knows no licence format, so no licence is ever valid.
namespace Decryption
{
    public class LManager
    {
        /// <summary>
        /// Always false: the format of a valid licence is not known here.
        /// </summary>
        public bool Valid { get; protected set; }

        /// <summary>
        /// Reads nothing: with no known format no licence file in the folder could be accepted, so
        /// Valid stays false.
        /// </summary>
        public void ParseFileContent(string folderPath)
        {
        }
    }
}
