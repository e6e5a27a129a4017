// Stand-in for the Unity engine (UnityEngine): objects, components, the hierarchy, lifecycle and frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    public readonly Type m_Type0;

    public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
}

public class Object
{
    private string _name;
    internal bool destroyed;

    public virtual string name { get => _name; set => _name = value; }
    public HideFlags hideFlags { get; set; }

    public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

    // A destroyed object equals null, as in the engine.
    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.destroyed;
        bool bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => name;

    /// <summary>
    /// Destroy acts at once here: OnDisable and OnDestroy run and the object equals null straight
    /// away, unlike Unity, which waits until after the current frame's Update loop.
    /// </summary>
    public static void Destroy(Object obj) => Engine.Destroy(obj);

    // Scenes are not modelled: every object already outlives them.
    public static void DontDestroyOnLoad(Object target) { }

    /// <summary>
    /// Live holds only components, so asking for GameObject gives an empty array here, unlike
    /// Unity, which returns the active game objects.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object
        => Engine.Live.OfType<T>().Where(c => c is not Component component || component.gameObject.activeInHierarchy).ToArray();

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    [SerializeField] private bool m_IsActive = true;

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = (Transform)Engine.Attach(this, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? typeof(RectTransform) : typeof(Transform));
        foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            AddComponent(type);
    }

    internal GameObject(string name, Type transformType)
    {
        this.name = name;
        transform = (Transform)Engine.Attach(this, transformType);
    }

    public Transform transform { get; }
    public bool activeInHierarchy => !destroyed && m_IsActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        m_IsActive = value;
        Engine.Sync(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            if (GetComponent(required.m_Type0) == null)
                AddComponent(required.m_Type0);
        }
        Component component = Engine.Attach(this, type);
        Engine.Sync(component);
        return component;
    }

    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public bool TryGetComponent<T>(out T component)
    {
        component = GetComponent<T>();
        return component != null;
    }

    /// <summary>
    /// Inactive parents are searched too, unlike Unity's GetComponentInParent without
    /// includeInactive, which skips components on inactive game objects.
    /// </summary>
    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            T found = t.gameObject.GetComponent<T>();
            if (found != null)
                return found;
        }
        return default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        Collect(this, includeInactive, found);
        return found.ToArray();
    }

    private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found)
    {
        if (!includeInactive && !gameObject.activeInHierarchy)
            return;
        found.AddRange(gameObject.components.OfType<T>());
        foreach (Transform child in gameObject.transform)
            Collect(child.gameObject, includeInactive, found);
    }
}

public class Component : Object
{
    internal GameObject owner;

    public GameObject gameObject => owner;
    public Transform transform => owner.transform;
    public override string name { get => owner.name; set => owner.name = value; }

    public T GetComponent<T>() => owner.GetComponent<T>();
    public T[] GetComponents<T>() => owner.GetComponents<T>();
    public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    [SerializeField] private bool m_Enabled = true;

    public bool enabled
    {
        get => m_Enabled;
        set
        {
            if (m_Enabled == value)
                return;
            m_Enabled = value;
            OnEnabledChanged();
            Engine.Sync(this);
        }
    }

    public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;

    private protected virtual void OnEnabledChanged() { }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken;
    internal bool onEnableCalled;
}

public class Transform : Component, IEnumerable
{
    internal Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();
    [SerializeField] private protected Vector3 m_LocalPosition;
    [SerializeField] private Vector3 m_LocalScale = Vector3.one;

    public Transform parent => parentTransform;
    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

    public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
    public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

    public Vector3 position
    {
        // World position uses only the parents' offsets and scales; rotation is not modelled,
        // unlike Unity's full transform matrix.
        get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
        set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
    }

    public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

    public Vector3 TransformVector(Vector3 vector) => Vector3.Scale(lossyScale, vector);

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        Vector3 scale = lossyScale;
        Vector3 offset = point - position;
        return new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
    }

    /// <summary>
    /// Only a direct child with exactly this name is found here, unlike Unity, which also takes a
    /// path such as "a/b" to reach deeper descendants.
    /// </summary>
    public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

    /// <summary>
    /// With worldPositionStays only the world position is kept; localScale is left as it was,
    /// unlike Unity, which also keeps world scale and rotation.
    /// </summary>
    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        Vector3 world = position;
        parentTransform?.children.Remove(this);
        parentTransform = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays)
            position = world;
        Engine.ParentChanged(this);
        Engine.Sync(gameObject);
    }
}

/// <summary>A transform with a rectangle: its position follows anchoredPosition inside the parent's rect.</summary>
public sealed class RectTransform : Transform
{
    [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
    [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
    [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
    [SerializeField] private Vector2 m_AnchoredPosition;
    [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);

    public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
    public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
    public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
    public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
    public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

    public Rect rect
    {
        get
        {
            Vector2 size = Size;
            return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }
    }

    public override Vector3 localPosition
    {
        get => parent is RectTransform ? (Vector3)(AnchorReference + anchoredPosition) + new Vector3(0f, 0f, m_LocalPosition.z) : m_LocalPosition;
        set
        {
            m_LocalPosition = value;
            if (parent is RectTransform)
                anchoredPosition = (Vector2)value - AnchorReference;
        }
    }

    /// <summary>Bottom left, top left, top right, bottom right, in world space.</summary>
    public void GetWorldCorners(Vector3[] corners)
    {
        Rect r = rect;
        var local = new[] { new Vector3(r.x, r.y), new Vector3(r.x, r.y + r.height), new Vector3(r.x + r.width, r.y + r.height), new Vector3(r.x + r.width, r.y) };
        for (int i = 0; i < 4; i++)
            corners[i] = position + TransformVector(local[i]);
    }

    private Vector2 Size
    {
        get
        {
            if (!(parent is RectTransform rectParent))
                return sizeDelta;
            Rect p = rectParent.rect;
            return new Vector2((anchorMax.x - anchorMin.x) * p.width + sizeDelta.x, (anchorMax.y - anchorMin.y) * p.height + sizeDelta.y);
        }
    }

    // The point in the parent's rect the anchors name, blended by the pivot when they are apart.
    private Vector2 AnchorReference
    {
        get
        {
            Rect p = ((RectTransform)parent).rect;
            float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
            float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
            return new Vector2(p.x + ax * p.width, p.y + ay * p.height);
        }
    }
}

public static class Time
{
    public static float time { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static int frameCount { get; internal set; }
}

public static class Screen
{
    public static int width { get; private set; } = 1920;
    public static int height { get; private set; } = 1080;

    /// <summary>
    /// The new size and the canvas re-layout apply at once here, unlike Unity, which switches
    /// resolution only after the current frame ends.
    /// </summary>
    public static void SetResolution(int width, int height, bool fullscreen)
    {
        Screen.width = width;
        Screen.height = height;
        foreach (Canvas canvas in Engine.Live.OfType<Canvas>())
            canvas.Layout();
    }
}

/// <summary>The stand-in's own player loop, driven by the host: one call is one frame.</summary>
public static class StandInEngine
{
    /// <summary>Advances the clock, runs Update then LateUpdate, then rebuilds dirty graphics.</summary>
    public static void StepFrame(float deltaTime)
    {
        Time.time += deltaTime;
        Time.unscaledTime += deltaTime;
        Time.frameCount++;
        // Start is never called here, unlike Unity, which calls it once before a behaviour's first
        // Update.
        foreach (string method in new[] { "Update", "LateUpdate" })
        {
            foreach (MonoBehaviour behaviour in Engine.Live.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour.destroyed && behaviour.onEnableCalled)
                    Engine.Call(behaviour, method);
            }
        }
        foreach (UI.Graphic graphic in Engine.Live.OfType<UI.Graphic>().ToArray())
            graphic.RebuildIfDirty();
    }
}

internal static class Engine
{
    internal static readonly List<Component> Live = new List<Component>();
    private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

    internal static Component Attach(GameObject gameObject, Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.owner = gameObject;
        gameObject.components.Add(component);
        Live.Add(component);
        return component;
    }

    /// <summary>Awake once when first active in the hierarchy, then OnEnable/OnDisable as activity changes.</summary>
    internal static void Sync(Component component)
    {
        if (component.destroyed || !(component is MonoBehaviour behaviour))
            return;
        if (!behaviour.awoken && behaviour.gameObject.activeInHierarchy)
        {
            behaviour.awoken = true;
            Call(behaviour, "Awake");
        }
        bool on = behaviour.awoken && !behaviour.destroyed && behaviour.isActiveAndEnabled;
        if (on != behaviour.onEnableCalled)
        {
            behaviour.onEnableCalled = on;
            Call(behaviour, on ? "OnEnable" : "OnDisable");
        }
    }

    internal static void Sync(GameObject gameObject)
    {
        foreach (Component component in gameObject.components.ToArray())
            Sync(component);
        foreach (Transform child in gameObject.transform)
            Sync(child.gameObject);
    }

    internal static void ParentChanged(Transform transform)
    {
        foreach (Component component in transform.gameObject.components.ToArray())
        {
            if (component is MonoBehaviour behaviour && behaviour.awoken)
                Call(behaviour, "OnTransformParentChanged");
        }
        foreach (Transform child in transform)
            ParentChanged(child);
    }

    /// <summary>Calls a lifecycle method found by name at any access level, as the engine does.</summary>
    internal static void Call(MonoBehaviour behaviour, string name)
    {
        Type type = behaviour.GetType();
        if (!Methods.TryGetValue((type, name), out MethodInfo method))
        {
            for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            Methods[(type, name)] = method;
        }
        try
        {
            method?.Invoke(behaviour, null);
        }
        catch (TargetInvocationException e)
        {
            // An exception from a lifecycle method reaches the caller here, unlike Unity, which
            // logs it and goes on.
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }

    internal static void Destroy(Object obj)
    {
        if (obj is null || obj.destroyed)
            return;
        if (obj is GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform)
                Destroy(child.gameObject);
            foreach (Component component in gameObject.components.Where(c => !(c is Transform)).ToArray())
                Destroy(component);
            gameObject.transform.parentTransform?.children.Remove(gameObject.transform);
            Live.Remove(gameObject.transform);
            gameObject.transform.destroyed = true;
        }
        else if (obj is Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = false;
                    Call(behaviour, "OnDisable");
                }
                if (behaviour.awoken)
                    Call(behaviour, "OnDestroy");
            }
            component.gameObject.components.Remove(component);
            Live.Remove(component);
        }
        obj.destroyed = true;
    }

    /// <summary>
    /// Copies a whole hierarchy: serialized fields (public or [SerializeField]) are copied, references into the
    /// copied hierarchy re-pointed at the copies; other state of a behaviour starts fresh.
    /// </summary>
    internal static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        var map = new Dictionary<Object, Object>();
        GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
        GameObject root = CloneTree(source, map);
        foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToArray())
            CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
        foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is GameObject).ToArray())
            CopyFields(pair.Key, pair.Value, typeof(GameObject), map);
        root.name = source.name + "(Clone)";
        root.transform.parentTransform = parent;
        parent?.children.Add(root.transform);
        Sync(root);
        return (T)map[original];
    }

    private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
    {
        var copy = new GameObject(source.name, source.transform.GetType());
        map[source] = copy;
        map[source.transform] = copy.transform;
        foreach (Component component in source.components.Where(c => !(c is Transform)))
            map[component] = Attach(copy, component.GetType());
        foreach (Transform child in source.transform)
        {
            GameObject childCopy = CloneTree(child.gameObject, map);
            childCopy.transform.parentTransform = copy.transform;
            copy.transform.children.Add(childCopy.transform);
        }
        return copy;
    }

    private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
    {
        for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !field.IsNotSerialized)
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
            }
        }
    }

    private static object CopyValue(object value, Dictionary<Object, Object> map)
    {
        switch (value)
        {
            case null:
                return null;
            case Object obj:
                return map.TryGetValue(obj, out Object copy) ? copy : obj;
            case Array array:
                var arrayCopy = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                    arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                return arrayCopy;
        }
        Type type = value.GetType();
        if (type.IsPrimitive || type.IsEnum || value is string || !(type.IsValueType || type.IsSerializable))
            return value;
        object copied = type.IsValueType ? value : Activator.CreateInstance(type, true);
        CopyFields(value, copied, type, map);
        return copied;
    }
}
