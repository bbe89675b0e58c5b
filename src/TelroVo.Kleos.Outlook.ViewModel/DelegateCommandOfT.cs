/*
 * Adapts two delegates taking a T to WPF's ICommand, whose bindings pass untyped parameters. The
 * explicit ICommand members route through Convert into the typed CanExecute and Execute. Execute
 * runs the action only while CanExecute holds, and callers use RaiseCanExecuteChanged to signal
 * that this answer has changed.
 */
using System;
using System.Windows.Input;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A command whose parameter is a T; a binding's parameter of another type reaches it as default(T).
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter)
        {
            // Without a canExecute delegate the command can always run.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            // A command that cannot run ignores the call rather than throwing.
            if (CanExecute(parameter))
            {
                _execute(parameter);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(Convert(parameter));
        }

        void ICommand.Execute(object parameter)
        {
            Execute(Convert(parameter));
        }

        private static T Convert(object parameter)
        {
            // This is a type test, not a conversion: for T as int, a boxed 3 gives 3, but the
            // string "3" or null gives 0.
            return parameter is T value ? value : default(T);
        }
    }
}
