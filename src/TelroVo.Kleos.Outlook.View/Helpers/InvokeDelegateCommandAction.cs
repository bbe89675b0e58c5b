/*
 * A trigger action that runs a command when its trigger fires. Each firing first stores the
 * trigger's argument in InvokeParameter and then resolves the command anew: the Command property
 * if it is set, otherwise the public ICommand property named by CommandName on the associated
 * element's data context. The command runs with CommandParameter, and only when its CanExecute
 * approves.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace TelroVo.Kleos.Outlook.View.Helpers
{
    /// <summary>
    /// Runs a command when its trigger fires: <see cref="Command"/>, or the command property named
    /// <see cref="CommandName"/> of the element's data context, with <see cref="CommandParameter"/>. The
    /// trigger's own argument (for an event trigger, the event args) is kept in <see cref="InvokeParameter"/>.
    /// </summary>
    public class InvokeDelegateCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeDelegateCommandAction), null);

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(InvokeDelegateCommandAction), null);

        public static readonly DependencyProperty InvokeParameterProperty =
            DependencyProperty.Register("InvokeParameter", typeof(object), typeof(InvokeDelegateCommandAction), null);

        private string _commandName;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public object InvokeParameter
        {
            get { return GetValue(InvokeParameterProperty); }
            set { SetValue(InvokeParameterProperty, value); }
        }

        /// <summary>
        /// Kept in a plain field rather than a dependency property, so it cannot be a binding
        /// target. The Freezable preamble and postscript calls check thread access, refuse writes
        /// when frozen and raise the change notification. The setter does nothing when the value is
        /// unchanged.
        /// </summary>
        public string CommandName
        {
            get
            {
                ReadPreamble();
                return _commandName;
            }
            set
            {
                if (CommandName != value)
                {
                    WritePreamble();
                    _commandName = value;
                    WritePostscript();
                }
            }
        }

        protected override void Invoke(object parameter)
        {
            // Stored before the attachment check, so the latest argument is kept even when no
            // command runs.
            InvokeParameter = parameter;
            if (AssociatedObject == null)
            {
                return;
            }

            ICommand command = ResolveCommand();
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }

        private ICommand ResolveCommand()
        {
            if (Command != null)
            {
                return Command;
            }

            // Only a FrameworkElement supplies a data context. Any other associated object, a null
            // context or an empty name leaves no command, and nothing runs.
            object dataContext = (AssociatedObject as FrameworkElement)?.DataContext;
            if (dataContext == null || string.IsNullOrEmpty(CommandName))
            {
                return null;
            }

            // Match is by exact, case-sensitive name among public instance properties whose type
            // is ICommand or derives from it. A name that matches a property of some other type
            // gives null rather than an error.
            PropertyInfo property = dataContext.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => typeof(ICommand).IsAssignableFrom(p.PropertyType) && string.Equals(p.Name, CommandName, StringComparison.Ordinal));
            return (ICommand)property?.GetValue(dataContext, null);
        }
    }
}
