/*
 * Adapts a pair of delegates to WPF's ICommand. Execute passes the parameter to the action.
 * CanExecute evaluates the predicate and raises CanExecuteChanged only when the result differs
 * from the cached one. The one-argument constructor supplies a predicate that always returns true.
 */
using System;

// <summary>
//  delegatecommandClass.
// </summary>
namespace BraveVel
{
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        public Func<object, bool> _canExecute;
        private Action<object> _executeAction;
        private bool _canExecuteCache;
        public DelegateCommand(Action<object> executeAction , Func<object, bool> canExecute)
        {
            _canExecute = canExecute;
            _executeAction = executeAction;
        }

        public DelegateCommand(Action<object> executeAction) : this(executeAction, p=>{ return true; })
        { 

        }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            bool tmpIsCanExecute = _canExecute(parameter);
            // The cache starts false, so a first result of true raises the event and a first
            // result of false does not.
            if (_canExecuteCache  != tmpIsCanExecute)
            {
                _canExecuteCache = tmpIsCanExecute;
                if (CanExecuteChanged != null)
                {
                    this.CanExecuteChanged(this , new EventArgs());
                }
            }
            return _canExecuteCache;
        }

        public void Execute(object parameter)
        {
            _executeAction(parameter);
        }
    }
}
