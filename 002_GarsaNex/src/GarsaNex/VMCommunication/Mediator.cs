using System;
using System.Collections.Generic;

namespace GarsaNex.VMCommunication
{
    /// <summary>
    /// Passes a message from one view model or page to every colleague registered for it. The
    /// colleagues are held weakly, so a closed page stops receiving.
    /// </summary>
    class Mediator
    {
        private static readonly Mediator _instance = new Mediator();
        private readonly MessageToActionsMap _invocationList = new MessageToActionsMap();

        public static Mediator Instance
        {
            get { return _instance; }
        }

        public void Register(string message, Action<object> callback)
        {
            _invocationList.AddAction(message, callback);
        }

        public void NotifyColleagues(string message, object args)
        {
            List<Action<object>> actions = _invocationList.GetActions(message);
            if (actions != null)
            {
                actions.ForEach(action => action?.Invoke(args));
            }
        }
    }
}
