/*
 * Builds paths for the app's state files: error, license, XML data, lock and unlock times, and
 * downloads. The files live in one of two per-app folders: a machine-wide one under
 * CommonApplicationData\TEMP and a per-user one under LocalApplicationData\TEMP, each named by the
 * Base64 form of the APP_NAME setting. File names are Base64 forms of fixed words from
 * CryptUtil.EncodeConstString, mostly shaped as "~<name>.tmp". Each folder path is computed once,
 * created if missing and cached in a static field. The common folder also gets a full-control rule
 * for the built-in Users group when it is created. recreateFile clears both caches so the folders
 * are checked again before it empties a file.
 */
using System;
using System.IO;
using tBreakWpfApplication.client.util;
using System.Security.AccessControl;
using System.Security.Principal ;
using System.Security.Permissions;


namespace tBreakWpfApplication.client.util
{
    public class AppDataUtil
    {
        /// <summary>
        /// When true, getUserTempDir returns the common folder, so per-user and system files share
        /// one place; it is false and nothing shown changes it.
        /// </summary>
        private static bool USE_SINGLE_SESSION = false ;
        
        public static String getErrorFile()
        {
            // "ERROR" in Base64 is "RVJST1I=", so the path is <common folder>\~RVJST1I=.tmp.
            return getCommonTempDir() + @"\~" + CryptUtil.EncodeConstString(@"ERROR") + ".tmp";
        }

        public static String getLicenseFile(String license)
        {
            // Unlike the other files, the license file has no "~" prefix or ".tmp" suffix; its
            // name is just the Base64 form of the license string.
            String vErrorFile = getCommonTempDir() + @"\" + CryptUtil.EncodeConstString(license);

            return vErrorFile;
        }

        public static String getXMLFile(String dbType)
        {
            // Only the exact, case-sensitive string "SYSTEM" picks the common folder; any other
            // value goes to the user folder, and a null dbType throws NullReferenceException.
            if (dbType.Equals("SYSTEM")) // SYSTEM
            {
                return getCommonTempDir() + @"\~" + CryptUtil.EncodeConstString(dbType) + ".tmp";
            }
            else // User
            {
                return getUserTempDir() + @"\~" + CryptUtil.EncodeConstString(dbType) + ".tmp";
            }
        }

        public static String getDownloadedFile(String filename)
        {
            return getCommonTempDir() + @"\~" + filename;
        }
        
        public static String getTimeFile(String dirType , String modeType , String fileType)
        {
            String vTmp = null;
            // Same folder rule as getXMLFile, except that this method also creates the folder
            // itself before returning the name.
            if (modeType.Equals("SYSTEM")) // SYSTEM
            {
                vTmp = getCommonTempDir();
            }
            else // User
            {
                vTmp = getUserTempDir();
            }
            if (!Directory.Exists(vTmp))
            {
                Directory.CreateDirectory(vTmp);
            }
            // Only the exact "LOCK_TIME_FILE" gives the lock file; every other fileType value gets
            // the unlock file name.
            if (fileType.Equals("LOCK_TIME_FILE"))
            {
                return vTmp + @"\~" + CryptUtil.EncodeConstString("LOCK") + ".tmp";
            }
            else
            {
                return vTmp + @"\~" + CryptUtil.EncodeConstString("UNLOCK") + ".tmp";
            }


        }
 
        public static void recreateFile(String filepath)
        {
            // Clearing each cache before calling its getter forces a fresh Directory.Exists check,
            // so a deleted folder is rebuilt (the common one with its permission rule) before
            // WriteAllText, which would otherwise throw DirectoryNotFoundException.
            _cachedCommonTempDir = null;
            getCommonTempDir();
            _cachedUserTempDir = null ;
            getUserTempDir();
            // Writing an empty string creates the file or truncates an existing one to zero bytes.
            File.WriteAllText(filepath,"");
        }
        
        private static String _cachedCommonTempDir = null;
        
        public static String getCommonTempDir()
        {
            // After the first call the folder's existence is not checked again for the life of the
            // process; recreateFile is the only shown code that resets this.
            if (_cachedCommonTempDir != null) return _cachedCommonTempDir;

            String cPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            String vTmpPath = cPath + @"\" + @"TEMP" +@"\"+ CryptUtil.EncodeConstString(tBreakWpfApplication.Properties.Settings.Default.APP_NAME);
            if (!Directory.Exists(vTmpPath))
            {
                Directory.CreateDirectory(vTmpPath);
              
                /**
                 * START ASSIGN ALL USER PERMISSION
                 **/
                AssignCommonFilePermission(vTmpPath);
                /**
                 * END ASSIGN ALL USER PERMISSION
                 **/

                

            }
            _cachedCommonTempDir = vTmpPath;
            return vTmpPath ;
        }

        private static String _cachedUserTempDir = null;

        public static String getUserTempDir()
        {
            // This check comes before the cache check, so turning on single-session mode takes
            // effect even after a user path was cached.
            if (USE_SINGLE_SESSION) return getCommonTempDir();
            if (_cachedUserTempDir != null) return _cachedUserTempDir;

            String cPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            String vTmpPath = cPath + @"\" + @"TEMP" + @"\" + CryptUtil.EncodeConstString(tBreakWpfApplication.Properties.Settings.Default.APP_NAME);
            if (!Directory.Exists(vTmpPath))
            {
                Directory.CreateDirectory(vTmpPath);
            }
            _cachedUserTempDir = vTmpPath;
            return vTmpPath ;
        }
        /**
         * FileIOPermission needs the DirectoryPath to give necessary 
         * permissions usually, we provide the permission to All , but you 
         * can have more granualar control on this.
         **/
        private static void DemandCommonFilePermission(String dirpath)
        {
            // Demand throws SecurityException when the code-access policy denies the access; the
            // catch only logs it, so the method never reports failure to its caller.
            FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.AllAccess, dirpath);

            try
            {
                permission.AllFiles = FileIOPermissionAccess.AllAccess;
                permission.AllLocalFiles = FileIOPermissionAccess.AllAccess;

                // Demand Your set Permissions
                permission.Demand();
            }
            catch (System.Security.SecurityException s)
            {
                FileConsole.WriteLine(s.Message) ;
            }
        }

        private static void AssignCommonFilePermission(String dirpath)
        {
        
            try
            {
 
                // Full control for the built-in Users group, inherited by subfolders and files,
                // lets any local user read and rewrite files that another account created in the
                // shared folder.
                FileSystemAccessRule usersRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                                                  FileSystemRights.FullControl,
                                                                  InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                  PropagationFlags.None,
                                                                  AccessControlType.Allow);
                DirectorySecurity ds = new DirectorySecurity(dirpath, AccessControlSections.Group);
                ds.AddAccessRule(usersRule);
                // Only SecurityException is caught here; other failures, such as
                // UnauthorizedAccessException from SetAccessControl, reach the caller of
                // getCommonTempDir.
                Directory.SetAccessControl(dirpath, ds);
            }
            catch (System.Security.SecurityException s)
            {
                FileConsole.WriteLine(s.Message);
            }


        }

        /// <summary>
        /// The filter is used as a suffix pattern, so ".tmp" lists "*.tmp" and null lists every
        /// file; output goes to Console, not FileConsole.
        /// </summary>
        public static void debugFilePermission(String dirpath , String filter)
        {
            DirectoryInfo dinfo = new DirectoryInfo(dirpath);
            FileInfo[] Files = null ;
            if (filter == null)
            {
                Files = dinfo.GetFiles();
            }
            else
            {
                Files = dinfo.GetFiles("*" + filter);
            }
             
            Console.WriteLine("Total number of files is " + Files.Length);
            foreach (FileInfo file in Files)
            {
                Console.WriteLine("Name is : {0}", file.Name);
                Console.WriteLine("Length of the file is : {0}", file.Length);
                Console.WriteLine("Creation time is : {0}", file.CreationTime);
                Console.WriteLine("Attributes of the file are : {0}\n", file.Attributes.ToString());

            }
        }

    
    }
}
