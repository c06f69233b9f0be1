/*
 * Writes debug lines to a log file named after the process, in the common temp directory, and can
 * read that file back or delete such logs. WriteLine sets the file path through InitConsoleFile on
 * first use and adds a thread tag to each line. Outside a block it adds a timestamp and passes the
 * line to doWriteLine. Between BeginBlock and EndBlock it adds the line to a shared buffer
 * instead, and EndBlock writes the buffer once. All state lives in static fields shared by every
 * caller in the process.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace tBreakWpfApplication.client.util
{
    public class FileConsole
    {
        /// <summary>
        /// Stays null until InitConsoleFile runs, which both WriteLine and ReadText trigger on
        /// first use.
        /// </summary>
        public static String        CONSOLE_FILE = null;
        /// <summary>
        /// Defaults to the process id if it is still null when InitConsoleFile runs, so setting it
        /// earlier changes both the line tag and the file name.
        /// </summary>
        public static String        CONSOLE_FILE_PREFIX = null;
        public static bool          HIDDEN = false;
        // For BLOCK writing
        public static bool          BLOCK=false;
        /// <summary>
        /// EndBlock compares the next block against this to skip writing an identical block twice.
        /// </summary>
        private static String       LAST_DEBUG_MESSAGE = null;
        /// <summary>
        /// BeginBlock resets this to null, and string concatenation treats null as empty, so the
        /// first buffered line starts the text cleanly.
        /// </summary>
        private static String       DEBUG_MESSAGE = null;

        public static void BeginBlock()
        {
            DEBUG_MESSAGE = null;
            BLOCK = true;
        }
        
        /// <summary>
        /// Before appending, calls AppDataUtil.recreateFile when the file is missing, and also
        /// echoes each text to standard output.
        /// </summary>
        private static void doWriteLine(String text)
        {
           // Output is written only on one named machine for two accounts; everywhere else logging
           // does nothing.
           if (Environment.MachineName.ToUpper().Equals("devbox.example".ToUpper()))
           {
               String username = Environment.UserName.ToUpper();
               if (username.Equals("DEVUSER") || username.Equals("SYSTEM"))
               {
                  if (!File.Exists(CONSOLE_FILE))
                  {
                     AppDataUtil.recreateFile(CONSOLE_FILE);
                  }
                  Console.WriteLine(text);
                  FileUtil.appendFile(CONSOLE_FILE, text, false); 
               }
           }
        }
        
        /// <summary>
        /// With nothing buffered, DEBUG_MESSAGE is null. At startup both fields are null, so
        /// nothing is written. After an earlier block, null differs from the saved text, so a bare
        /// "[time] " line is written.
        /// </summary>
        public static void EndBlock()
        {
            // A block identical to the last one written is dropped, so repeated polling output is
            // logged once.
            if (!string.Equals(DEBUG_MESSAGE, LAST_DEBUG_MESSAGE))
            {
                LAST_DEBUG_MESSAGE = DEBUG_MESSAGE;
                FileConsole.doWriteLine("[" + DateTime.Now + "] " + DEBUG_MESSAGE);
            }
            BLOCK = false;
        }

        public static void WriteLine(String text)
        {
            if (CONSOLE_FILE == null)
            {
                FileConsole.InitConsoleFile();
            }
            // Inside a block, lines are gathered without timestamps; EndBlock adds one timestamp
            // for the whole block.
            if (BLOCK)
            {
                // A leading newline is kept ahead of the prefix so the line break stays before the
                // header.
                if (text.StartsWith("\n"))
                {
                    // text[0] is the newline itself. For example, "\nabc" with prefix 1234 on
                    // thread 5 becomes "\n12345: abc", since the prefix and thread id are joined
                    // without a separator.
                    text = text[0]+CONSOLE_FILE_PREFIX + Thread.CurrentThread.ManagedThreadId + ": "+text.Substring(1);
                }
                else
                {
                    text = CONSOLE_FILE_PREFIX + Thread.CurrentThread.ManagedThreadId + ": "+text;
                }
                // Every buffered line gets its own newline, so the block text ends with one too.
                DEBUG_MESSAGE += text+"\n";
            }
            else
            {
                if (text.StartsWith("\n"))
                {
                    text = text[0]+"["+DateTime.Now+"] "+CONSOLE_FILE_PREFIX + Thread.CurrentThread.ManagedThreadId + ": "+text.Substring(1);
                }
                else
                {
                    text = "["+DateTime.Now+"] "+CONSOLE_FILE_PREFIX + Thread.CurrentThread.ManagedThreadId + ": "+text;
                }
                doWriteLine(text);
            }
        }
        /// <summary>
        /// Only these overloads run string.Format, so braces need escaping here but not in the
        /// single-argument WriteLine.
        /// </summary>
        public static void WriteLine(String text, object arg0)
        {
            text = string.Format(text, arg0);
            FileConsole.WriteLine(text);
        }
        public static void WriteLine(String text, object arg0, object arg1)
        {
            text = string.Format(text, arg0, arg1);
            FileConsole.WriteLine(text);
        }
        public static void WriteLine(String text, object arg0, object arg1, object arg2)
        {
            text = string.Format(text, arg0, arg1, arg2);
            FileConsole.WriteLine(text);
        }
       
        /// <summary>
        /// Returns an empty string, not null, when the log file does not exist yet.
        /// </summary>
        public static String ReadText()
        {
            if (CONSOLE_FILE == null)
            {
                FileConsole.InitConsoleFile();
            }
            String consoleText = "";
            if (System.IO.File.Exists(CONSOLE_FILE))
            {
                consoleText = FileUtil.readFile(CONSOLE_FILE, false);
            }
            return consoleText;
        }

        public static void InitConsoleFile()
        {
            String commonPath = AppDataUtil.getCommonTempDir();
            if (CONSOLE_FILE_PREFIX == null)
            {
                CONSOLE_FILE_PREFIX = "" + Process.GetCurrentProcess().Id;
            } 
            // One log per process id in the common temp directory; the tilde prefix is what
            // CleanCommonFile deletes.
            CONSOLE_FILE = commonPath + "\\~" + CONSOLE_FILE_PREFIX + ".LOG";
        }

        /// <summary>
        /// The catch wraps the directory listing too, so a missing or unreadable temp directory is
        /// silently ignored.
        /// </summary>
        public static void CleanCommonFile()
        {
            try
            {
                string commonPath = AppDataUtil.getCommonTempDir();
                string[] fileNames = Directory.GetFiles(commonPath);
                foreach (string filename in fileNames)
                {
                    System.IO.FileInfo file = new System.IO.FileInfo(filename);
                    // Any file starting with a tilde is deleted, including logs of other running
                    // processes; a locked file stops the loop.
                    if (file.Name.ToUpper().StartsWith("~"))
                    {
                       file.Delete();
                    }
                }
            }
            catch (Exception)
            { 
               // in case of multiprocessing;
            }
        }
        /// <summary>
        /// Applies the same tilde rule to the user temp directory, and the first failing delete
        /// ends it in the same way.
        /// </summary>
        public static void CleanUserFile()
        {
            try
            {
                string userTempPath = AppDataUtil.getUserTempDir();
                string[] fileNames = Directory.GetFiles(userTempPath);
                foreach (string filename in fileNames)
                {
                    System.IO.FileInfo file = new System.IO.FileInfo(filename);
                    if (file.Name.ToUpper().StartsWith("~"))
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception)
            {
                // in case of multiprocessing;
            }

        }
        /// <summary>
        /// The 50 '#' characters go through WriteLine, so the separator gets the usual prefix, or
        /// joins the current block when one is open.
        /// </summary>
        public static void HashLine()
        {
            FileConsole.WriteLine(new StringBuilder().Insert(0, "#", 50).ToString());
        }
    }
}
