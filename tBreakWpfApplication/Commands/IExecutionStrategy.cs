/*
 * Declares a command strategy: an implementation keeps a CommandBehaviorBinding in Behavior and
 * runs the command when Execute gets a parameter.
 */
using System.Web.Security;
using System.Web;
using System.Management;
using System.Windows.Controls;
using System.Windows;
using tBreakWpfApplication.client.util;
using tBreakWpfApplication.Properties;
using System.DirectoryServices;

namespace tBreakWpfApplication.Commands
{
    public interface IExecutionStrategy
    {
        CommandBehaviorBinding Behavior { get; set; }
        void Execute(object parameter);
    }
}
