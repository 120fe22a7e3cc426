/*
 * Adapts plain delegates to ICommand for binding. The non-generic class ignores the command
 * parameter; the generic one casts it to T before calling its delegates. Neither raises
 * CanExecuteChanged itself. Handlers are attached to CommandManager.RequerySuggested, so WPF polls
 * CanExecute again when it suggests a requery or when InvalidateRequerySuggested is called.
 */
using System;
using System.Windows.Input;

namespace Telratro.ViewModel
{
    public class DelegateCommand : ICommand
	{
		private readonly Action _execute;
		private readonly Func<bool> _canExecute;

		public DelegateCommand(Action execute, Func<bool> canExecute = null)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");

			this._execute = execute;
			this._canExecute = canExecute;
		}

		public void Execute(object parameter)
		{
			this._execute();
		}

		public bool CanExecute(object parameter)
		{
			// Without a predicate, the command is always enabled.
			return this._canExecute == null || this._canExecute();
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this._execute = execute;
            this._canExecute = canExecute;
        }

        public void Execute(object parameter)
        {
            // A parameter that is not a T makes this cast throw.
            this._execute((T)parameter);
        }

        public bool CanExecute(object parameter)
        {
            return this._canExecute == null || this._canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
