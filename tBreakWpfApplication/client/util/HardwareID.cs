using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace tBreakWpfApplication.client.util
{
    /// <summary>
    /// An id of this machine: a hash of its name and its first physical network address, so it
    /// reads the same on every start.
    /// </summary>
    public class HardwareID
    {
        public static String getUniqueID(String salt)
        {
            String mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(a => a.Length > 0)
                .OrderBy(a => a)
                .FirstOrDefault();
            String source = salt + Environment.MachineName + mac;
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}
