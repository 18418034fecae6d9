/*
 * Actions are serializable through ISerializable and expose a name and an execute operation.
 */
#region USING NAMESPACES

using System;
using System.Runtime.Serialization;

#endregion

namespace GarsaNex.RestoreMechanism
{
    public interface IActions : ISerializable
    {
        String GetActionName();
        void ExecuteAction();
    }
}
