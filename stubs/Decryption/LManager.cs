// Stand-in for the maker's licence library: reads the licence file, but knows no key format, so no licence is ever valid.
using System;
using System.IO;

namespace Decryption
{
    public class LManager
    {
        public const string cFileName = "License.lic";

        /// <summary>
        /// Always false: the format of a valid licence is not known here.
        /// </summary>
        public bool Valid { get; protected set; }

        private string[] _lines = new string[0];

        /// <summary>
        /// Reads the licence file in the folder, if there is one. The content is kept but never
        /// accepted, so Valid stays false.
        /// </summary>
        public void ParseFileContent(string folderPath)
        {
            Valid = false;
            _lines = new string[0];
            try
            {
                string fileName = Path.Combine(folderPath ?? "", cFileName);
                if (File.Exists(fileName))
                {
                    _lines = File.ReadAllLines(fileName);
                }
            }
            catch (Exception)
            {
                _lines = new string[0];
            }
        }
    }
}
