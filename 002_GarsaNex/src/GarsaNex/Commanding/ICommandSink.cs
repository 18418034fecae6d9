/*
 * Lets an object check and run commands itself, signalling through handled whether it dealt with
 * the command.
 */
using System.Windows.Input;
namespace GarsaNex.Commanding
{
    public interface ICommandSink
    {
        bool CanExecuteCommand(ICommand command, object parameter, out bool handled);
        void ExecuteCommand(ICommand command, object parameter, out bool handled);
    }
}
