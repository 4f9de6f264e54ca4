/*
 * Declares a parameterless Action delegate and the command contract DelegateCommand implements.
 */
using System;

namespace PhotoCopyShrink
{
    public delegate void Action();

    public interface ICommand
    {
        event EventHandler CanExecuteChanged;

        bool CanExecute(object parameter);

        void Execute(object parameter);
    }
}
