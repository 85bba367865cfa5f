// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
    static int s_ids;
    internal readonly int m_id = ++s_ids;
    internal bool m_destroyed;
    string m_name = "";
    public virtual string name { get => m_name; set => m_name = value; }
    public int GetInstanceID() => m_id;

    static bool Dead(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !Dead(o);
    public override bool Equals(object o) => o is Object u ? this == u : o == null && Dead(this);
    public override int GetHashCode() => m_id;
    public override string ToString() => Dead(this) ? "null" : name + " (" + GetType().FullName + ")";

    public static Object Instantiate(Object original) => Engine.Clone(original, null, true, null, default);
    public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, true, null, default);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, default);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
        (T)Engine.Clone(original, parent, worldPositionStays, null, default);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
        (T)Engine.Clone(original, null, true, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
        (T)Engine.Clone(original, parent, true, position, rotation);
    public static void Destroy(Object obj) => Engine.Destroy(obj, 0);
    public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
    public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? (target as Component)?.gameObject;
        if (go == null) return;
        if (go.transform.parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
        else go.m_keep = true;
    }
    public static T FindObjectOfType<T>() where T : Object { foreach (var o in Engine.SceneObjects(typeof(T))) return (T)o; return null; }
    public static T[] FindObjectsOfType<T>() where T : Object => Engine.SceneObjects(typeof(T)).ConvertAll(o => (T)o).ToArray();
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    /// <summary>
    /// The new instance gets no Awake or OnEnable message in this stub, while Unity sends both when
    /// it creates a ScriptableObject.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> m_components = new();
    internal Transform m_transform;
    internal bool m_activeSelf = true, m_asset, m_keep, m_dying;
    /// <summary>
    /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for any
    /// other value.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string can be set as a tag in this stub, while Unity throws when a tag is set that is
    /// not defined in the project's tag list.
    /// </summary>
    public string tag { get; set; } = "Untagged";

    public GameObject() : this("New Game Object") { }
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        m_asset = Engine.s_assetDepth > 0;
        m_transform = new Transform { m_go = this };
        m_components.Add(m_transform);
        Engine.AddRoot(this);
        foreach (var t in components) AddComponent(t);
    }
    public Transform transform => m_transform;
    public GameObject gameObject => this;
    public bool activeSelf => m_activeSelf;
    public bool activeInHierarchy => m_activeSelf && !m_destroyed && (m_transform.m_parent == null || m_transform.m_parent.m_go.activeInHierarchy);
    public void SetActive(bool value) => Engine.SetActive(this, value);
    public bool CompareTag(string t) => tag == t;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type) => Engine.AddComponent(this, type);
    public Component GetComponent(Type type)
    {
        foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
        return null;
    }
    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public T[] GetComponents<T>() { var l = new List<T>(); Collect(this, l, true, false); return l.ToArray(); }
    public T GetComponentInChildren<T>(bool includeInactive = false) { var a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(this, l, includeInactive, true); return l.ToArray(); }
    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        for (var t = m_transform; t != null; t = t.m_parent)
            if (includeInactive || t.m_go.activeInHierarchy) { var c = t.m_go.GetComponent(typeof(T)); if (c != null) return (T)(object)c; }
        return default;
    }
    static void Collect<T>(GameObject go, List<T> into, bool includeInactive, bool deep)
    {
        if (!includeInactive && !go.activeInHierarchy) return;
        foreach (var c in go.m_components) if (!c.m_destroyed && c is T t) into.Add(t);
        if (deep) foreach (var ch in go.m_transform.m_children) Collect(ch.m_go, into, includeInactive, true);
    }
}

public class Component : Object
{
    internal GameObject m_go;
    public GameObject gameObject => m_go;
    public Transform transform => m_go?.m_transform;
    public override string name { get => m_go?.name; set => m_go.name = value; }
    public string tag { get => m_go.tag; set => m_go.tag = value; }
    public bool CompareTag(string t) => m_go.tag == t;
    public Component GetComponent(Type type) => m_go.GetComponent(type);
    public T GetComponent<T>() => m_go.GetComponent<T>();
    public T[] GetComponents<T>() => m_go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => m_go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => m_go.GetComponentInParent<T>(includeInactive);
}

public class Behaviour : Component
{
    [SerializeField] bool m_Enabled = true;
    public bool enabled
    {
        get => m_Enabled;
        set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour b) Engine.EnabledChanged(b); }
    }
    public bool isActiveAndEnabled => m_Enabled && m_go != null && m_go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool m_awoken, m_running, m_started, m_queued;
    internal long m_seq;
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
    public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.m_root == routine);
    public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);
    public void Invoke(string methodName, float time) => Engine.s_invokes.Add(new Engine.PendingInvoke { b = this, name = methodName, due = Time.s_time + time });
    public void CancelInvoke() => Engine.s_invokes.RemoveAll(i => i.b == (object)this);
    public void CancelInvoke(string methodName) => Engine.s_invokes.RemoveAll(i => i.b == (object)this && i.name == methodName);
    public bool IsInvoking() => Engine.s_invokes.Exists(i => i.b == (object)this);
    public bool IsInvoking(string methodName) => Engine.s_invokes.Exists(i => i.b == (object)this && i.name == methodName);
}

public enum Space { World, Self }

public class Transform : Component, IEnumerable
{
    internal Vector3 m_lp, m_ls = Vector3.one;
    internal Quaternion m_lr = Quaternion.identity;
    internal Transform m_parent;
    internal List<Transform> m_children = new();

    public Vector3 localPosition { get => m_lp; set => m_lp = value; }
    public Quaternion localRotation { get => m_lr; set => m_lr = Quaternion.Normalize(value); }
    public Vector3 localScale { get => m_ls; set => m_ls = value; }
    public Vector3 position
    {
        get => m_parent == null ? m_lp : m_parent.TransformPoint(m_lp);
        set => m_lp = m_parent == null ? value : m_parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => m_parent == null ? m_lr : m_parent.rotation * m_lr;
        set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => m_lr.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => m_parent == null ? m_ls : Vector3.Scale(m_parent.lossyScale, m_ls);
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;
    public Transform parent { get => m_parent; set => SetParent(value, true); }
    public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
    public int childCount => m_children.Count;
    public Transform GetChild(int index) => m_children[index];
    public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == null) p = null;
        if (ReferenceEquals(p, m_parent)) return;
        if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a GameObject a child of itself or of its own children."); return; }
        bool was = m_go.activeInHierarchy;
        Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
        if (m_parent != null) m_parent.m_children.Remove(this); else Engine.s_roots.Remove(m_go);
        m_parent = p;
        if (p != null) p.m_children.Add(this); else Engine.AddRoot(m_go);
        if (worldPositionStays)
        {
            position = wp; rotation = wr;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            m_ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
        }
        Engine.ActiveChanged(m_go, was);
    }
    static float Div(float a, float b) => b == 0 ? 0 : a / b;
    public int GetSiblingIndex() => m_parent != null ? m_parent.m_children.IndexOf(this) : Engine.s_roots.IndexOf(m_go);
    public void SetSiblingIndex(int index)
    {
        if (m_parent == null) { var r = Engine.s_roots; if (r.Remove(m_go)) r.Insert(Mathf.Clamp(index, 0, r.Count), m_go); return; }
        var l = m_parent.m_children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this);
    }
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    public Transform Find(string n)
    {
        var t = this;
        foreach (var part in n.Split('/'))
        {
            var next = t.m_children.Find(c => c.m_go.name == part);
            if (next == null) return null;
            t = next;
        }
        return t;
    }
    public Vector3 TransformPoint(Vector3 p)
    {
        var v = m_lp + m_lr * Vector3.Scale(m_ls, p);
        return m_parent == null ? v : m_parent.TransformPoint(v);
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        var v = Quaternion.Inverse(m_lr) * ((m_parent == null ? p : m_parent.InverseTransformPoint(p)) - m_lp);
        return new Vector3(Div(v.x, m_ls.x), Div(v.y, m_ls.y), Div(v.z, m_ls.z));
    }
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
        position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
    {
        if (relativeTo == Space.Self) localRotation = m_lr * Quaternion.Euler(eulers);
        else rotation = Quaternion.Euler(eulers) * rotation;
    }
    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
        var d = worldPosition - position;
        if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
    }
    public void LookAt(Transform target) => LookAt(target.position);
}

public sealed class RectTransform : Transform
{
    [field: SerializeField] public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    /// <summary>
    /// Here this is just the local x and y, with no anchors or pivot taken into account, while
    /// Unity measures anchoredPosition from the anchor reference point.
    /// </summary>
    public Vector2 anchoredPosition { get => new Vector2(m_lp.x, m_lp.y); set => m_lp = new Vector3(value.x, value.y, m_lp.z); }
}

public class YieldInstruction { }
public sealed class WaitForSeconds : YieldInstruction { internal readonly float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
public sealed class WaitForEndOfFrame : YieldInstruction { }
public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public void Reset() { }
}
public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour m_owner;
    internal IEnumerator m_root;
    internal readonly Stack<IEnumerator> m_stack = new();
    internal bool m_done;
    internal object m_wait;
    internal int m_waitFrame;
    internal double m_waitUntil;
}

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0, m_Type1, m_Type2;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
    public RequireComponent(Type t0, Type t1, Type t2) { m_Type0 = t0; m_Type1 = t1; m_Type2 = t2; }
}
/// <summary>
/// These attributes drop their constructor arguments in this stub, while Unity's versions keep them
/// in public readonly fields (header, min and max, tooltip, height, minLines and maxLines).
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }
public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
/// <summary>Stand-in extra: marks a static, parameterless method that builds the asset Resources.Load(path) returns.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ResourceAssetAttribute : Attribute { public string Path { get; } public ResourceAssetAttribute(string path) { Path = path; } }
