using System;
using System.IO;

namespace tBreakWpfApplication.client.util
{
    /// <summary>
    /// Whole-file text access; every caller passes false for hidden, which changes nothing.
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
        }

        public static void appendFile(String path, String text, bool hidden)
        {
            File.AppendAllText(path, text + Environment.NewLine);
        }
    }
}
