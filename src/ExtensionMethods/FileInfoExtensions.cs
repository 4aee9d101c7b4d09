using System.Diagnostics;
using System.IO;

namespace BellaTro.Ribbon.ExtensionMethods
{
    internal static class FileInfoExtensions
    {
        /// <summary>Transform a file path to a unique path which has extra information between filename and extension.</summary>
        /// <param name="fileInfo">The file to make unique</param>
        /// <example>test.txt => test(1).txt.</example>
        /// <returns>The unique Path for that file.</returns>
        public static string MakeUniquePath(this FileInfo fileInfo)
        {
            Debug.Assert(fileInfo.DirectoryName != null, "fileInfo.DirectoryName != null");
            string name = Path.GetFileNameWithoutExtension(fileInfo.Name);
            string ext = fileInfo.Extension;
            string fp = fileInfo.FullName;
            int fpn = 1;

            // Returns the original path when it does not exist. Otherwise the counter is added to
            // the base name, not to earlier tries: with test.txt and test(1).txt present, the
            // result is test(2).txt.
            while (File.Exists(fp))
            {
                fp = Path.Combine(fileInfo.DirectoryName, $"{name}({fpn}){ext}");
                fpn++;
            }

            return fp;
        }
    }
}
