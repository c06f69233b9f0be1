/*
 * Tests licence handling against the licence server the test run provides: a refused registration,
 * an unreachable server, the local shape checks of emails and codes, the on-demand commands, and
 * the page resources the app navigates to. xUnit builds a new instance for each test, so
 * Host.Arrange runs before every one of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using tBreakWpfApplication.client.util;
using Xunit;

namespace tBreak.Tests
{
    /// <summary>
    /// Runs against the licence server stand-in that test.sh starts.
    /// </summary>
    public class LicUtilTests
    {
        public LicUtilTests()
        {
            Host.Arrange();
        }

        [Fact]
        public void ARegisteredCodeThatTheServerRefusesLeavesTheAppUnlicensed()
        {
            // RemoteLicense returns true here although the server refuses the code. True means the
            // exchange completed, and the refusal shows up only as invalidLicCode and the sent
            // email in the licence file.
            Assert.True(LicUtil.RemoteLicense("REGISTER", "tBREAK", "owner@example.com", "AB12C-DE34F-GH56I-JK78L-MN90P"));
            Hashtable table = LicUtil.LicenseFileAsTable();
            Assert.True(table.ContainsKey("invalidLicCode"));
            Assert.Equal("owner@example.com", table["origEmail"]);
            Assert.False(table.ContainsKey("validLicCode") || table.ContainsKey("validAdLicCode") || table.ContainsKey("validTrialLicCode"));
        }

        /// <summary>
        /// The app navigates its frames to these pages by relative URIs, resolved at the root of tBreak.g.resources.
        /// </summary>
        [Fact]
        public void ThePagesTheAppNavigatesToSitAtTheRootOfItsResources()
        {
            List<String> names = new List<String>();
            using (ResourceReader reader = new ResourceReader(typeof(LicUtil).Assembly.GetManifestResourceStream("tBreak.g.resources")))
            {
                IDictionaryEnumerator entry = reader.GetEnumerator();
                while (entry.MoveNext()) names.Add((String)entry.Key);
            }
            // WPF compiles each page to a lower-case .baml entry, so the relative URI
            // LicensePage.xaml is looked up as licensepage.baml.
            foreach (String page in new[] { "licensepage.baml", "trialpage.baml", "mainpage.baml", "logonpage.baml", "editplanpage.baml" })
                Assert.Contains(page, names);
        }

        [Fact]
        public void NoServerMeansConnectionFailed()
        {
            String url = UserUtil.INSTALLED_SERVICE_URL;
            // Nothing is expected to listen on loopback port 1, so the request cannot connect. The
            // static URL is restored in finally because other tests share it.
            UserUtil.INSTALLED_SERVICE_URL = "http://127.0.0.1:1/";
            try
            {
                Assert.False(LicUtil.RemoteLicense("REGISTER", "tBREAK", "owner@example.com", "AB12C-DE34F-GH56I-JK78L-MN90P"));
            }
            finally
            {
                UserUtil.INSTALLED_SERVICE_URL = url;
            }
        }

        [Fact]
        public void LocalChecksRefuseMalformedEmailsAndCodes()
        {
            Assert.True(LicUtil.isValidEmail("owner@example.com"));
            Assert.False(LicUtil.isValidEmail(""));
            Assert.False(LicUtil.isValidEmail("owner@example"));
            Assert.False(LicUtil.isValidEmail("owner example@x.com"));

            Assert.True(LicUtil.isValidCode("AB12C-DE34F-GH56I-JK78L-MN90P"));
            Assert.True(LicUtil.isValidAdCode("AD-DE34F-GH56I-JK78L-MN90P"));
            Assert.True(LicUtil.isValidTrialCode("TR-DE34F-GH56I-JK78L-MN90P"));
            // A code with only two groups, one in lower-case letters and one with an unknown
            // two-letter prefix are each refused by all three checks. The accepted forms above are
            // five upper-case groups, or AD- or TR- followed by four groups.
            foreach (String code in new[] { "AB12C-DE34F", "ab12c-de34f-gh56i-jk78l-mn90p", "XX-DE34F-GH56I-JK78L-MN90P" })
            {
                Assert.False(LicUtil.isValidCode(code) || LicUtil.isValidAdCode(code) || LicUtil.isValidTrialCode(code));
            }
        }

        [Fact]
        public void OnDemandCommandsAreRefused()
        {
            // Its result is ignored; the call only leaves a refused licence on file for the
            // commands below.
            LicUtil.RemoteLicense("REGISTER", "tBREAK", "owner@example.com", "AB12C-DE34F-GH56I-JK78L-MN90P");
            bool isDuplicate = false;
            Assert.False(LicUtil.OnDemandPulseLicense());
            Assert.False(LicUtil.OnDemandDeactivateLicense());
            Assert.False(LicUtil.OnDemandReactivateLicense("REACTIVATE", "owner@example.com", "AB12C-DE34F-GH56I-JK78L-MN90P", ref isDuplicate));
            Assert.False(LicUtil.OnDemandRevalidateLicense("2.0"));
            Assert.True(LicUtil.LicenseFileAsTable().ContainsKey("invalidLicCode"));
            // A '*' email matches together with this machine's own id. The registered email
            // matches in any letter case with a '*' id, and another email does not match.
            Assert.True(LicUtil.OnDemandFilterTarget("*", HardwareID.getUniqueID(null)));
            Assert.True(LicUtil.OnDemandFilterTarget("OWNER@example.com", "*"));
            Assert.False(LicUtil.OnDemandFilterTarget("other@example.com", "*"));
        }
    }
}
