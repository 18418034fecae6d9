/*
 * Declares a receiver that restores state from an action object and returns a bool.
 */
namespace GarsaNex.RestoreMechanism
{
    public interface IActionReceiver
    {
        bool RestoreState(IActions actionObj);
    }
}
