using System;
using System.IO;
using DotNetBrowser;

namespace BellaTro.Ribbon.BrowserWindow
{
    /// <summary>
    /// Gives each browser its own fresh profile directory, so profiles never share a user data
    /// folder.
    /// </summary>
    internal class BrowserContextFactory
    {
        internal static BrowserContext GetFresh()
        {
            // We also need to create a separate context for the downloading, that way the
            // UserDataDir is not in use by another process.
            return new BrowserContext(new BrowserContextParams(GetTempDir()));
        }

        private static string GetTempDir()
        {
            string tempDir;
            do
            {
                // Repeats until the name does not exist yet. Eight characters come from four
                // random bytes written as hex.
                tempDir = Path.Combine(Path.GetTempPath(), RandomCharacters());
            } while (Directory.Exists(tempDir));
            Directory.CreateDirectory(tempDir);
            return tempDir;
        }


        private static string RandomCharacters(int count = 8)
        {
            var bytes = new byte[count / 2];
            new Random().NextBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}
