// Stand-in for the Unity engine (UnityEngine): a plain physics — colliders as world-space axis-aligned boxes (spheres for
// SphereCollider), raycasts, overlap queries, trigger enter/exit, and a CharacterController standing on the ground plane y = 0.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
    public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    public Transform transform { get { var r = rigidbody; return r != null ? r.transform : collider != null ? collider.transform : null; } }
}

/// <summary>
/// Rigidbody here only stores isKinematic and velocity, and nothing moves the body, unlike Unity,
/// which moves a non-kinematic body each physics step by its velocity and gravity.
/// </summary>
public class Rigidbody : Component
{
    [field: SerializeField] public bool isKinematic { get; set; }
    [field: SerializeField] public Vector3 velocity { get; set; }
}

public class Collision
{
    public Collider collider;
    public GameObject gameObject => collider?.gameObject;
    public Transform transform => collider?.transform;
    public Rigidbody rigidbody => collider?.attachedRigidbody;
}

public class ControllerColliderHit
{
    public CharacterController controller;
    public Collider collider;
    public Vector3 point, normal, moveDirection;
    public float moveLength;
    public GameObject gameObject => collider?.gameObject;
    public Transform transform => collider?.transform;
    public Rigidbody rigidbody => collider?.attachedRigidbody;
}

public abstract class Collider : Component
{
    [SerializeField] bool m_Enabled = true;
    [SerializeField] bool m_IsTrigger;
    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
    public Rigidbody attachedRigidbody
    {
        get
        {
            for (var t = transform; t != null; t = t.m_parent) { var r = t.m_go.GetComponent<Rigidbody>(); if (r != null) return r; }
            return null;
        }
    }
    internal abstract Bounds LocalBox { get; }
    /// <summary>World-space axis-aligned box around the collider.</summary>
    public virtual Bounds bounds
    {
        get
        {
            Bounds local = LocalBox; var tr = transform;
            var w = new Bounds(tr.TransformPoint(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                w.Encapsulate(tr.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
            return w;
        }
    }
    /// <summary>
    /// Tests the ray against the world-space axis-aligned box from bounds, so a rotated box is hit
    /// on its enclosing box. Unity tests the collider's own oriented shape.
    /// </summary>
    public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        Bounds b = bounds; Vector3 o = ray.origin, d = ray.direction, lo = b.min, hi = b.max;
        if (b.Contains(o)) return false;
        float tmin = 0, tmax = maxDistance; int axis = -1;
        for (int i = 0; i < 3; i++)
        {
            float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
            float l = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, h = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
            if (Math.Abs(di) < 1e-9f) { if (oi < l || oi > h) return false; continue; }
            float t1 = (l - oi) / di, t2 = (h - oi) / di;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > tmin) { tmin = t1; axis = i; }
            tmax = Math.Min(tmax, t2);
            if (tmin > tmax) return false;
        }
        if (axis < 0) return false;
        var n = Vector3.zero;
        float s = (axis == 0 ? d.x : axis == 1 ? d.y : d.z) > 0 ? -1 : 1;
        if (axis == 0) n.x = s; else if (axis == 1) n.y = s; else n.z = s;
        hitInfo = new RaycastHit { point = ray.GetPoint(tmin), normal = n, distance = tmin, collider = this };
        return true;
    }
}

public class BoxCollider : Collider
{
    [field: SerializeField] public Vector3 center { get; set; }
    [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
    internal override Bounds LocalBox => new Bounds(center, size);
}

public class SphereCollider : Collider
{
    [field: SerializeField] public Vector3 center { get; set; }
    [field: SerializeField] public float radius { get; set; } = 0.5f;
    internal override Bounds LocalBox => new Bounds(center, Vector3.one * (radius * 2));
    internal float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
    public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (WorldRadius * 2));
    public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        Vector3 c = transform.TransformPoint(center), m = ray.origin - c;
        float r = WorldRadius, b = Vector3.Dot(m, ray.direction), q = m.sqrMagnitude - r * r;
        if (q <= 0 || b > 0 || b * b - q < 0) return false;
        float t = -b - (float)Math.Sqrt(b * b - q);
        if (t > maxDistance) return false;
        var p = ray.GetPoint(t);
        hitInfo = new RaycastHit { point = p, normal = (p - c).normalized, distance = t, collider = this };
        return true;
    }
}

public class CharacterController : Collider
{
    public float radius = 0.5f, height = 2f, stepOffset = 0.3f, slopeLimit = 45f, skinWidth = 0.08f;
    public Vector3 center;
    float m_fall;
    bool m_warned;
    public bool isGrounded { get; private set; }
    public Vector3 velocity { get; private set; }
    public CollisionFlags collisionFlags { get; private set; }
    internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2));

    /// <summary>Moves by motion; the bottom stops on the ground plane y = 0. Then sends OnControllerColliderHit
    /// for each solid collider of another object that the controller touches.</summary>
    public CollisionFlags Move(Vector3 motion)
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            if (!m_warned) { m_warned = true; Debug.LogError("CharacterController.Move called on inactive controller"); }
            return CollisionFlags.None;
        }
        var tr = transform;
        // Motion is stopped only by the ground plane y = 0. Other colliders never block it, and
        // stepOffset and slopeLimit are ignored, unlike Unity, where Move slides along and stops
        // at solid colliders.
        Vector3 from = tr.position, to = from + motion;
        float bottom = bounds.min.y - from.y;
        if (to.y + bottom < 0) to.y = -bottom;
        tr.position = to;
        isGrounded = to.y + bottom <= 1e-3f;
        collisionFlags = isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        velocity = Time.deltaTime > 0 ? (to - from) / Time.deltaTime : Vector3.zero;
        var mine = bounds;
        mine.extents += Vector3.one * skinWidth;
        // OnControllerColliderHit is sent for every solid collider whose box overlaps the
        // skin-widened box after the move, even when the motion points away from it. Unity sends
        // it only for colliders touched during the move.
        foreach (var c in Physics.Active())
        {
            if (c.isTrigger || c.gameObject == gameObject || !c.bounds.Intersects(mine)) continue;
            var p = c.bounds.ClosestPoint(mine.center);
            var hit = new ControllerColliderHit { controller = this, collider = c, point = p, normal = (mine.center - p).normalized, moveDirection = motion.normalized, moveLength = motion.magnitude };
            foreach (var mb in GetComponents<MonoBehaviour>()) Engine.Send(mb, "OnControllerColliderHit", hit);
        }
        return collisionFlags;
    }
    public bool SimpleMove(Vector3 speed)
    {
        float dt = Time.deltaTime;
        m_fall = (isGrounded ? 0 : m_fall) + Physics.gravity.y * dt;
        Move(new Vector3(speed.x * dt, m_fall * dt, speed.z * dt));
        if (isGrounded) m_fall = 0;
        return isGrounded;
    }
}

public static class Physics
{
    public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
    public static bool queriesHitTriggers = true;
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    internal static readonly Dictionary<(int, int), (Collider, Collider)> s_pairs = new();

    internal static List<Collider> Active() => Engine.SceneObjects(typeof(Collider)).ConvertAll(o => (Collider)o).FindAll(c => c.enabled);

    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
        Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
        Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
    public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Raycast(ray, out _, maxDistance, layerMask);
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
    {
        hitInfo = default;
        bool any = false;
        foreach (var c in Active())
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && !queriesHitTriggers) continue;
            if (c.Raycast(ray, out var h, maxDistance)) { hitInfo = h; maxDistance = h.distance; any = true; }
        }
        return any;
    }
    /// <summary>
    /// Non-sphere colliders are tested by their axis-aligned bounds, and trigger colliders are
    /// always included whatever queriesHitTriggers says. Unity tests the real shapes, and by
    /// default it skips triggers when queriesHitTriggers is false.
    /// </summary>
    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
        Active().FindAll(c => (layerMask & (1 << c.gameObject.layer)) != 0 && (c is SphereCollider s
            ? Vector3.Distance(s.bounds.center, position) <= radius + s.WorldRadius
            : Vector3.Distance(c.bounds.ClosestPoint(position), position) <= radius)).ToArray();

    static bool HasBody(Collider c) => c.attachedRigidbody != null || c.GetComponentInParent<CharacterController>(true) != null;

    /// <summary>
    /// Only OnTriggerEnter and OnTriggerExit are sent. OnTriggerStay never is, unlike Unity, which
    /// sends it each physics step while the pair overlaps.
    /// </summary>
    internal static void UpdateTriggers()
    {
        var all = Active();
        var now = new Dictionary<(int, int), (Collider, Collider)>();
        foreach (var t in all)
            if (t.isTrigger)
                foreach (var c in all)
                {
                    if (c.gameObject == t.gameObject) continue;
                    var key = t.m_id < c.m_id ? (t.m_id, c.m_id) : (c.m_id, t.m_id);
                    if (now.ContainsKey(key)) continue;
                    var body = t.attachedRigidbody;
                    if (body != null && ReferenceEquals(body, c.attachedRigidbody) || !HasBody(t) && !HasBody(c)) continue;
                    if (t.bounds.Intersects(c.bounds)) now[key] = (t, c);
                }
        var exits = new List<(Collider, Collider)>();
        var enters = new List<(Collider, Collider)>();
        foreach (var kv in s_pairs) if (!now.ContainsKey(kv.Key)) exits.Add(kv.Value);
        foreach (var kv in now) if (!s_pairs.ContainsKey(kv.Key)) enters.Add(kv.Value);
        s_pairs.Clear();
        foreach (var kv in now) s_pairs[kv.Key] = kv.Value;
        foreach (var (a, b) in exits) { Deliver(a, "OnTriggerExit", b); Deliver(b, "OnTriggerExit", a); }
        foreach (var (a, b) in enters) { Deliver(a, "OnTriggerEnter", b); Deliver(b, "OnTriggerEnter", a); }
    }
    internal static void ColliderGone(Collider col)
    {
        foreach (var kv in new List<KeyValuePair<(int, int), (Collider, Collider)>>(s_pairs))
        {
            var (a, b) = kv.Value;
            if (!ReferenceEquals(a, col) && !ReferenceEquals(b, col)) continue;
            s_pairs.Remove(kv.Key);
            var other = ReferenceEquals(a, col) ? b : a;
            if (!other.gameObject.m_dying) Deliver(other, "OnTriggerExit", col);
        }
    }
    static void Deliver(Collider self, string message, Collider other)
    {
        if (self == null) return;
        var targets = new List<GameObject> { self.gameObject };
        var body = self.attachedRigidbody;
        if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
        foreach (var go in targets)
            if (Engine.InScene(go) && go.activeInHierarchy)
                foreach (var mb in go.GetComponents<MonoBehaviour>()) Engine.Send(mb, message, other);
    }
}
