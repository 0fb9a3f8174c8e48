/*
 * Reads and writes whole text files, retrying up to the given number of times while another
 * process holds the file locked (an IOException), with a short pause between tries.
 */
using System.IO;
using System.Threading;

namespace Jalsanix.Core.Business
{
    public static class HSFile
    {
        private const int RetryDelayMilliseconds = 100;

        public static string ReadAllTextRetryOnLocked(string path, int retries)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return File.ReadAllText(path);
                }
                catch (IOException) when (attempt < retries && File.Exists(path))
                {
                    Thread.Sleep(RetryDelayMilliseconds);
                }
            }
        }

        public static void WriteAllTextRetryOnLocked(string path, string text, int retries)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    File.WriteAllText(path, text);
                    return;
                }
                catch (IOException) when (attempt < retries)
                {
                    Thread.Sleep(RetryDelayMilliseconds);
                }
            }
        }
    }
}
