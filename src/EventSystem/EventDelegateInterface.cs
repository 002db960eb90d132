/*
 * Declares the event-system callback delegates, an interface that exposes a second GUID holder,
 * and two enums. ListenerAction, with Keep and Remove, is what a ProcessEventDelegate returns, and
 * OpportunityEventType lists opportunity outcomes.
 */
using System;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.EventSystem
{
    public delegate void OnCompletion();

    public delegate ListenerAction ProcessEventDelegate(Event e);

    public delegate void Void_Delegate_GameObject(GameObject obj);

    /// <summary>
    /// Is itself an IHasGuid&lt;T&gt; and also hands out another IHasGuid&lt;T&gt; through
    /// HasGuidObject; T must be a value type that implements IConvertible.
    /// </summary>
    public interface IHasIHasGuid<T> : Sims3.Gameplay.Utilities.IHasGuid<T> where T : struct, IConvertible
    {
        Sims3.Gameplay.Utilities.IHasGuid<T> HasGuidObject { get; }
    }

    public enum ListenerAction
    {
        // Fields
        Keep = 0,
        Remove = 1
    }

    public enum OpportunityEventType
    {
        // Fields
        Accepted = 0,
        Rejected = 1,
        Completed = 2,
        CanceledByGame = 3,
        CanceledByPlayer = 4,
        Failed = 5,
        Lost = 6
    }
}
