/*
 * Supplies the option lists that the plan pages offer, and reads and writes the logged-on user's
 * plans in the USER XmlDB store. Each option list is built on first request and kept in a static
 * field, so every PlanService instance shares the same list objects until Reset drops some of
 * them. The plan methods first run initUserXmlDB, which creates the user record if it is absent
 * and seeds default plans when the user has none. They then act on the store through a fresh XmlDB
 * instance keyed by the logon user name.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace tBreakWpfApplication.client.ui
{
class PlanService {

    /// <summary>
    /// Static caches shared by all instances; null means the list has not been built yet.
    /// </summary>
    public static List<NameValue> _onModeList = null;
    public static List<NameValue> _offBeginList = null;
    public static List<NameValue> _offEndList = null;
    public static List<NameValue> _sessionList = null;
    public static List<NameValue> _breakList = null;
    public static List<NameValue> _onTotalList = null;
    private static List<Plan> _planList = null;
    private static List<Plan> _selectedPlanList = null;

    /// <summary>
    /// Only one mode, USERS, is offered.
    /// </summary>
    public List<NameValue> GetOnModeList() {
        if (_onModeList == null) {
            _onModeList = new List<NameValue>();
            _onModeList.Add(new NameValue("USERS", "USERS"));
        }
        return _onModeList;
    }

    public List<NameValue> GetOffBeginList() {
        if (_offBeginList == null) {
            _offBeginList = new List<NameValue>();
            // Forty-eight half-hour steps cover one day. For example, i = 3 gives 90 minutes,
            // shown as 01:30 with value 90, and the last entry is 23:30 with value 1410.
            for (int i = 0; i < 48; i++) {
                TimeSpan ts = new TimeSpan(0, 30 * i, 0);
                String n = string.Format("{0:D2}:{1:D2}", ts.Hours, ts.Minutes);
                String v = "" + ts.TotalMinutes;
                _offBeginList.Add(
                    new NameValue(n, v)
                    );
            }
            _offBeginList.Sort(NameValue.CompareNameValue);
        }
        return _offBeginList;
    }

    public List<NameValue> GetOffEndList() {
        // Holds the same 48 half-hour entries as GetOffBeginList, built in a separate list object.
        if (_offEndList == null) {
            _offEndList = new List<NameValue>();
            for (int i = 0; i < 48; i++) {
                TimeSpan ts = new TimeSpan(0, 30 * i, 0);
                String n = string.Format("{0:D2}:{1:D2}", ts.Hours, ts.Minutes);
                String v = "" + ts.TotalMinutes;
                _offEndList.Add(
                    new NameValue(n, v)
                    );
            }
            _offEndList.Sort(NameValue.CompareNameValue);
        }
        return _offEndList;
    }

    public List<NameValue> GetSessionList() {
        if (_sessionList == null) {
            _sessionList = new List<NameValue>();

            // 1, 15 and 45 minutes are added by hand, and the loop then adds 30 to 240 minutes in
            // half-hour steps, so no value repeats.
            TimeSpan ts = new TimeSpan(0, 1, 0);
            String n = "" + ts.TotalMinutes + " minutes";
            String v = "" + ts.TotalMinutes;
            _sessionList.Add(
                new NameValue(n, v)
                );
            ts = new TimeSpan(0, 15, 0);
            n = "" + ts.TotalMinutes + " minutes";
            v = "" + ts.TotalMinutes;
            _sessionList.Add(
                new NameValue(n, v)
                );
            ts = new TimeSpan(0, 45, 0);
            n = "" + ts.TotalMinutes + " minutes";
            v = "" + ts.TotalMinutes;
            _sessionList.Add(
                new NameValue(n, v)
                );
            for (int i = 1; i < 9; i++) {
                ts = new TimeSpan(0, 30 * i, 0);
                // At an hour or more the label switches to hours, so 90 minutes shows as 1.5 hours
                // and 60 as 1 hours; the value stays in minutes.
                if (ts.TotalMinutes >= 60)
                    n = "" + ts.TotalHours + " hours";
                else
                    n = "" + ts.TotalMinutes + " minutes";
                v = "" + ts.TotalMinutes;
                _sessionList.Add(
                    new NameValue(n, v)
                    );
            }
            _sessionList.Sort(NameValue.CompareNameValue);
        }
        return _sessionList;
    }

    public List<NameValue> GetBreakList() {
        if (_breakList == null) {
            _breakList = new List<NameValue>();
            TimeSpan ts = new TimeSpan(0, 1, 0);
            String n = "" + ts.TotalMinutes + " minutes";
            String v = "" + ts.TotalMinutes;
            _breakList.Add(
                new NameValue(n, v)
                );
            // 2 minutes 30 seconds gives TotalMinutes 2.5, so both label and value carry a
            // fraction, written in the current culture's number format.
            ts = new TimeSpan(0, 2, 30);
            n = "" + ts.TotalMinutes + " minutes";
            v = "" + ts.TotalMinutes;
            _breakList.Add(
                new NameValue(n, v)
                );
            for (int i = 1; i < 13; i++) {
                ts = new TimeSpan(0, 5 * i, 0);
                // Of the five-minute steps up to 60, these four are skipped, which leaves 5, 10,
                // 15, 20, 25, 30, 45 and 60 minutes.
                if (ts.TotalMinutes == 35 || ts.TotalMinutes == 40
                        || ts.TotalMinutes == 50 || ts.TotalMinutes == 55)
                    continue;
                n = "" + ts.TotalMinutes + " minutes";
                v = "" + ts.TotalMinutes;
                _breakList.Add(
                    new NameValue(n, v)
                    );
            }
            _breakList.Sort(NameValue.CompareNameValue);
        }
        return _breakList;
    }

    public List<NameValue> GetOnTotalList() {
        if (_onTotalList == null) {
            _onTotalList = new List<NameValue>();
            String n = null;
            String v = null;
            for (int i = 1; i < 17; i++) {
                // Every entry is at least 60 minutes, so all labels use hours, from 1 hours
                // through 16 hours, with values 60 to 960.
                TimeSpan ts = new TimeSpan(0, 60 * i, 0);
                if (ts.TotalMinutes >= 60)
                    n = "" + ts.TotalHours + " hours";
                else
                    n = "" + ts.TotalMinutes + " minutes";
                v = "" + ts.TotalMinutes;
                _onTotalList.Add(
                    new NameValue(n, v)
                    );
            }
            _onTotalList.Sort(NameValue.CompareNameValue);
        }
        return _onTotalList;
    }

    /// <summary>
    /// Reloads the user's plans into _planList on every call. A new user record gets the logon SID,
    /// the user name and -1. When the store lists no plans for the user, initUserPlans supplies the
    /// list instead.
    /// </summary>
    public static void initUserXmlDB() {
        String userSID = util.UserUtil.getLogonSID();
        String userName = util.UserUtil.getLogonUserName();
        XmlDB xmlDB = XmlDB.newInstance("USER");
        bool isUserExisted = xmlDB.isUserExisted(userName);
        if (!isUserExisted) {
            xmlDB.createUser(userSID, userName, -1);
        }
        _planList = xmlDB.listUserPlans(userName);
        if (_planList.Count == 0) {
            _planList = xmlDB.initUserPlans(userName);
        }
    }

    public List<Plan> GetPlanList() {
        initUserXmlDB();
        return _planList;
    }

    /// <summary>
    /// The same list object is cleared and refilled on each call. It holds at most one plan, the
    /// App's current SelectedPlan, and is empty when that is null.
    /// </summary>
    public List<Plan> GetSelectedPlanList() {
        if (_selectedPlanList == null) {
            _selectedPlanList = new List<Plan>();
        }
        else {
            _selectedPlanList.Clear();
        }
        Plan plan = ((App)Application.Current).SelectedPlan;
        if (plan != null) {
            _selectedPlanList.Add(plan);
        }
        return _selectedPlanList;
    }

    public static Plan GetActivePlan() {
        initUserXmlDB();
        String userName = util.UserUtil.getLogonUserName();
        XmlDB xmlDB = XmlDB.newInstance("USER");
        return xmlDB.getActiveUserPlan(userName);
    }

    public static void SetActivePlan(Plan plan) {
        initUserXmlDB();
        String userName = util.UserUtil.getLogonUserName();
        XmlDB xmlDB = XmlDB.newInstance("USER");
        xmlDB.setActiveUserPlan(userName, plan);
    }

    public static void UpdatePlan(Plan plan) {
        initUserXmlDB();
        String userName = util.UserUtil.getLogonUserName();
        XmlDB xmlDB = XmlDB.newInstance("USER");
        xmlDB.updateUserPlan(userName, plan);
    }

    /// <summary>
    /// Drops the plan caches and the break and session lists so that the next request rebuilds
    /// them.
    /// </summary>
    public static void Reset() {
        _planList = null;
        _selectedPlanList = null;
        _breakList = null;
        _sessionList = null;
    }
}
}
