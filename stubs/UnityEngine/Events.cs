/*
 * Stand-in for the Unity engine: events and listeners.
 */
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

// A listener removed while the event runs does not break the run.
public class UnityEvent
{
    List<UnityAction> listeners = new List<UnityAction>();
    public void AddListener(UnityAction call) => listeners.Add(call);
    public void RemoveListener(UnityAction call) => listeners.Remove(call);

    public void Invoke()
    {
        foreach (UnityAction call in listeners.ToArray())
            call();
    }
}
