/*
 * Tests XmlDB on a USER store that is reset before each test and seeded with one user. It covers
 * the plan defaults, round trips through the encrypted file, the daily usage count, a store that
 * can't be read, and CryptUtil's time-log encryption.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using tBreakWpfApplication.client.ui;
using tBreakWpfApplication.client.util;
using Xunit;

namespace tBreak.Tests
{
    public class XmlDBTests
    {
        private readonly XmlDB db;

        public XmlDBTests()
        {
            Host.Arrange();
            db = XmlDB.newInstanceReset("USER");
            db.createUser("S-1-5-21-1000", "host\\user", 1);
        }

        [Fact]
        public void NewUserGetsPlansABCWithBActive()
        {
            // A new user gets plans A, B and C, with B active and a session of 60.
            Assert.Equal(new[] { "A", "B", "C" }, db.initUserPlans("host\\user").Select(p => p.Name));
            Plan active = db.getActiveUserPlan("host\\user");
            Assert.Equal("B", active.Name);
            Assert.Equal("60", active.Session);
        }

        [Fact]
        public void ActiveAndEditedPlansAreReadBackFromTheEncryptedFile()
        {
            db.initUserPlans("host\\user");
            Plan c = db.listUserPlans("host\\user")[2];
            db.setActiveUserPlan("host\\user", c);
            c.Session = "15";
            c.SBreak = "2.5";
            db.updateUserPlan("host\\user", c);
            // A user name with a non-ASCII letter checks that such text survives the encrypted
            // round trip.
            db.createUser("S-1-5-21-1001", "host\\J\u00fcrgen", 1);

            // The file on disk must not show element names such as users in plain text.
            Assert.DoesNotContain("users", File.ReadAllText(AppDataUtil.getXMLFile("USER")));
            db.refresh();
            Assert.True(db.isUserExisted("host\\J\u00fcrgen"));
            Plan active = db.getActiveUserPlan("host\\user");
            Assert.Equal("C", active.Name);
            Assert.Equal("15", active.Session);
            Assert.Equal("2.5", active.SBreak);
        }

        [Fact]
        public void DailyUsageAddsUpAndStartsAgainOnAnotherDay()
        {
            // getUserLimit adds the amount to the day's total and returns it: 5, then 5 + 3 = 8.
            // With the timestamp moved to yesterday, the total starts again at 2.
            Assert.Equal(5, db.getUserLimit("host\\user", 5));
            Assert.Equal(8, db.getUserLimit("host\\user", 3));
            db.getUser("host\\user").SetAttributeValue("timestamp", DateTime.Now.AddDays(-1));
            Assert.Equal(2, db.getUserLimit("host\\user", 2));

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under German settings, where the decimal separator is a comma, 2 + 2.5 must still
            // give 4.5, and then 5.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(4.5, db.getUserLimit("host\\user", 2.5));
                Assert.Equal(5.5, db.getUserLimit("host\\user", 1));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// A store that can't be decrypted, read as by a new start of the app, gives an empty store.
        /// </summary>
        [Fact]
        public void ACorruptedStoreStartsEmpty()
        {
            File.WriteAllText(AppDataUtil.getXMLFile("USER"), "not an encrypted store");
            // Clearing the private static instance makes newInstance build a new one that reads
            // the file, as a fresh start of the app would.
            typeof(XmlDB).GetField("user_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            XmlDB reopened = XmlDB.newInstance("USER");
            Assert.False(reopened.isUserExisted("host\\user"));
            reopened.createUser("S-1-5-21-1000", "host\\user", 1);
            reopened.refresh();
            Assert.True(reopened.isUserExisted("host\\user"));
        }

        [Fact]
        public void TimeLogsDecryptWhatTheyEncrypt()
        {
            String time = DateTime.Now.ToString();
            String log = CryptUtil.EncryptData(time);
            Assert.NotEqual(time, log);
            Assert.Equal(time, CryptUtil.DecryptData(log));
            // A 200-character input is refused with a CryptographicException, so only short values
            // fit.
            Assert.Throws<CryptographicException>(() => CryptUtil.EncryptData(new String('x', 200)));
        }
    }
}
