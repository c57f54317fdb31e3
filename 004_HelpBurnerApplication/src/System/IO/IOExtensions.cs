/*
 * Returns a file's length in bytes, treating a missing file or any failure to open it as 0, so 0
 * does not tell an empty file apart from an error.
 */
namespace System.IO
{
    public static class IOExtensions
    {
        static public long FileSize(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return 0;

                using (FileStream fs = File.OpenRead(path))
                {
                    if (fs != null)
                    {
                        fs.Position = 0;
                        return fs.Length;
                    }
                }
            }
            catch
            {
            }

            return 0;
        }
    }
}
