using System;
using System.Windows.Input;

namespace tBreakWpfApplication.Commands
{
    /// <summary>
    /// What an execution strategy runs: an action, or a command with its parameter.
    /// </summary>
    public class CommandBehaviorBinding
    {
        public Action<Object> Action { get; set; }
        public ICommand Command { get; set; }
        public Object CommandParameter { get; set; }
    }
}
