// Stand-in for Prism (Prism.Commands), written from its callers: commands over delegates.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        void ICommand.Execute(object parameter) => Execute(parameter);

        protected abstract bool CanExecute(object parameter);

        protected abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// A null canExecuteMethod means always executable in this stub, where Prism throws
        /// ArgumentNullException for a null delegate.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
        }

        public void Execute() => _execute();

        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        protected override bool CanExecute(object parameter) => CanExecute();

        protected override void Execute(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            _execute = executeMethod;
            _canExecute = canExecuteMethod;
        }

        public void Execute(T parameter) => _execute(parameter);

        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) ?? true;

        protected override bool CanExecute(object parameter) => CanExecute((T)parameter);

        protected override void Execute(object parameter) => Execute((T)parameter);
    }
}
