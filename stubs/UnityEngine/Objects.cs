/*
 * Stand-in for the Unity engine: Object with Unity's null rule, GameObject, components, Transform,
 * MonoBehaviour with coroutines, ScriptableObject and the inspector attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; }

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o != null;

    public static void Destroy(Object obj) => Host.Destroy(obj);
    public static void DontDestroyOnLoad(Object obj) => ((obj as Component)?.gameObject ?? (GameObject)obj).persistent = true;
    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    public static Object FindObjectOfType(Type type) => Host.components.Find(c => !c.destroyed && type.IsInstanceOfType(c));
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Host.Instantiate(original, null, position, rotation);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Instantiate(original, parent, null, null);
}

public sealed class GameObject : Object
{
    public string tag = "Untagged";
    internal List<Component> components = new List<Component>();
    internal bool prefab, persistent;
    public Transform transform { get; private set; }

    // A RectTransform among the components takes the place of the Transform, as in Unity.
    public GameObject(string name = "GameObject", params Type[] types)
    {
        this.name = name;
        Host.objects.Add(this);
        // Types other than RectTransform in the list add no component in this stub, whereas Unity
        // adds a component for each type given.
        transform = (Transform)AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        Component c = (Component)Activator.CreateInstance(type);
        c.gameObject = this;
        components.Add(c);
        if (!prefab)
            Host.Added(c);
        return c;
    }

    public T GetComponent<T>()
    {
        foreach (Component c in components)
            if (!c.destroyed && c is T t)
                return t;
        return default;
    }

    public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            T c = t.gameObject.GetComponent<T>();
            if (c != null)
                return c;
        }
        return default;
    }

    /// <summary>
    /// A tag that is not defined just gives false here, unlike Unity, which reports an error for
    /// it.
    /// </summary>
    public bool CompareTag(string tag) => this.tag == tag;
    /// <summary>
    /// The name is matched as a whole string here, while Unity reads slashes in the name as a path
    /// through the hierarchy.
    /// </summary>
    public static GameObject Find(string name) => Host.objects.Find(o => !o.destroyed && o.name == name);
    /// <summary>
    /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
    /// </summary>
    public static GameObject FindWithTag(string tag) => Host.objects.Find(o => !o.destroyed && o.tag == tag);
}

public class Component : Object
{
    internal bool awoken, started;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    public bool CompareTag(string tag) => gameObject.CompareTag(tag);
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine co = new Coroutine { owner = this };
        co.stack.Push(routine);
        Host.coroutines.Add(co);
        co.Advance();
        return co;
    }

    public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Host.Method(GetType(), methodName).Invoke(this, null));

    public void StopAllCoroutines()
    {
        foreach (Coroutine co in Host.coroutines)
            if (co.owner == this)
                co.done = true;
    }
}

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal bool done;
    internal int resumeFrame;
    internal float resumeTime;

    // Runs to the next yield: null waits a frame, WaitForSeconds engine seconds, and a yielded
    // IEnumerator runs nested.
    internal void Advance()
    {
        while (stack.Count > 0 && !done)
        {
            IEnumerator top = stack.Peek();
            if (!top.MoveNext())
            {
                stack.Pop();
                continue;
            }
            if (top.Current is IEnumerator nested)
            {
                stack.Push(nested);
                continue;
            }
            // Any other yielded value, a Coroutine from StartCoroutine included, waits only one
            // frame here, while Unity waits for a yielded Coroutine to finish.
            resumeFrame = Host.frame + 1;
            resumeTime = top.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            return;
        }
        done = true;
    }
}

public class Transform : Component, IEnumerable
{
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;
    [NonSerialized] Transform parentTransform;
    [NonSerialized] internal List<Transform> children = new List<Transform>();

    public Transform parent { get => parentTransform; set => SetParent(value); }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
        return parent == null ? q : parent.TransformPoint(q);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 q = Quaternion.Inverse(localRotation) * ((parent == null ? p : parent.InverseTransformPoint(p)) - localPosition);
        return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
    }

    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        Vector3 pos = position;
        Quaternion rot = rotation;
        parentTransform?.children.Remove(this);
        parentTransform = p;
        p?.children.Add(this);
        // Only position and rotation are kept on reparenting and localScale stays as it was, while
        // Unity also changes the local scale so that the world scale stays the same.
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
        }
    }

    public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
}

public class RectTransform : Transform { }

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
}

public class PropertyAttribute : Attribute { }
public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
public class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float height) { } }
public class HideInInspector : Attribute { }
public class CreateAssetMenuAttribute : Attribute { public string menuName; }
