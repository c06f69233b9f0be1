/*
 * Runs tBreakService under the service control manager until the service stops.
 */
using System.ServiceProcess;

namespace tBreakWindowService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new tBreakService());
        }
    }
}
