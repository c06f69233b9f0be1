/*
 * Reads an optional /u=<code> switch from the command line and starts the Windows Installer's
 * msiexec from the system folder to remove that product, or a built-in product code when no switch
 * is given. Main only picks the code. uninstall builds the /x command line and starts msiexec
 * hidden without waiting for it, so the program can end while the removal still runs.
 */
using System;
using System.Collections;
using System.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using tBreakWpfApplication.client;
using tBreakWpfApplication.client.util;

namespace tBREAKUninstallerApplication
{
    class Program
    {
        static void Main(string[] args)
        {
            // GetCommandLineArgs also returns the program path first; it has no /u prefix, so it
            // is passed over.
            String[] myArgs = Environment.GetCommandLineArgs();
            String productCode = "{DEAB40C4-EAA6-402A-982B-C0A19278BCB2}";
            foreach (String myArg in myArgs)
            {
                // Each argument is split at every '=', so '/U={1111…}' gives '/U' and '{1111…}'.
                // The switch matches in any letter case, and with several /u switches the last one
                // wins. A bare '/u' has no second part and keeps the default.
                String[] parts = myArg.Split("=".ToCharArray());
                if (parts[0].ToLower() == "/u" && parts.Length > 1)
                {
                    productCode = parts[1];
                }
            }
            uninstall(productCode);
        }

        static void uninstall(String productCode)
        {
            string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
            Process uninstallproc = new Process();               
            uninstallproc.StartInfo.FileName = systemFolder + "\\msiexec.exe"; //uninstall commands
            // Quotes are stripped from the code before it is wrapped in one pair, so a code of {A}
            // gives the arguments ' /x "{A}"' and no quote inside it can end the token early.
            uninstallproc.StartInfo.Arguments = " /x \"" + productCode.Replace("\"", "") + "\"";
            // msiexec is started from its full system-folder path, with no shell involved.
            uninstallproc.StartInfo.UseShellExecute = false;
            uninstallproc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden; //hides the window 
            uninstallproc.Start();
        }



        static void CheckLockOnFadeScreen(string[] args)
        {
            try
            {
                Win32Util.RunSwitchToFadeScreen();
                Thread.Sleep(MonitorLOCK.TICK_TIME * 1000);
                UserUtil.isLOCKED();
                Win32Util.RunSwitchToOrigScreen();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.ReadLine();
        }

        static void PrintInstalledSoftwareKey(string[] args)
        {
            try
            {
                Hashtable ht = UserUtil.systemGetInstalledSoftware(UserUtil.INSTALLED_DISPLAY_NAME);
                if (ht != null)
                {
                    String loc = (String)ht["RegistryKeyLocation"];
                    Console.WriteLine("RegistryKeyLocation=" + ht["RegistryKeyLocation"]);
                    if (!String.IsNullOrEmpty(loc))
                    {
                        loc = loc.Replace("HKEY_LOCAL_MACHINE\\", "");
                        RegistryKey reg = Registry.LocalMachine.OpenSubKey(loc);
                        Console.WriteLine(reg.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.ReadLine(); 
        }

        static void PrintValueAfterEquals(string[] args)
        {
            try
            {
                String arg = "abc=1.2.3";
                Console.WriteLine(arg.Substring(arg.IndexOf("=")  + 1));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.ReadLine();
        }

    }
}
