using System;
using System.Windows.Input;

namespace tBreakWpfApplication.Commands
{
    /// <summary>
    /// A command that runs an action while its predicate allows it; WPF asks the predicate again
    /// whenever the CommandManager suggests a requery.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public bool CanExecute(Object parameter)
        {
            return canExecuteMethod == null || canExecuteMethod();
        }

        public void Execute(Object parameter)
        {
            executeMethod();
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
