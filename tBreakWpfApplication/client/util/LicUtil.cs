using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace tBreakWpfApplication.client.util
{
    /// <summary>
    /// The licence: local checks of the form of an email and a code, and the licence server
    /// (setting SERVICE_URL). Every request is an HTTP POST of T (type), P (product), E (email),
    /// C (code), H (hardware id) and, for some, V; the server answers key=value lines. The answer
    /// to a REGISTER is the licence table (origProduct, origEmail, origCode and one of
    /// validLicCode, validAdLicCode, validTrialLicCode, expiredLicCode, invalidLicCode) and is kept
    /// encrypted as the licence file. An on-demand request is done when its answer holds
    /// result=OK; duplicate marks a reactivation that was already made.
    /// </summary>
    public class LicUtil
    {
        public static String PRODUCT_LIFE_URL = UserUtil.INSTALLED_SERVICE_URL.TrimEnd('/') + "/life";

        private static Regex EMAIL = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private static Regex CODE = new Regex(@"^[A-Z0-9]{5}(-[A-Z0-9]{5}){4}$");
        private static Regex AD_CODE = new Regex(@"^AD(-[A-Z0-9]{5}){4}$");
        private static Regex TRIAL_CODE = new Regex(@"^TR(-[A-Z0-9]{5}){4}$");

        public static bool isValidEmail(String email)
        {
            return EMAIL.IsMatch(email);
        }

        public static bool isValidCode(String code)
        {
            return CODE.IsMatch(code);
        }

        public static bool isValidAdCode(String code)
        {
            return AD_CODE.IsMatch(code);
        }

        public static bool isValidTrialCode(String code)
        {
            return TRIAL_CODE.IsMatch(code);
        }

        /// <summary>
        /// False only when the server cannot be reached; its answer, a refusal too, becomes the
        /// licence file.
        /// </summary>
        public static bool RemoteLicense(String type, String app, String email, String code)
        {
            String answer = ask(type, app, email, code, null);
            if (answer == null) return false;
            storeLicenseFile(answer);
            return true;
        }

        public static Hashtable LicenseFileAsTable()
        {
            if (!File.Exists(licenseFile())) return new Hashtable();
            try
            {
                return asTable(CryptUtil.DecryptFile(licenseFile(), CryptUtil.GenerateKey()));
            }
            catch (Exception ex)
            {
                FileConsole.WriteLine("ERROR: LicenseFileAsTable " + ex.Message);
                return new Hashtable();
            }
        }

        public static bool OnDemandPulseLicense()
        {
            return isDone(askLicensed("PULSE", null));
        }

        public static bool OnDemandReactivateLicense(String type, String email, String code, ref bool isDuplicate)
        {
            Hashtable license = LicenseFileAsTable();
            String answer = ask(type, (String)license["origProduct"], email, code, null);
            if (!isDone(answer)) return false;
            isDuplicate = asTable(answer).ContainsKey("duplicate");
            if (!isDuplicate) storeLicenseFile(answer);
            return true;
        }

        /// <summary>
        /// True when this install is the command's target: the email of its licence and the id of
        /// this machine, "*" standing for any.
        /// </summary>
        public static bool OnDemandFilterTarget(String email, String hardwareID)
        {
            String origEmail = (String)LicenseFileAsTable()["origEmail"];
            bool emailFits = email == "*" || email.Equals(origEmail, StringComparison.OrdinalIgnoreCase);
            return emailFits && (hardwareID == "*" || hardwareID.Equals(HardwareID.getUniqueID(null)));
        }

        public static bool OnDemandDeactivateLicense()
        {
            if (!isDone(askLicensed("DEACTIVATE", null))) return false;
            File.Delete(licenseFile());
            return true;
        }

        /// <summary>
        /// Downloads the installer that href names and runs it.
        /// </summary>
        public static bool OnDemandReinstallLicense(String href)
        {
            try
            {
                String installer = AppDataUtil.getDownloadedFile(Path.GetFileName(new Uri(href).LocalPath));
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(href, installer);
                }
                Process.Start(installer);
                return true;
            }
            catch (Exception ex)
            {
                FileConsole.WriteLine("ERROR: OnDemandReinstallLicense " + ex.Message);
                return false;
            }
        }

        public static bool OnDemandRevalidateLicense(String argv)
        {
            String answer = askLicensed("REVALIDATE", argv);
            if (!isDone(answer)) return false;
            storeLicenseFile(answer);
            return true;
        }

        private static String askLicensed(String type, String argv)
        {
            Hashtable license = LicenseFileAsTable();
            return ask(type, (String)license["origProduct"], (String)license["origEmail"], (String)license["origCode"], argv);
        }

        private static bool isDone(String answer)
        {
            return answer != null && "OK".Equals(asTable(answer)["result"]);
        }

        /// <summary>
        /// The server's answer, or null when it cannot be reached.
        /// </summary>
        private static String ask(String type, String product, String email, String code, String argv)
        {
            NameValueCollection form = new NameValueCollection();
            form.Add("T", type);
            form.Add("P", product);
            form.Add("E", email);
            form.Add("C", code);
            form.Add("H", HardwareID.getUniqueID(null));
            if (argv != null) form.Add("V", argv);
            try
            {
                using (WebClient client = new WebClient())
                {
                    return Encoding.UTF8.GetString(client.UploadValues(UserUtil.INSTALLED_SERVICE_URL, form));
                }
            }
            catch (WebException ex)
            {
                File.WriteAllText(AppDataUtil.getErrorFile(), ex.Message);
                FileConsole.WriteLine("ERROR: LicUtil " + type + " " + ex.Message);
                return null;
            }
        }

        private static String licenseFile()
        {
            return AppDataUtil.getLicenseFile("LICENSE");
        }

        private static void storeLicenseFile(String answer)
        {
            CryptUtil.EncryptFile(licenseFile(), Encoding.UTF8.GetBytes(answer), CryptUtil.GenerateKey());
        }

        private static Hashtable asTable(String text)
        {
            Hashtable table = new Hashtable();
            foreach (String line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = line.IndexOf('=');
                if (equals > 0) table[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return table;
        }
    }
}
