/*
 * Wraps an execute delegate and an optional canExecute predicate as a WPF ICommand, so a button
 * can bind to an action without its own command class.
 */
using System;
using System.Windows.Input;

namespace MireLio.Commands
{
    /// <summary>An ICommand that runs the given action; a null canExecute means always enabled.</summary>
    public class GenericCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public GenericCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF re-checks CanExecute on
        /// its own cues, such as focus or input changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }
}
