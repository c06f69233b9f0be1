/*
 * Wraps commands and event hookups for WPF. SimpleCommand adapts two optional delegates to
 * ICommand, so a binding can check and run an action. Its CanExecuteChanged is forwarded to the
 * global CommandManager.RequerySuggested, so WPF re-asks CanExecute whenever it suggests a
 * requery. EventHandlerGenerator builds, at run time, a delegate of any void event-handler type.
 * The delegate copies the event's arguments into an object array and passes that array, together
 * with a fixed target object, to a given static method.
 */
using System;
using System.Linq;
using System.Windows.Input ;
using System.Reflection ;
using System.Reflection.Emit ;

namespace tBreakWpfApplication.Commands
{
    public class SimpleCommand : ICommand
    {
        public Predicate<Object> CanExecuteDelegate { get; set; }
        public Action<Object> ExecuteDelegate { get; set; }

        public Boolean CanExecute(Object parameter)
        {
            if (CanExecuteDelegate != null) return CanExecuteDelegate(parameter);
            return true;  // if there is no can execute default to true
        }

        /// <summary>
        /// Handlers attach to CommandManager.RequerySuggested, so they fire on every global requery
        /// (for example after input or CommandManager.InvalidateRequerySuggested), and this class
        /// never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(Object parameter)
        {
            // With no ExecuteDelegate set, Execute does nothing, even though CanExecute still
            // returns true.
            if (ExecuteDelegate != null) ExecuteDelegate(parameter);
        }
    }

    public static class EventHandlerGenerator
    {
        /// <summary>
        /// methodToInvoke must be static, take (object[], the invoker's type) in that order, and
        /// return a value, because the emitted IL pushes the array, then the invoker, calls it and
        /// pops one result.
        /// </summary>
        public static Delegate CreateDelegate(Type eventHandlerType, 
                                  MethodInfo methodToInvoke, 
                                  object methodInvoker)
        {
            // see if there is a return type (we do not support these)
            var invokeMethodInfo  = eventHandlerType.GetMethod("Invoke");
            // Only void handlers can be built, because the emitted body ends with a bare Ret and
            // has no value to return.
            var ret = invokeMethodInfo.ReturnParameter.ParameterType;
            if (ret != typeof(void))
            {
                throw new ApplicationException(
                "Delegate has a return type. This only supprts event handlers that are void");
            }

            // lets get the parameters
            var queryparam = from p in invokeMethodInfo.GetParameters()
                             select p.ParameterType;
            
            // add room for our first arguement to our event handler
            Type[] helperargs = new Type[queryparam.Count() + 1];
            // object[] args
            // 0 = this (our calling object)  ==> inserted to beginning in code
            // 1...n the parameters of our delegate call
            // therefore we need a new object array to hold them

            // insert the type of the calling object
            helperargs[0] = methodInvoker.GetType();

            // lets copy the remaining types into our new array
            int i;
            // Slot 0 holds the invoker's type because CreateDelegate at the end closes the
            // delegate over methodInvoker; for a RoutedEventHandler the helper signature becomes
            // (InvokerType, object, RoutedEventArgs).
            for (i=0; i<queryparam.Count(); i++)
            { helperargs[i+1] = queryparam.ElementAt(i); }

            // Create a method with a signature that matches the delegate
            // except insert the object that would be making this delegate call to the
            // begining of our delegate types
            var helpermethod = new DynamicMethod("", null, helperargs, typeof(EventHandlerGenerator));

            // Start Emitting an object[] args = new object[?]; statement
            var generator = helpermethod.GetILGenerator();

            // create a memory helpermemory to hold the
            // array declared in the method
            var helperarchref = generator.DeclareLocal(typeof(object[]));

            // write object[] args = new object[n+1] statement
            generator.Emit(OpCodes.Ldc_I4, queryparam.Count() + 1);
            // The array is n+1 long so that event argument i can sit at index i; index 0 is never
            // written and stays null, so a two-argument handler gives { null, sender, e }.
            generator.Emit(OpCodes.Newarr, typeof(object));
            generator.Emit(OpCodes.Stloc, helperarchref);

            // now we enter n object array ref
            // args[1] = arg1;  where arg1, to args[n] where argn are parameters passed to our delegate
            for (i=1; i<queryparam.Count()+1; i++)
            {   
                generator.Emit(OpCodes.Ldloc, helperarchref);
                generator.Emit(OpCodes.Ldc_I4, i);
                // Ldarg i is right because argument 0 of the helper is the invoker, so the event's
                // own parameters are arguments 1 to n.
                generator.Emit(OpCodes.Ldarg, i);
                generator.Emit(OpCodes.Stelem_Ref);
            }

            // now call the method with the parameter array and the calling object
            generator.Emit(OpCodes.Ldloc, helperarchref); // the array with the parameters
            generator.Emit(OpCodes.Ldarg_0); // the calling object
            generator.EmitCall(OpCodes.Call, methodToInvoke, null);
            // The called method's return value is discarded so the stack is empty at Ret, as a
            // void method requires.
            generator.Emit(OpCodes.Pop);

            generator.Emit(OpCodes.Ret);
            // Binding methodInvoker as the first argument means callers of the event see an
            // ordinary handler of eventHandlerType, while every call still receives the invoker.
            return helpermethod.CreateDelegate(eventHandlerType, methodInvoker);
        }

        

           
    }


}
