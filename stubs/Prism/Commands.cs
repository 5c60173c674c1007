// Stand-in for Prism.Commands (Prism is not served here): only what the program calls.
// CanExecuteChanged is raised on the synchronization context the command was made on, so a
// command refreshed from a worker thread updates its buttons on the UI thread.
using System;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        public void RaiseCanExecuteChanged()
        {
            if (_context != null && _context != SynchronizationContext.Current)
            {
                _context.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            }
            else
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public override bool CanExecute(object parameter) => _canExecute();

        public override void Execute(object parameter) => _execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> executeMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public override bool CanExecute(object parameter) => true;

        public override void Execute(object parameter) => _execute((T)parameter);
    }
}
