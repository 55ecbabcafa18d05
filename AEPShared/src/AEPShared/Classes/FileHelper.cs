using System.IO;

namespace AEPShared.Classes
{
    /// <summary>
    /// Copies through memory rather than File.Move so the destination is overwritten and flushed to
    /// disk before the source is removed.
    /// </summary>
    public static class FileHelper
    {
        public static void MoveTempFile(string sourcePath, string destinationPath)
        {
            byte[] data = File.ReadAllBytes(sourcePath);
            using (FileStream stream = new FileStream(destinationPath, FileMode.Create))
            {
                stream.Write(data, 0, data.Length);
                // Flush(true) forces the bytes to disk, not just the OS cache, before the temp
                // file is deleted.
                stream.Flush(true);
            }

            // don't throw an error if the file couldn't be deleted, because only the temp file won't be deleted
            try
            {
                File.Delete(sourcePath);
            }
            catch
            { }
        }
    }
}
