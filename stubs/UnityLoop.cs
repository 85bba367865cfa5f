// Stand-in for the Unity engine (UnityEngine): the frame loop, message dispatch, coroutines, Invoke, Destroy,
// scene loading, Instantiate's deep copy, and the scene-editor helper used by the host program and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine;

/// <summary>Stand-in extra: the host's part of Unity (frames, scenes, assets).</summary>
public static class Engine
{
    public static float FrameStep = 1f / 30f;
    /// <summary>Exceptions thrown by messages, coroutines and Invokes (Unity logs them and goes on); cleared by Reset.</summary>
    public static readonly List<Exception> Exceptions = new();
    internal sealed class PendingInvoke { public MonoBehaviour b; public string name; public double due; }
    sealed class PendingDestroy { public Object o; public double due; }
    sealed class AssetScope : IDisposable { bool m_done; public void Dispose() { if (!m_done) { m_done = true; s_assetDepth--; } } }

    static readonly Dictionary<string, Action> s_scenes = new();
    internal static readonly List<GameObject> s_roots = new();
    static readonly List<MonoBehaviour> s_behaviours = new();
    static readonly List<Coroutine> s_coroutines = new();
    internal static readonly List<PendingInvoke> s_invokes = new();
    static readonly List<PendingDestroy> s_destroys = new();
    static readonly List<List<MonoBehaviour>> s_defer = new();
    static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new();
    internal static int s_assetDepth;
    static bool s_inFrame, s_loading;
    static string s_pendingLevel;
    static long s_seq;

    public static void RegisterScene(string name, Action builder) => s_scenes[name] = builder;
    /// <summary>GameObjects created inside the returned scope are assets (prefabs): not in the scene, no messages.</summary>
    public static IDisposable Assets() { s_assetDepth++; return new AssetScope(); }
    public static IEnumerable<GameObject> Roots => s_roots.ToArray();

    public static void Frame()
    {
        if (s_inFrame) throw new InvalidOperationException("Engine.Frame() called during a frame");
        s_inFrame = true;
        try
        {
            Time.Advance(FrameStep);
            Input.NextFrame();
            Physics.UpdateTriggers();
            for (int pass = 0; pass < 8; pass++)
            {
                var starting = s_behaviours.FindAll(b => !b.m_started && Live(b));
                if (starting.Count == 0) break;
                foreach (var b in starting) if (!b.m_started && Live(b)) { b.m_started = true; StartMessage(b); }
            }
            foreach (var b in s_behaviours.ToArray()) if (b.m_started && Live(b)) Send(b, "Update");
            foreach (var c in s_coroutines.ToArray()) if (!c.m_done && Ready(c)) Step(c);
            foreach (var i in s_invokes.ToArray())
            {
                if (i.due > Time.s_time + 1e-5 || !s_invokes.Remove(i) || i.b == null) continue;
                var m = FindMethod(i.b.GetType(), i.name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.b.GetType().Name + "." + i.name + " couldn't be called.");
                else Call(i.b, m, null);
            }
            foreach (var b in s_behaviours.ToArray()) if (b.m_started && Live(b)) Send(b, "LateUpdate");
            foreach (var c in s_coroutines.ToArray()) if (!c.m_done && c.m_wait is WaitForEndOfFrame) Step(c);
            for (int pass = 0; pass < 100; pass++)
            {
                var due = s_destroys.FindAll(d => d.due <= Time.s_time + 1e-5);
                if (due.Count == 0) break;
                s_destroys.RemoveAll(due.Contains);
                foreach (var d in due) DestroyNow(d.o);
            }
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
        }
        finally { s_inFrame = false; }
        if (s_pendingLevel != null) { var l = s_pendingLevel; s_pendingLevel = null; LoadLevel(l); }
    }

    public static void Run(float seconds, bool realTime = true)
    {
        int frames = seconds <= 0 ? 0 : Math.Max(1, (int)Math.Round(seconds / FrameStep));
        var clock = Stopwatch.StartNew();
        for (int i = 1; i <= frames; i++)
        {
            Frame();
            if (!realTime) continue;
            int ahead = (int)(i * FrameStep * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
    }

    public static void Reset()
    {
        s_pendingLevel = null;
        s_defer.Clear();
        s_inFrame = false;
        foreach (var go in s_roots.ToArray()) DestroyNow(go);
        s_roots.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear();
        Physics.s_pairs.Clear();
        Input.Clear();
        Time.Reset();
        Application.s_level = "";
        Exceptions.Clear();
    }

    internal static void LoadLevel(string name)
    {
        if (s_inFrame || s_loading) { s_pendingLevel = name; return; }
        if (!s_scenes.TryGetValue(name ?? "", out var builder))
        {
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return;
        }
        s_loading = true;
        try
        {
            foreach (var go in s_roots.ToArray()) if (!go.m_keep) DestroyNow(go);
            Application.s_level = name;
            BeginDefer();
            try { builder(); }
            catch (Exception e) { Report(e); }
            finally { EndDefer(); }
        }
        finally { s_loading = false; }
        if (s_pendingLevel != null) { var l = s_pendingLevel; s_pendingLevel = null; LoadLevel(l); }
    }

    // ---- messages ----
    static bool Live(MonoBehaviour b) => b.m_running && !b.m_destroyed && b.m_go.activeInHierarchy;
    internal static bool InScene(GameObject go) => !go.m_asset && !go.m_destroyed;

    static MethodInfo FindMethod(Type type, string name, int argc)
    {
        if (s_methods.TryGetValue((type, name, argc), out var found)) return found;
        for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition) { found = m; break; }
        return s_methods[(type, name, argc)] = found;
    }
    static object Call(MonoBehaviour b, MethodInfo m, object[] args)
    {
        try { return m.Invoke(b, args); }
        catch (TargetInvocationException e) { Report(e.InnerException); }
        catch (Exception e) { Report(e); }
        return null;
    }
    internal static void Send(MonoBehaviour b, string name, object arg = null)
    {
        var m = FindMethod(b.GetType(), name, arg == null ? 0 : 1);
        if (m != null) Call(b, m, arg == null ? null : new[] { arg });
    }
    internal static void Report(Exception e) { Exceptions.Add(e); Debug.LogException(e); }
    static void StartMessage(MonoBehaviour b)
    {
        var m = FindMethod(b.GetType(), "Start", 0);
        if (m != null && Call(b, m, null) is IEnumerator e) StartCoroutine(b, e);
    }

    // ---- lifecycle ----
    internal static void AddRoot(GameObject go) { if (InScene(go) && !s_roots.Contains(go)) s_roots.Add(go); }
    internal static void BeginDefer() => s_defer.Add(new List<MonoBehaviour>());
    internal static void EndDefer()
    {
        if (s_defer.Count == 0) return;
        var list = s_defer[s_defer.Count - 1];
        s_defer.RemoveAt(s_defer.Count - 1);
        if (s_defer.Count > 0) { s_defer[s_defer.Count - 1].AddRange(list); return; }
        list.Sort((a, b) => a.m_seq.CompareTo(b.m_seq));
        foreach (var b in list) { b.m_queued = false; if (InScene(b.m_go)) AwakeAndEnable(b); }
    }
    static void Wake(MonoBehaviour b)
    {
        if (s_defer.Count > 0 && !b.m_awoken) { if (!b.m_queued) { b.m_queued = true; s_defer[s_defer.Count - 1].Add(b); } }
        else AwakeAndEnable(b);
    }
    static void AwakeAndEnable(MonoBehaviour b)
    {
        if (b.m_destroyed || !b.m_go.activeInHierarchy) return;
        if (!b.m_awoken) { b.m_awoken = true; Send(b, "Awake"); }
        if (b.enabled && !b.m_running && !b.m_destroyed && b.m_go.activeInHierarchy) { b.m_running = true; Send(b, "OnEnable"); }
    }
    internal static Component AddComponent(GameObject go, Type t)
    {
        if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) { Debug.LogError("AddComponent: '" + t + "' is not a component type"); return null; }
        if (go.m_destroyed) return null;
        if (typeof(Transform).IsAssignableFrom(t)) return t == typeof(RectTransform) ? MakeRect(go) : go.transform;
        if (t.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(t) != null)
        {
            Debug.LogError("Can't add component '" + t.Name + "' to " + go.name + " because such a component is already added to the game object!");
            return null;
        }
        foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                if (req != null && !req.IsAbstract && go.GetComponent(req) == null) AddComponent(go, req);
        var c = (Component)Activator.CreateInstance(t, true);
        Attach(go, c);
        return c;
    }
    static void Attach(GameObject go, Component c)
    {
        c.m_go = go;
        go.m_components.Add(c);
        if (c is MonoBehaviour b && InScene(go))
        {
            b.m_seq = ++s_seq;
            s_behaviours.Add(b);
            if (go.activeInHierarchy) Wake(b);
        }
    }
    static RectTransform MakeRect(GameObject go)
    {
        if (go.m_transform is RectTransform rt) return rt;
        var old = go.m_transform;
        rt = new RectTransform { m_go = go, m_lp = old.m_lp, m_lr = old.m_lr, m_ls = old.m_ls, m_parent = old.m_parent, m_children = old.m_children };
        foreach (var ch in rt.m_children) ch.m_parent = rt;
        if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
        go.m_components[go.m_components.IndexOf(old)] = rt;
        go.m_transform = rt;
        old.m_destroyed = true;
        return rt;
    }
    internal static void SetActive(GameObject go, bool value)
    {
        if (go.m_activeSelf == value) return;
        bool was = go.activeInHierarchy;
        go.m_activeSelf = value;
        ActiveChanged(go, was);
    }
    internal static void ActiveChanged(GameObject go, bool was)
    {
        if (was == go.activeInHierarchy || !InScene(go)) return;
        if (was) Deactivate(go); else Activate(go);
    }
    static void Activate(GameObject go)
    {
        foreach (var c in go.m_components.ToArray()) if (c is MonoBehaviour b && go.activeInHierarchy) Wake(b);
        foreach (var ch in go.m_transform.m_children.ToArray()) if (ch.m_go.activeInHierarchy) Activate(ch.m_go);
    }
    static void Deactivate(GameObject go)
    {
        foreach (var c in go.m_components.ToArray())
            if (c is MonoBehaviour b)
            {
                StopCoroutines(b, x => true);
                if (b.m_running) { b.m_running = false; Send(b, "OnDisable"); }
            }
        foreach (var ch in go.m_transform.m_children.ToArray()) if (ch.m_go.m_activeSelf) Deactivate(ch.m_go);
    }
    internal static void EnabledChanged(MonoBehaviour b)
    {
        if (b.m_go == null || !InScene(b.m_go) || b.m_destroyed || !b.m_go.activeInHierarchy) return;
        if (b.enabled) Wake(b);
        else if (b.m_running) { b.m_running = false; Send(b, "OnDisable"); }
    }

    // ---- destruction ----
    internal static void Destroy(Object o, float t)
    {
        if (o == null) return;
        if (t <= 0 && !s_inFrame) DestroyNow(o);
        else s_destroys.Add(new PendingDestroy { o = o, due = Time.s_time + Math.Max(t, 0) });
    }
    internal static void DestroyNow(Object o)
    {
        if (o == null) return;
        if (o is GameObject go) DestroyTree(go, true);
        else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
        else if (o is Component c) { DestroyComponent(c); c.m_go.m_components.RemoveAll(x => ReferenceEquals(x, c)); }
        else o.m_destroyed = true;
    }
    static void DestroyComponent(Component c)
    {
        if (c is Collider col) Physics.ColliderGone(col);
        if (c is MonoBehaviour b)
        {
            if (b.m_running) { b.m_running = false; Send(b, "OnDisable"); }
            if (b.m_awoken && InScene(b.m_go)) Send(b, "OnDestroy");
            StopCoroutines(b, x => true);
            s_invokes.RemoveAll(i => i.b == (object)b);
        }
        c.m_destroyed = true;
    }
    static void DestroyTree(GameObject go, bool top)
    {
        if (go.m_destroyed || go.m_dying) return;
        go.m_dying = true;
        foreach (var c in go.m_components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
        foreach (var ch in go.m_transform.m_children.ToArray()) DestroyTree(ch.m_go, false);
        if (top) { if (go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform); else s_roots.Remove(go); }
        go.m_components.Clear();
        go.m_transform.m_destroyed = go.m_destroyed = true;
    }

    // ---- coroutines ----
    internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
    {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (b.m_destroyed || !InScene(b.m_go) || !b.m_go.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
            return null;
        }
        var c = new Coroutine { m_owner = b, m_root = routine };
        c.m_stack.Push(routine);
        s_coroutines.Add(c);
        Step(c);
        return c;
    }
    internal static void StopCoroutines(MonoBehaviour b, Predicate<Coroutine> which)
    {
        foreach (var c in s_coroutines) if (c.m_owner == (object)b && which(c)) c.m_done = true;
    }
    static bool Ready(Coroutine c)
    {
        if (c.m_wait is WaitForSeconds) return Time.frameCount > c.m_waitFrame && Time.s_time + 1e-5 >= c.m_waitUntil;
        if (c.m_wait is Coroutine other) return other.m_done;
        return !(c.m_wait is WaitForEndOfFrame) && Time.frameCount > c.m_waitFrame;
    }
    static void Step(Coroutine c)
    {
        while (!c.m_done)
        {
            var top = c.m_stack.Peek();
            bool moved;
            try { moved = top.MoveNext(); }
            catch (Exception e) { Report(e); c.m_done = true; return; }
            if (c.m_done) return;
            if (!moved) { c.m_stack.Pop(); if (c.m_stack.Count == 0) c.m_done = true; continue; }
            var y = top.Current;
            if (y is IEnumerator nested) { c.m_stack.Push(nested); continue; }
            c.m_wait = y;
            c.m_waitFrame = Time.frameCount;
            if (y is WaitForSeconds w) c.m_waitUntil = Time.s_time + w.m_seconds;
            return;
        }
    }

    // ---- scene queries ----
    internal static List<Object> SceneObjects(Type type, bool includeInactive = false)
    {
        var found = new List<Object>();
        void Walk(GameObject go)
        {
            if (!includeInactive && !go.m_activeSelf) return;
            if (type.IsInstanceOfType(go)) found.Add(go);
            foreach (var c in go.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) found.Add(c);
            foreach (var ch in go.m_transform.m_children) Walk(ch.m_go);
        }
        foreach (var r in s_roots) Walk(r);
        return found;
    }

    // ---- Instantiate ----
    internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion rot)
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        if (parent == null) parent = null;
        var src = original as GameObject ?? (original as Component)?.gameObject;
        if (src == null)
        {
            var copy = original is Material mat ? new Material(mat) : (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, null, 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        var map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
        BeginDefer();
        try
        {
            var root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var kv in new List<KeyValuePair<Object, Object>>(map))
                if (kv.Key is Component && (!(kv.Key is Transform) || kv.Key is RectTransform)) CopyFields(kv.Key, kv.Value, map, 0);
            Transform t = root.m_transform, st = src.m_transform;
            if (pos.HasValue) { t.SetParent(parent, false); t.position = pos.Value; t.rotation = rot; }
            else if (parent != null && !worldStays) t.SetParent(parent, false);
            else { t.position = st.position; t.rotation = st.rotation; t.SetParent(parent, true); }
            return original is GameObject ? root : map[original];
        }
        finally { EndDefer(); }
    }
    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var go = src.m_transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
        go.m_activeSelf = src.m_activeSelf; go.layer = src.layer; go.tag = src.tag;
        map[src] = go; map[src.m_transform] = go.m_transform;
        go.m_transform.m_lp = src.m_transform.m_lp; go.m_transform.m_lr = src.m_transform.m_lr; go.m_transform.m_ls = src.m_transform.m_ls;
        foreach (var c in src.m_components)
        {
            if (c is Transform || c.m_destroyed) continue;
            var n = (Component)Activator.CreateInstance(c.GetType(), true);
            map[c] = n;
            Attach(go, n);
        }
        foreach (var ch in src.m_transform.m_children) CloneTree(ch.m_go, map).m_transform.SetParent(go.m_transform, false);
        return go;
    }
    sealed class ReferenceComparer : IEqualityComparer<Object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();
        public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
        public int GetHashCode(Object o) => o.m_id;
    }
    internal static bool IsSerialized(FieldInfo f) =>
        (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType);
    static bool IsSerializable(Type t)
    {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
        // Arrays of arrays and lists of lists pass this check here, while Unity's serializer skips
        // such nested collections.
        if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
        if (t.Namespace != null && t.Namespace.StartsWith("System") || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
        return t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
    }
    static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
    {
        for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
    }
    static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
    {
        switch (v)
        {
            // A null field stays null in the copy here, while Unity's serializer gives a field of
            // a plain serializable class a new instance instead of null.
            case null: return null;
            case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
            case string _: return v;
            case Array a:
                var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return arr;
            case IList l:
                var list = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) list.Add(CopyValue(e, map, depth));
                return list;
        }
        var type = v.GetType();
        if (type.IsPrimitive || type.IsEnum || depth > 10 || type.IsValueType && type.Namespace != null && type.Namespace.StartsWith("UnityEngine")) return v;
        var copy = type.IsValueType ? v : Activator.CreateInstance(type, true);
        CopyFields(v, copy, map, depth + 1);
        return copy;
    }
}

/// <summary>Stand-in extra: the scene editor's part — builds components with their empty serialized fields filled.</summary>
public static class SceneEditor
{
    const int MaxDepth = 6;
    public static T Create<T>(string name, Transform parent = null) where T : Component
    {
        Engine.BeginDefer();
        try
        {
            if (parent == null) parent = null;
            var go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if (parent != null) go.m_transform.SetParent(parent, false);
            var c = go.GetComponent<T>() ?? go.AddComponent<T>();
            Fill(c, 0);
            return c;
        }
        finally { Engine.EndDefer(); }
    }
    public static T Fill<T>(T component) where T : Component
    {
        Engine.BeginDefer();
        try { Fill(component, 0); return component; }
        finally { Engine.EndDefer(); }
    }
    static bool IsEngineType(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
    static void Fill(Component c, int depth)
    {
        for (var t = c.GetType(); t != null && !IsEngineType(t); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!Engine.IsSerialized(f)) continue;
                var old = f.GetValue(c);
                if (old is Object o ? o != null : old != null) continue;
                Type ft = f.FieldType;
                object value = null;
                if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
                    value = Make(c, ft, f.Name.StartsWith("m_") ? f.Name.Substring(2) : f.Name, f.Name.IndexOf("pref", StringComparison.OrdinalIgnoreCase) >= 0, depth);
                else if (!typeof(Object).IsAssignableFrom(ft) && !ft.IsValueType && ft != typeof(string) && ft.GetConstructor(Type.EmptyTypes) != null)
                    value = Activator.CreateInstance(ft);
                if (value != null) f.SetValue(c, value);
            }
    }
    static object Make(Component owner, Type type, string name, bool prefab, int depth)
    {
        if (depth >= MaxDepth || type.IsAbstract) return null;
        if (!prefab && !typeof(Transform).IsAssignableFrom(type) && type != typeof(GameObject) && (!IsEngineType(type) || type == typeof(Camera)))
        {
            for (var t = owner.transform.m_parent; t != null; t = t.m_parent) { var up = t.m_go.GetComponent(type); if (up != null) return up; }
            var scene = owner.gameObject.m_asset ? owner.transform.root.GetComponentsInChildren<Component>(true) : Engine.SceneObjects(type, true).ToArray();
            foreach (var o in scene) if (type.IsInstanceOfType(o) && o != owner) return o;
        }
        using (prefab ? Engine.Assets() : null)
        {
            var go = owner.transform is RectTransform || type == typeof(RectTransform) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if (!prefab) go.m_transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return go;
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            var comp = go.AddComponent(type);
            if (comp != null) Fill(comp, depth + 1);
            return comp;
        }
    }
}
