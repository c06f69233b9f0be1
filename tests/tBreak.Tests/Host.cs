using System;
using System.IO;
using System.Reflection;
using tBreakWpfApplication.client.util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tBreak.Tests
{
    /// <summary>
    /// Arranges the host state that Windows gives the app and Mono does not: the common folder
    /// exists (its ACL can't be set under Mono) and the SID cache that WMI fills holds a SID.
    /// SERVICE_URL points at the licence server stand-in that test.sh starts.
    /// </summary>
    static class Host
    {
        public static void Arrange()
        {
            String common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Directory.CreateDirectory(Path.Combine(common, "TEMP", CryptUtil.EncodeConstString(tBreakWpfApplication.Properties.Settings.Default.APP_NAME)));
            UserUtil.INSTALLED_SERVICE_URL = "http://127.0.0.1:18471/";
            typeof(UserUtil).GetField("_cachedLogonSID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "S-1-5-21-1000");
        }
    }
}
