/*
 * Tests PlanService on a store that is reset before each test. It covers listing, choosing and
 * editing the logged-on user's plans, and the values and order of the option lists.
 */
using System;
using System.Linq;
using tBreakWpfApplication.client.ui;
using tBreakWpfApplication.client.util;
using Xunit;

namespace tBreak.Tests
{
    public class PlanServiceTests
    {
        public PlanServiceTests()
        {
            Host.Arrange();
            XmlDB.newInstanceReset("USER");
        }

        [Fact]
        public void TheLoggedOnUsersPlansAreListedChosenAndEdited()
        {
            PlanService service = new PlanService();
            Assert.Equal(new[] { "A", "B", "C" }, service.GetPlanList().Select(p => p.Name));

            Plan a = service.GetPlanList()[0];
            PlanService.SetActivePlan(a);
            a.Session = "45";
            a.OnTotal = "480";
            PlanService.UpdatePlan(a);

            // refresh re-reads the store, so the asserts below check what was written to it, not
            // what is held in memory.
            XmlDB.newInstance("USER").refresh();
            Plan active = PlanService.GetActivePlan();
            Assert.Equal("A", active.Name);
            Assert.Equal("45", active.Session);
            Assert.Equal("480", service.GetPlanList()[0].OnTotal);
            Assert.True(XmlDB.newInstance("USER").isUserExisted(UserUtil.getLogonUserName()));
        }

        [Fact]
        public void OptionListsAreInNumericOrder()
        {
            PlanService service = new PlanService();
            // The order is numeric: sorted as text, 120 would come before 15.
            Assert.Equal(new[] { "1", "15", "30", "45", "60", "90", "120", "150", "180", "210", "240" },
                service.GetSessionList().Select(n => n.Value));
            Assert.Equal(new[] { "1", "2.5", "5", "10", "15", "20", "25", "30", "45", "60" },
                service.GetBreakList().Select(n => n.Value));
            // Off times are half-hour steps, shown as clock time and minutes from midnight. 48
            // steps cover a day, index 3 is 01:30=90, and the end list closes at 23:30=1410. The
            // total list ends at 16 × 60 = 960.
            Assert.Equal(48, service.GetOffBeginList().Count);
            Assert.Equal("01:30=90", service.GetOffBeginList()[3].ToString());
            Assert.Equal("23:30=1410", service.GetOffEndList().Last().ToString());
            Assert.Equal("16 hours=960", service.GetOnTotalList().Last().ToString());
        }
    }
}
