/*
 * Runs a bound behavior through its Command. Behavior must be set first, or Execute throws.
 * CanExecute gates Execute, and both receive the binding's CommandParameter; the parameter passed
 * to Execute is not used.
 */
using System;
using System.Windows;

namespace tBreakWpfApplication.Commands
{
    public class CommandExecutionStrategy : IExecutionStrategy
    {
        public CommandBehaviorBinding Behavior { get; set; }

        public void Execute(object parameter)
        {
            if (Behavior == null)
                throw new InvalidOperationException("Behavior property cannot be null when executing a strategy");

            if (Behavior.Command.CanExecute(Behavior.CommandParameter))
            {
                Behavior.Command.Execute(Behavior.CommandParameter);
            }
        }
    }
}
