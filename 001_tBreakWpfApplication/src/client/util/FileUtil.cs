using System;
using System.IO;

namespace tBreakWpfApplication.client.util
{
    /// <summary>
    /// Whole-file text access. A hidden file also gets the Hidden attribute.
    /// </summary>
    public class FileUtil
    {
        public static String readFile(String path, bool hidden)
        {
            return File.ReadAllText(path);
        }

        public static void writeFile(String path, String text, bool hidden)
        {
            File.WriteAllText(path, text);
            if (hidden) File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
        }

        public static void appendFile(String path, String text, bool hidden)
        {
            File.AppendAllText(path, text + Environment.NewLine);
            if (hidden) File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
        }
    }
}
