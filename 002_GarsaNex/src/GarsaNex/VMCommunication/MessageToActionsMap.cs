/*
 * Maps message objects to callbacks that hold their targets only weakly, so registering a callback
 * does not keep its target alive. AddAction wraps each callback in a WeakAction under its message.
 * GetActions prunes callbacks whose targets have been collected, rebuilds delegates from the rest,
 * and removes the message once its list is empty. Messages are matched as dictionary keys, so by
 * Equals and GetHashCode.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GarsaNex.VMCommunication
{
    class MessageToActionsMap
    {
        readonly Dictionary<object, List<WeakAction>> _map;
        internal MessageToActionsMap()
        {
            _map = new Dictionary<object, List<WeakAction>>();
        }
        internal void AddAction(object message, Action<object> callback)
        {
            if (message == null) throw new ArgumentNullException("message");
            if (callback == null) throw new ArgumentNullException("callback");
            // Registering the same callback twice adds two entries, and both are returned.
            if (!_map.ContainsKey(message)) _map[message] = new List<WeakAction>();
            _map[message].Add(new WeakAction(callback));
        }
        internal List<Action<object>> GetActions(object message)
        {
            if (message == null) throw new ArgumentNullException("message");
            // An unknown message yields null rather than an empty list.
            if (!_map.ContainsKey(message)) return null;
            var actions = _map[message];
            var result = new List<Action<object>>();
            // Walks backward so RemoveAt does not shift entries not yet visited. Callbacks A, B
            // and C registered in that order come back as C, B, A.
            for (int i = actions.Count - 1; i > -1; --i)
            {
                var weakAction = actions[i];
                if (!weakAction.IsAlive) { actions.RemoveAt(i); continue; }
                // CreateAction can return null, and that null is added to the result.
                result.Add(weakAction.CreateAction());
            }
            RemoveMessageIfNecessary(actions, message);
            return result;
        }
        private void RemoveMessageIfNecessary(List<WeakAction> weakActions, object message)
        {
            if (weakActions.Count == 0) _map.Remove(message);
        }
    }

    class WeakAction : WeakReference
    {
        readonly MethodInfo _method;
        /// <summary>
        /// Only Target is held weakly. A static-method callback has a null Target, so it counts as
        /// not alive and is dropped by GetActions.
        /// </summary>
        internal WeakAction(Action<object> action) : base(action.Target) { _method = action.Method; }
        internal Action<object> CreateAction()
        {
            if (!IsAlive) return null;
            // Binds by method name on the current target. Any failure gives null instead of an
            // exception.
            try { return Delegate.CreateDelegate(typeof(Action<object>), Target, _method.Name) as Action<object>; }
            catch { return null; }
        }
    }
}
