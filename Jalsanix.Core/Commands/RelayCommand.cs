/*
 * An ICommand that runs the given action, optionally enabled by a predicate. CanExecuteChanged is
 * raised by RaiseCanExecuteChanged and whenever WPF re-queries commands.
 */
using System;
using System.Windows.Input;

namespace Jalsanix.Core.Commands
{
    /// <summary>
    /// In this parameterless form the command parameter is ignored, and a null canExecute stays
    /// null, so the command is always enabled.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(parameter => execute(), canExecute == null ? (Func<object, bool>)null : parameter => canExecute())
        {
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;
        private event EventHandler canExecuteChanged;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Each handler joins both the private event, which RaiseCanExecuteChanged fires, and
        /// CommandManager.RequerySuggested, which WPF fires on its own requeries; remove has to
        /// detach it from both.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The parameter is cast to T, so a parameter of another type throws, and so does null when
        /// T is a value type; Execute casts the same way.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }

        /// <summary>
        /// Reaches only handlers added through CanExecuteChanged, without waiting for a WPF
        /// requery.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
