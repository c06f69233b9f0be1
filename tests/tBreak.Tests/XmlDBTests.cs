using System;
using System.IO;
using System.Linq;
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

            Assert.DoesNotContain("users", File.ReadAllText(AppDataUtil.getXMLFile("USER")));
            db.refresh();
            Plan active = db.getActiveUserPlan("host\\user");
            Assert.Equal("C", active.Name);
            Assert.Equal("15", active.Session);
            Assert.Equal("2.5", active.SBreak);
        }

        [Fact]
        public void DailyUsageAddsUpAndStartsAgainOnAnotherDay()
        {
            Assert.Equal(5, db.getUserLimit("host\\user", 5));
            Assert.Equal(8, db.getUserLimit("host\\user", 3));
            db.getUser("host\\user").SetAttributeValue("timestamp", DateTime.Now.AddDays(-1));
            Assert.Equal(2, db.getUserLimit("host\\user", 2));
        }

        [Fact]
        public void TimeLogsDecryptWhatTheyEncrypt()
        {
            String time = DateTime.Now.ToString();
            String log = CryptUtil.EncryptData(time);
            Assert.NotEqual(time, log);
            Assert.Equal(time, CryptUtil.DecryptData(log));
        }
    }
}
