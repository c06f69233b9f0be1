/*
 * Keeps user records, their time plans and daily usage counters in an XML tree, with one tree for
 * the SYSTEM role and one for the USER role, each reached through a cached instance from
 * newInstance. The constructor either loads the file, decrypting it through CryptUtil when
 * encryption is on, or starts an empty <users> root. It then hooks the document's Changed event,
 * so every edit made by the user, plan, limit or hardware-ID methods immediately rewrites the
 * whole file through save. newInstanceReset deletes a role's file and drops its cached instance
 * before building a fresh one, and refresh reloads the tree from disk and hooks the event again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Windows;
using System.Text;
using tBreakWpfApplication.client.util;

namespace tBreakWpfApplication.client.ui
{
    public class XmlDB
    {
        /// <summary>
        /// Key handed to CryptUtil for both the whole-file encryption in HandleWrite and the
        /// decryption in HandleRead; it is set only by the two-argument constructor.
        /// </summary>
        String sSecretKey;

        /// <summary>
        /// File paths are resolved once, when the class is first used, through AppDataUtil.
        /// </summary>
        private static String SYSTEMxmlFile = AppDataUtil.getXMLFile("SYSTEM");
        private static String USERxmlFile = AppDataUtil.getXMLFile("USER");

        /// <summary>
        /// Chooses the encrypting constructor in newInstance and the encrypted write path in save
        /// and refresh.
        /// </summary>
        private static bool USE_ENCRYPTION = true;

        /// <summary>
        /// Cached per-role instances; they are read and written only under the type lock in
        /// newInstance and newInstanceReset.
        /// </summary>
        private static XmlDB system_instance = null;
        private static XmlDB user_instance = null;

        /// <summary>
        /// In-memory tree that all queries and edits work on; it is replaced wholesale by refresh.
        /// </summary>
        XDocument xmlDoc;
        String xmlFile;
        
        public static XmlDB newInstance(String userType)
        {
            // Locking on the type makes creating the cached instance atomic, so two threads asking
            // for the same role get the same object.
            lock (typeof(XmlDB))
            {
                // Singleton Pattern!
                if (userType.Equals("SYSTEM"))
                {
                    // Any userType other than exactly "SYSTEM" falls through to the USER branch,
                    // so "system" or "" also return the USER instance.
                    if (system_instance == null)
                    {
                        String xfile = SYSTEMxmlFile;
                        if (USE_ENCRYPTION)
                        {
                            system_instance = new XmlDB(xfile, true);
                        }
                        else
                        {
                            system_instance = new XmlDB(xfile);
                        }
                    }
                    return system_instance;
                }
                else
                {
                    if (user_instance == null)
                    {
                        String xfile = USERxmlFile;
                        if (USE_ENCRYPTION)
                        {
                            user_instance = new XmlDB(xfile, true);
                        }
                        else
                        {
                            user_instance = new XmlDB(xfile);
                        }
                    }
                    return user_instance;
                }
            }
        }

        /// <summary>
        /// Gives a fresh, empty database for the role: for example, newInstanceReset("USER")
        /// deletes the USER file, clears user_instance, and newInstance then builds a new instance
        /// that finds no file and starts with an empty &lt;users&gt; root.
        /// </summary>
        public static XmlDB newInstanceReset(String userType)
        {
            lock (typeof(XmlDB))
            {
                if (userType.Equals("SYSTEM"))
                {
                    String xfile = SYSTEMxmlFile;
                    if (File.Exists(xfile)) File.Delete(xfile);
                    system_instance = null;
                }
                else
                {
                    String xfile = USERxmlFile;
                    if (File.Exists(xfile)) File.Delete(xfile);
                    user_instance = null;
                }
            }
            // Called after the lock is released; newInstance takes the lock again itself.
            return newInstance(userType);
        }

        /// <summary>
        /// Serialises the whole tree on every call, so the cost of a save grows with the document
        /// rather than with the size of the change.
        /// </summary>
        private void HandleWrite(String xfile)
        {
            if (!File.Exists(xfile))
            {
                // Runs only when the target is missing, for example after newInstanceReset or the
                // corrupted-file deletion, so the write has a file to go into.
                AppDataUtil.recreateFile(xfile);
            }
            // Written as UTF-8, the encoding the declaration names and the read expects.
            byte[] buffer = Encoding.UTF8.GetBytes(xmlDoc.ToString());
            CryptUtil.EncryptFile(xfile, buffer, sSecretKey);
        }

        /// <summary>
        /// Both the decryption and the parse can throw; the constructor catches either, but refresh
        /// lets them propagate.
        /// </summary>
        private XDocument HandleRead(String xfile)
        {
            String xStr = CryptUtil.DecryptFile(xfile, sSecretKey);
            return XDocument.Parse(xStr, LoadOptions.None);
        }

        /// <summary>
        /// The key is generated before any read, because HandleRead needs it.
        /// </summary>
        private XmlDB(String xfile, bool encrypted)
        {
            sSecretKey = CryptUtil.GenerateKey();

            xmlFile = xfile;
            try
            {
                FileInfo fileInfo = new FileInfo(xfile);
                // A file of 10 bytes or fewer is treated as absent, and an empty <users> document
                // is built instead.
                if (fileInfo.Exists && fileInfo.Length > 10)
                {
                    try
                    {
                        // A file that can't be decrypted or parsed gives an empty <users> root.
                        xmlDoc = HandleRead(xfile);
                    }
                    catch (Exception ex)
                    {
                        // On a "Bad Data." decrypt failure the corrupted file is also deleted.
                        FileConsole.WriteLine("ERROR: " + ex.Message);
                        xmlDoc = new XDocument(
                                    new XDeclaration("1.0", "utf-8", "yes"),
                                    new XElement("users")
                                 );
                        // Only a decrypt failure whose message starts with "Bad Data." removes the
                        // file; other read or parse errors leave it on disk and the in-memory tree
                        // starts empty.
                        if (ex.Message.StartsWith("Bad Data."))
                        {
                            // Retry
                            int delay = 500; // wait 1/2 second
                            // Up to 10 attempts 500 ms apart, about 5 seconds at most; an
                            // IOException on the last attempt leaves the file in place and lets
                            // construction continue.
                            int retryAttempt = 10; // retry 10 times only
                            while (retryAttempt > 0)
                            {
                                try
                                {
                                    // Delete corrupted user file
                                    File.Delete(xmlFile);
                                    // no need to worry, file will be recreated later...
                                    retryAttempt = 0;
                                }
                                catch (IOException ioEx)
                                {
                                    FileConsole.WriteLine("ERROR: " + ioEx.Message);
                                    System.Threading.Thread.Sleep(delay);
                                    retryAttempt--;
                                }
                            }
                        }
                    }
                }
                else
                {
                    xmlDoc = new XDocument(
                                new XDeclaration("1.0", "utf-8", "yes"),
                                new XElement("users")
                             );
                }
                // The handler is attached only after the tree is built, so loading or creating it
                // does not trigger a save; a new empty document reaches disk only with its first
                // change.
                xmlDoc.Changed += new EventHandler<XObjectChangeEventArgs>(xmlDoc_Changed);
            }
            catch (Exception e)
            {
                FileConsole.WriteLine("ERROR: " + e.Message);
                // Any other failure is logged and rethrown, so newInstance leaves the cached
                // instance null and the next call tries again.
                throw e;
            }
        }
        /// <summary>
        /// Plain-text variant used when USE_ENCRYPTION is false; it reads the file as text and does
        /// not set the secret key.
        /// </summary>
        private XmlDB(String xfile)
        {
            xmlFile = xfile;
            FileInfo fileInfo = new FileInfo(xfile);
            if (fileInfo.Exists && fileInfo.Length > 10)
            {
                string xStr = File.ReadAllText(xfile);
                xmlDoc = XDocument.Parse(xStr);
            }
            else
            {
                xmlDoc = new XDocument(
                            new XDeclaration("1.0", "utf-8", "yes"),
                            new XElement("users")
                         );
            }
            xmlDoc.Changed += new EventHandler<XObjectChangeEventArgs>(xmlDoc_Changed);
        }

        /// <summary>
        /// Fires once for each change to the tree, such as an added element, an added, changed or
        /// removed attribute, or a removed element, so each of those writes the full file.
        /// </summary>
        public void xmlDoc_Changed(object src, XObjectChangeEventArgs args)
        {
            if (src != null && args != null)
            {
                FileConsole.WriteLine("xmlDoc_Changed Event: {0},{1}", src.ToString(), args.ObjectChange.ToString());
            }
            save();
        }

        public void save()
        {
            // With encryption on, only IOException is retried: for example, a file held open by
            // another process is tried 10 times at 500 ms intervals, and if every attempt fails
            // the method returns without having written and without throwing.
            if (USE_ENCRYPTION)
            {
                try
                {
                    // Retry
                    int delay = 500; // wait 1/2 second
                    int retryAttempt = 10; // retry 10 times only
                    while (retryAttempt > 0)
                    {
                        try
                        {
                            HandleWrite(xmlFile);
                            retryAttempt = 0;
                        }
                        catch (IOException e)
                        {
                            FileConsole.WriteLine("ERROR: " + e.Message);
                            System.Threading.Thread.Sleep(delay);
                            retryAttempt--;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors other than IOException, such as a failure inside CryptUtil, are
                    // logged and rethrown to the code that made the change.
                    FileConsole.WriteLine("ERROR: " + e.Message);
                    throw e;
                }
            }
            else
            {
                xmlDoc.Save(xmlFile);
            }
        }

        /// <summary>
        /// Changes held in memory but not on disk are dropped in favour of the file's contents; if
        /// the file is missing, the current tree is kept unchanged.
        /// </summary>
        public void refresh()
        {
            if (File.Exists(xmlFile))
            {
                if (USE_ENCRYPTION)
                {
                    xmlDoc = HandleRead(xmlFile);
                }
                else
                {
                    string rawStr = File.ReadAllText(xmlFile);
                    xmlDoc = XDocument.Parse(rawStr);
                }
                // The new document needs its own subscription, or later edits to it would not be
                // saved.
                xmlDoc.Changed += new EventHandler<XObjectChangeEventArgs>(xmlDoc_Changed);
            }
        }

        // User element: user SID logonName datetime sessid limit
        public void createUser(string SID,
                                string logonName, 
                                int sessId
                               )
        {
            // No duplicate check is made on logonName; if two users share one, getUser and the
            // methods built on it only ever see the first.
            XElement user = new XElement("user",
                                new XAttribute("SID", SID),
                                new XAttribute("logonName", logonName),
                                new XAttribute("sessId", sessId)
                            );
            // Adding the element fires Changed once, so the new user is written to disk
            // immediately.
            xmlDoc.Root.Add(user);
        }
        public void updateUser(string SID,
                                string logonName,
                                int sessId
                              )
        {
            // Only the user is looked up by logonName; the SID and sessId are overwritten, and an
            // unknown name throws instead of creating the user.
            XElement user = getUser(logonName);
            if (user != null)
            {
                user.SetAttributeValue("SID", SID);
                user.SetAttributeValue("sessId", sessId);
            }
            else
                throw new Exception(String.Format("No such {0} user!", logonName));
        }
        public void deleteUser(String logonName)
        {
            XElement user = getUser(logonName);
            if (user != null)
                user.Remove();
            else
                throw new Exception(String.Format("No such {0} user!", logonName));
        }
        public XElement getUser(String logonName)
        {
            // The (String) cast gives null for a missing logonName attribute, so user elements
            // without one are skipped rather than causing an exception; only direct children of
            // the root are searched.
            return xmlDoc.Root.Elements("user")
                                .Where(u => (String)u.Attribute("logonName") == logonName)
                                .FirstOrDefault();
        }
        public bool isUserExisted(String logonName)
        {
            XElement user = getUser(logonName);
            if (user != null)
                return true;
            return false;
        }

        /// <summary>
        /// Each entry is an anonymous object with SID, logonName and sessId as strings; a user
        /// element that lacks any of the three attributes makes the enumeration throw.
        /// </summary>
        public ArrayList listUsers()
        {
            var users = from user in xmlDoc.Root.Descendants("user")
                        select new
                        {
                            SID = user.Attribute("SID").Value,
                            logonName = user.Attribute("logonName").Value,
                            sessId = user.Attribute("sessId").Value,
                        };
            ArrayList arr = new ArrayList();
            foreach (var user in users)
            {
                arr.Add(user);
            }
            return arr;
        }

        public String getActiveUser()
        {
            var users = from user in xmlDoc.Root.Descendants("user")
                        select user;
            if (users != null)
            {
                foreach (XElement user in users)
                {
                    // Only the presence of the attribute matters, since an attribute's Value is
                    // never null; the first user that has one wins, and null means none does.
                    if (user.Attribute("active") != null)
                    {
                        String isActive = user.Attribute("active").Value;
                        if (isActive != null)
                        {
                            return user.Attribute("logonName").Value;
                        }
                    }
                }
            }
            return null;
        }

        public void setActiveUser(String logonName)
        {
            var users = from user in xmlDoc.Root.Descendants("user")
                        select user;
            if (users != null)
            {
                foreach (XElement user in users)
                {
                    String userLogonName = user.Attribute("logonName").Value;
                    if (userLogonName.Equals(logonName))
                    {
                        // Passing null to SetAttributeValue removes the attribute, so afterwards
                        // at most the users named logonName carry "active"; a name that matches
                        // nobody leaves every user inactive.
                        user.SetAttributeValue("active", 1);
                    }
                    else
                    {
                        user.SetAttributeValue("active", null);
                    }
                }
            }
        }

        // User Plan element : plan name onMode offBegin offEnd session break onTotal (active)
        public void createUserPlan(String logonName, Plan plan)
        {
            // getUserPlan throws for an unknown user, so when this check passes the user exists
            // and the later getUser lookup is non-null.
            XElement userPlan = getUserPlan(logonName, plan.Name);
            if (userPlan != null)
                throw new Exception(String.Format("Duplicate user's plan {0}: {1}!", logonName, plan.Name));
            XElement user = getUser(logonName);
            XElement planElement = new XElement("plan",
                            new XAttribute("name", plan.Name),
                            new XAttribute("onMode", plan.OnMode),
                            new XAttribute("offBegin", plan.OffBegin),
                            new XAttribute("offEnd", plan.OffEnd),
                            new XAttribute("session", plan.Session),
                            new XAttribute("break", plan.SBreak),
                            new XAttribute("onTotal", plan.OnTotal)
                        );
            // The plan is stored as a child element of the user, with the Plan's string fields as
            // attributes and no "active" attribute; setActiveUserPlan adds that attribute.
            user.Add(planElement);
        }


        public void updateUserPlan(String logonName, Plan plan)
        {
            // Plans are matched by Name only, so the name itself cannot be changed here; every
            // other field is overwritten.
            XElement userPlan = getUserPlan(logonName, plan.Name);
            if (userPlan != null)
            {
                userPlan.SetAttributeValue("onMode", plan.OnMode);
                userPlan.SetAttributeValue("offBegin", plan.OffBegin);
                userPlan.SetAttributeValue("offEnd", plan.OffEnd);
                userPlan.SetAttributeValue("session", plan.Session);
                userPlan.SetAttributeValue("break", plan.SBreak);
                userPlan.SetAttributeValue("onTotal", plan.OnTotal);
            }
            else
                throw new Exception(String.Format("No such {0} userPlan!", plan));
        }
        public void deleteUserPlan(String logonName, Plan plan)
        {
            XElement userPlan = getUserPlan(logonName, plan.Name);
            if (userPlan != null)
                userPlan.Remove();
            else
                throw new Exception(String.Format("No such {0} userPlan!", plan));
        }
        /// <summary>
        /// Throws when the user is missing, but returns null when only the plan is missing, so
        /// callers can tell the two cases apart.
        /// </summary>
        public XElement getUserPlan(String logonName, String planName)
        {
            XElement user = getUser(logonName);
            if (user == null)
                throw new Exception(String.Format("No such {0} user!", logonName));
            return user.Elements("plan")
                                .Where(p => (String)p.Attribute("name") == planName)
                                .FirstOrDefault();
        }
        public List<Plan> listUserPlans(String logonName)
        {
            XElement user = getUser(logonName);
            if (user == null)
                throw new Exception(String.Format("No such {0} user!", logonName));
            // Uses Descendants, so plan elements at any depth under the user are listed, while
            // getUserPlan looks only at direct children.
            var userPlans = from plan in user.Descendants("plan")
                              select plan;
            List<Plan> arr = new List<Plan>();
            Plan planItem;
            foreach (var plan in userPlans)
            {
                planItem = new Plan();
                planItem.Name = plan.Attribute("name").Value;
                planItem.OnMode = plan.Attribute("onMode").Value;
                planItem.OffBegin = plan.Attribute("offBegin").Value;
                planItem.OffEnd = plan.Attribute("offEnd").Value;
                planItem.Session = plan.Attribute("session").Value;
                planItem.SBreak = plan.Attribute("break").Value;
                planItem.OnTotal = plan.Attribute("onTotal").Value;
                // A plan without an "active" attribute is reported as Active "0" and not selected;
                // one with it carries the stored value, normally "1", and is selected.
                if (plan.Attribute("active") != null)
                {
                    planItem.Active = plan.Attribute("active").Value;
                    planItem.IsSelected = true;
                }
                else
                {
                    planItem.Active = "0";
                    planItem.IsSelected = false;
                }
                arr.Add(planItem);
            }
            return arr;
        }

        public Plan getActiveUserPlan(String logonName)
        {
            XElement user = getUser(logonName);
            if (user == null)
                throw new Exception(String.Format("No such {0} user!", logonName));
            // The first plan carrying an "active" attribute is returned, whatever its value; null
            // means no plan is active.
            XElement plan = user.Elements("plan")
                                .Where(p => (p.Attribute("active") != null))
                                .FirstOrDefault();
            if (plan != null)
            {
                return new Plan
                {
                    Name = plan.Attribute("name").Value,
                    OnMode = plan.Attribute("onMode").Value,
                    OffBegin = plan.Attribute("offBegin").Value,
                    OffEnd = plan.Attribute("offEnd").Value,
                    Session = plan.Attribute("session").Value,
                    SBreak = plan.Attribute("break").Value,
                    OnTotal = plan.Attribute("onTotal").Value,
                    Active = plan.Attribute("active").Value,
                    IsSelected = true
                };
            }
            return null;
        }

        public void setActiveUserPlan(String logonName, Plan planParam)
        {
            XElement user = getUser(logonName);
            if (user == null)
                throw new Exception(String.Format("No such {0} user!", logonName));
            var userPlans = from plan in user.Descendants("plan")
                            select plan;
            if (userPlans != null)
            {
                foreach (XElement userPlan in userPlans)
                {
                    String userPlanName = userPlan.Attribute("name").Value;
                    // The comparison is case-sensitive, and the matching plan gets "1" while all
                    // others lose the attribute; a name matching no plan leaves every plan
                    // inactive.
                    if (userPlanName.Equals(planParam.Name))
                    {
                        userPlan.SetAttributeValue("active", "1");
                    }
                    else
                    {
                        userPlan.SetAttributeValue("active", null);
                    }
                }
            }
        }

        /// <summary>
        /// Meant for a user with no plans yet: because createUserPlan rejects duplicates, a second
        /// call for the same user throws on plan A before anything is added.
        /// </summary>
        public List<Plan> initUserPlans(String logonName)
        {
            Plan planA = makeDefaultPlan(PlanEnum.A);
            Plan planB = makeDefaultPlan(PlanEnum.B);
            Plan planC = makeDefaultPlan(PlanEnum.C);

            createUserPlan(logonName, planA);
            createUserPlan(logonName, planB);
            createUserPlan(logonName, planC);

            // B is made the default active plan, so the returned list has B selected and A and C
            // not selected.
            setActiveUserPlan(logonName, planB);
            return listUserPlans(logonName);
        }

        /// <summary>
        /// After initUserPlans, plan B is active, so this returns B; the null check throws only if
        /// that step left no active plan.
        /// </summary>
        public Plan initActiveUserPlan(String logonName)
        {
            initUserPlans(logonName);
            Plan plan = getActiveUserPlan(logonName);
            if (plan == null)
                throw new Exception(String.Format("No such {0} activeUserPlan!", logonName));
            return plan;
        }

        public enum PlanEnum
        {
            A, B, C
        };

        /// <summary>
        /// Every plan shares OnMode "USERS", OffBegin "0" and OffEnd "480", while the name,
        /// session, break and onTotal depend on the enum value.
        /// </summary>
        public Plan makeDefaultPlan(PlanEnum planEnum)
        {
            Plan plan = new Plan();
            plan.OnMode = "USERS";
            plan.OffBegin = "0";
            plan.OffEnd = "480";

            // The license table is read once per call and consulted only for the
            // "validTrialLicCode" key, which replaces the full-license values.
            Hashtable ht = LicUtil.LicenseFileAsTable();

            switch (planEnum)
            {
                case PlanEnum.A:
                    plan.Name = "A";
                    plan.Session = "30";
                    plan.SBreak = "2.5";
                    plan.OnTotal = "720";
                    if (ht.ContainsKey("validTrialLicCode"))
                    {
                        plan.OnTotal = "120";
                    }
                    break;
                case PlanEnum.B:
                    plan.Name = "B";
                    plan.Session = "60";
                    plan.SBreak = "5";
                    // For example, plan B is Session 60, break 5 and onTotal 720 with a full
                    // license, but Session 45, break 5 and onTotal 120 on a trial.
                    plan.OnTotal = "720";
                    if (ht.ContainsKey("validTrialLicCode"))
                    {
                        plan.Session = "45";
                        plan.SBreak = "5";
                        plan.OnTotal = "120";
                    }
                    break;
                case PlanEnum.C:
                    plan.Name = "C";
                    plan.Session = "90";
                    plan.SBreak = "10";
                    plan.OnTotal = "720";
                    if (ht.ContainsKey("validTrialLicCode"))
                    {
                        plan.Session = "60";
                        plan.SBreak = "10";
                        plan.OnTotal = "120";
                    }
                    break;
            }
            return plan;
        }

        /// <summary>
        /// Adds interval to the user's counter for the current day and returns the new total; the
        /// counter restarts whenever the stored date is not today.
        /// </summary>
        public double getUserLimit(String logonName, double interval)
        {
            XElement user = getUser(logonName);
            if (user == null)
                throw new Exception(String.Format("No such {0} user!", logonName));
            //
            // reset if timestamp is yesterday
            // 
            XAttribute timestamp = user.Attribute("timestamp");
            if (timestamp == null)
            {
                // A missing or empty timestamp starts a new day with elapsed 0, which is the state
                // resetUserLimit leaves behind.
                user.SetAttributeValue("timestamp", DateTime.Now);
                user.SetAttributeValue("elapsed", 0);
            }
            else
            {
                if ((timestamp.Value == null) || (timestamp.Value.Length == 0))
                {
                    user.SetAttributeValue("timestamp", DateTime.Now);
                    user.SetAttributeValue("elapsed", 0);
                }
                else
                {
                    // The stored value is the form XAttribute writes for a DateTime, which
                    // DateTime.Parse reads back; any other text makes the parse throw.
                    DateTime then = DateTime.Parse(timestamp.Value);
                    // A stamp from any other date resets the counter.
                    if (DateTime.Now.Date != then.Date)
                    {
                        user.SetAttributeValue("timestamp", DateTime.Now);
                        user.SetAttributeValue("elapsed", 0);
                    }
                }
            }
            //
            // return incremented user limit
            // 
            XAttribute elapsedAttr = user.Attribute("elapsed");
            if (elapsedAttr != null)
            {
                // For example, with elapsed 25 stored today and an interval of 0.5, 25.5 is stored
                // and returned; on the first call of a new day the result is just the interval.
                double elapsedTime = (double)elapsedAttr + interval;
                user.SetAttributeValue("elapsed", elapsedTime);
                return elapsedTime;
            }
            else
            {
                FileConsole.WriteLine("ERROR: XAttribute elapsed == null");
                // Reached when today's timestamp exists but elapsed was removed by other means;
                // nothing is stored and 0 is returned.
                return 0;
            }
        }

        public void setUserLimit(String logonName, double elapsedTime)
        {
            XElement user = getUser(logonName);
            if (user == null)
                throw new Exception(String.Format("No such {0} user!", logonName));
            // Only the counter is set; the timestamp is left alone, so the value still resets on
            // the next call to getUserLimit on a different day.
            user.SetAttributeValue("elapsed", elapsedTime);
        }

        public void resetUserLimit(String logonName)
        {
            XElement user = getUser(logonName);
            if (user == null)
                throw new Exception(String.Format("No such {0} user!", logonName));
            // Null removes both attributes, so the next getUserLimit call stamps the current time
            // and counts from 0.
            user.SetAttributeValue("timestamp", null);
            user.SetAttributeValue("elapsed", null);
        }

        public DateTime getFileCreationTime()
        {
            if (File.Exists(xmlFile))
                return 
                 File.GetCreationTime(xmlFile);
            // With no file on disk, the current time is returned rather than an error.
            return DateTime.Now;
        }

        public String getHardwareID(String logonName)
        {
            XElement user = getUser(logonName);
            if (user == null)
                throw new Exception(String.Format("No such {0} user!", logonName));
            if (user.Attribute("HW") != null)
            {
                String valueStr = user.Attribute("HW").Value;
                // The attribute holds the value as encrypted by setHardwareID, and it is decrypted
                // on every read; null means no hardware ID was ever stored for this user.
                return CryptUtil.DecryptData(valueStr);
            }
            return null;
        }

        public void setHardwareID(String logonName, String hardwareID )
        {
            XElement user = getUser(logonName);
            if (user == null)
                throw new Exception(String.Format("No such {0} user!", logonName));
            // Only the encrypted form is stored, and the attribute change triggers a save through
            // Changed.
            user.SetAttributeValue("HW", CryptUtil.EncryptData(hardwareID));
        }

    }   // end of Class XmlDB
}   // end of Namespace
