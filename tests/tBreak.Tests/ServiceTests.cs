/*
 * Tests the Windows service and the uninstaller as separate processes under Mono, plus the
 * old-file cleanup. The update test copies the built programs into a fresh folder, starts the
 * service there with mono-service and writes UPDATE.DAT files into the common temp folder. It then
 * watches the app, its backup and the cache change. The lock file written by mono-service holds
 * the service's process id, which the test uses to check on the service and end it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using tBreakWindowService.server;
using tBreakWpfApplication.client.util;
using Xunit;

namespace tBreak.Tests
{
    public class ServiceTests
    {
        private static readonly String bin = AppDomain.CurrentDomain.BaseDirectory;

        public ServiceTests()
        {
            Host.Arrange();
        }

        /// <summary>
        /// Starts the service as the README does, in a copy of its folder, and drops update files.
        /// </summary>
        [Fact]
        public void UpdateFilesReplaceTheAppAndKeepTheOldOne()
        {
            // A new folder for each run keeps the copied programs, data and lock file apart from
            // other runs.
            String dir = Path.Combine(Path.GetTempPath(), "tBreakService" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (String file in new[] { "tBreak.exe", "tBreakWindowService.exe" })
                File.Copy(Path.Combine(bin, file), Path.Combine(dir, file));
            // A GUID prefix makes each name new while keeping the UPDATE.DAT ending.
            String update = Path.Combine(AppDataUtil.getCommonTempDir(), Guid.NewGuid().ToString("N") + "UPDATE.DAT");
            String second = Path.Combine(AppDataUtil.getCommonTempDir(), Guid.NewGuid().ToString("N") + "UPDATE.DAT");
            String exe = Path.Combine(dir, "tBreak.exe");
            // Backup and cache entries are named by CryptUtil.EncodeConstString of the plain file
            // name.
            String backup = Path.Combine(dir, "data", "backup", CryptUtil.EncodeConstString("tBreak.exe"));
            String cache = Path.Combine(dir, "data", "cache", CryptUtil.EncodeConstString(Path.GetFileName(update)));
            byte[] original = File.ReadAllBytes(exe);
            String lockFile = Path.Combine(dir, "service.lock");
            // WaitForExit only waits for the launcher; the service keeps running on its own.
            Process.Start("mono-service", "-l:" + lockFile + " -d:" + dir + " tBreakWindowService.exe").WaitForExit();
            try
            {
                WaitFor(() => File.Exists(lockFile));
                Thread.Sleep(2000);
                File.WriteAllText(update, "new version");
                WaitFor(() => File.Exists(cache));
                Thread.Sleep(500);
                Assert.Equal("new version", File.ReadAllText(exe));
                Assert.Equal(original, File.ReadAllBytes(backup));
                Assert.Equal("new version", File.ReadAllText(cache));

                // Writing a name that was already applied, even after deleting it, leaves the app
                // and the backup unchanged after three seconds.
                File.Delete(update);
                File.WriteAllText(update, "again");
                Thread.Sleep(3000);
                Assert.Equal("new version", File.ReadAllText(exe));
                Assert.Equal(original, File.ReadAllBytes(backup));

                // A new name is applied again, and the backup now holds the version it replaced,
                // so only the latest previous version is kept.
                File.WriteAllText(second, "third version");
                WaitFor(() => File.Exists(Path.Combine(dir, "data", "cache", CryptUtil.EncodeConstString(Path.GetFileName(second)))));
                Thread.Sleep(500);
                Assert.Equal("third version", File.ReadAllText(exe));
                Assert.Equal("new version", File.ReadAllText(backup));
                Assert.False(Process.GetProcessById(int.Parse(File.ReadAllText(lockFile).Trim())).HasExited);
            }
            finally
            {
                // The service is ended by the id in the lock file before the folder is deleted.
                Process.GetProcessById(int.Parse(File.ReadAllText(lockFile).Trim())).Kill();
                File.Delete(update);
                File.Delete(second);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void OnlyFilesOlderThanTheDaysAreRemoved()
        {
            String dir = Path.Combine(Path.GetTempPath(), "tBreakOld" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            String old = Path.Combine(dir, "old.bin");
            String recent = Path.Combine(dir, "recent.bin");
            File.WriteAllText(old, "o");
            File.WriteAllText(recent, "r");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-6));
            File.SetLastWriteTime(recent, DateTime.Now.AddDays(-4));

            // With a limit of 5 days, the file written 6 days ago is removed and the one from 4
            // days ago stays. A missing folder only has to pass without an exception.
            ServiceUtil.removeOldFiles(dir, null, 5);
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));

            ServiceUtil.removeOldFiles(Path.Combine(dir, "missing"), null, 5);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TheUninstallerRemovesOnlyTheProductItIsGiven()
        {
            // Without /u the built-in code is used; with it, only the given code appears.
            Assert.Contains("/x \"{DEAB40C4-EAA6-402A-982B-C0A19278BCB2}\"", Uninstall(""));
            String given = Uninstall("/u={11111111-2222-3333-4444-555555555555}");
            Assert.Contains("/x \"{11111111-2222-3333-4444-555555555555}\"", given);
            Assert.DoesNotContain("DEAB40C4", given);
        }

        /// <summary>
        /// msiexec is Windows' own: here the start fails, and the error names the command line.
        /// </summary>
        private static String Uninstall(String arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "tBREAKUninstallerApplication.exe") + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Both streams are joined, so the command line is found whichever stream the error
                // went to.
                String output = process.StandardError.ReadToEnd() + process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, then checks once more so that a
            // timeout fails the assert.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }
    }
}
