/*
 * Wraps a predicate and an action as an ICommand, and caches the last CanExecute result so that
 * CheckCanExecute raises CanExecuteChanged only when that result flips.
 */
using System;

namespace PhotoCopyShrink
{
    public class DelegateCommand : ICommand
    {
        public delegate bool BoolAction<T>(T t);

        private BoolAction<Object> canExecute;

        private Action<Object> execute;

        private bool canExecuteValue;

        public DelegateCommand(BoolAction<Object> canExecute, Action<Object> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
        }

        public void CheckCanExecute(Object parameter)
        {
            // CanExecute overwrites the cached value, so it must be read first. Before any
            // evaluation the cache is false, so the first true result raises the event.
            bool old = this.canExecuteValue;
            bool now = CanExecute(parameter);
            if (old != now)
            {
                EventHandler eh = CanExecuteChanged;
                if (eh != null)
                {
                    eh(this, new EventArgs());
                }
            }
        }

        #region ICommand Members

        public bool CanExecute(Object parameter)
        {
            this.canExecuteValue = canExecute(parameter);
            return canExecuteValue;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(Object parameter)
        {
            execute(parameter);
        }

        #endregion
    }
}
