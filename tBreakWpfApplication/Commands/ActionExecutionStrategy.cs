/*
 * Runs a bound behavior by handing the Execute parameter straight to its Action delegate, so
 * Behavior must be assigned first.
 */
using System;
using System.Windows;

namespace tBreakWpfApplication.Commands
{
    public class ActionExecutionStrategy : IExecutionStrategy
    {
        public CommandBehaviorBinding Behavior { get; set; }

        public void Execute(Object parameter)
        {
            Behavior.Action.Invoke(parameter);
        }
    }
}
