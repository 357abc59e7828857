/*
 * Wraps two delegates as a WPF command: Execute hands its parameter to the action and CanExecute
 * hands it to the predicate. Change notices come from CommandManager's global requery event, not
 * from this class.
 */
using System;
using System.Windows.Input;

namespace RainforestExcavator.UI.Helpers
{
    /// <summary>
    /// Runs an action, enabled while the optional predicate holds; WPF re-queries it on input.
    /// </summary>
    public class CustomCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public CustomCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// With no predicate, the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }
}
