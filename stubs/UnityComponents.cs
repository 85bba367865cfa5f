// Stand-in for the Unity engine (UnityEngine): renderers, camera, lights, materials, animator, audio and particle
// systems. Nothing is drawn or played: each stores what is set and answers from it.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Sprite : Object { }
public class Shader : Object
{
    static readonly Dictionary<string, int> s_ids = new();
    public static int PropertyToID(string name) { if (!s_ids.TryGetValue(name, out var id)) s_ids[name] = id = s_ids.Count + 1; return id; }
}
public class Material : Object
{
    readonly Dictionary<int, float> m_floats = new();
    readonly Dictionary<int, Color> m_colors = new();
    public Shader shader { get; set; }
    public Material(Shader shader) { this.shader = shader; color = Color.white; }
    public Material(Material source)
    {
        shader = source.shader; name = source.name;
        foreach (var kv in source.m_floats) m_floats[kv.Key] = kv.Value;
        foreach (var kv in source.m_colors) m_colors[kv.Key] = kv.Value;
    }
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public void SetFloat(string name, float value) => m_floats[Shader.PropertyToID(name)] = value;
    public void SetFloat(int nameID, float value) => m_floats[nameID] = value;
    public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
    public float GetFloat(int nameID) => m_floats.TryGetValue(nameID, out var v) ? v : 0;
    public void SetColor(string name, Color value) => m_colors[Shader.PropertyToID(name)] = value;
    public Color GetColor(string name) => m_colors.TryGetValue(Shader.PropertyToID(name), out var v) ? v : default;
}

public class Renderer : Component
{
    [SerializeField] bool m_Enabled = true;
    [SerializeField] Material m_Material;
    Material m_instance;
    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    /// <summary>
    /// Here visibility is just enabled plus active in the hierarchy, unlike Unity, where isVisible
    /// is true only while some camera renders the object.
    /// </summary>
    public bool isVisible => m_Enabled && gameObject.activeInHierarchy;
    public Material sharedMaterial { get => m_Material; set { m_Material = value; m_instance = null; } }
    /// <summary>Like Unity: the first read makes this renderer its own copy of the shared material.</summary>
    public Material material
    {
        get { if (m_instance == null) m_Material = m_instance = m_Material != null ? new Material(m_Material) : new Material((Shader)null); return m_instance; }
        set => m_Material = m_instance = value;
    }
}
public class MeshRenderer : Renderer { }
public class SkinnedMeshRenderer : Renderer { [field: SerializeField] public bool updateWhenOffscreen { get; set; } }
public class LineRenderer : Renderer
{
    [SerializeField] Vector3[] m_Positions = { Vector3.zero, new Vector3(0, 0, 1) };
    [field: SerializeField] public float startWidth { get; set; } = 1;
    [field: SerializeField] public float endWidth { get; set; } = 1;
    [field: SerializeField] public float widthMultiplier { get; set; } = 1;
    [field: SerializeField] public bool useWorldSpace { get; set; } = true;
    public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
    public void SetPosition(int index, Vector3 position)
    {
        if (index < 0 || index >= m_Positions.Length) Debug.LogError("LineRenderer.SetPosition index out of bounds!");
        else m_Positions[index] = position;
    }
    public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;
}

/// <summary>
/// Camera.main here falls back to the first enabled camera when none is tagged MainCamera, unlike
/// Unity, which gives null in that case.
/// </summary>
public class Camera : Behaviour
{
    [field: SerializeField] public float fieldOfView { get; set; } = 60;
    [field: SerializeField] public bool orthographic { get; set; }
    [field: SerializeField] public float orthographicSize { get; set; } = 5;
    [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
    [field: SerializeField] public float farClipPlane { get; set; } = 1000;
    [field: SerializeField] public int cullingMask { get; set; } = -1;
    [field: SerializeField] public float depth { get; set; }
    /// <summary>The first enabled camera tagged "MainCamera" on an active object, else the first enabled camera.</summary>
    public static Camera main { get { var all = allCameras; return Array.Find(all, c => c.CompareTag("MainCamera")) ?? (all.Length > 0 ? all[0] : null); } }
    public static Camera[] allCameras => Engine.SceneObjects(typeof(Camera)).ConvertAll(o => (Camera)o).FindAll(c => c.enabled).ToArray();
    public static int allCamerasCount => allCameras.Length;
}
public class Projector : Behaviour { }

public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
public class Animator : Behaviour
{
    readonly Dictionary<string, float> m_floats = new();
    readonly Dictionary<string, int> m_ints = new();
    readonly Dictionary<string, bool> m_bools = new();
    readonly Dictionary<int, float> m_layers = new();
    [field: SerializeField] public AnimatorCullingMode cullingMode { get; set; }
    [field: SerializeField] public float speed { get; set; } = 1;
    public void SetInteger(string name, int value) => m_ints[name] = value;
    public int GetInteger(string name) => m_ints.TryGetValue(name, out var v) ? v : 0;
    public void SetFloat(string name, float value) => m_floats[name] = value;
    public float GetFloat(string name) => m_floats.TryGetValue(name, out var v) ? v : 0;
    public void SetBool(string name, bool value) => m_bools[name] = value;
    public bool GetBool(string name) => m_bools.TryGetValue(name, out var v) && v;
    /// <summary>
    /// A trigger stays true until ResetTrigger is called, unlike Unity, where a transition that
    /// uses the trigger clears it. Triggers share the bool table, so GetBool on the same name reads
    /// them.
    /// </summary>
    public void SetTrigger(string name) => m_bools[name] = true;
    public void ResetTrigger(string name) => m_bools[name] = false;
    public void SetLayerWeight(int layerIndex, float weight) => m_layers[layerIndex] = weight;
    public float GetLayerWeight(int layerIndex) => m_layers.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1 : 0;
}

public class AudioClip : Object
{
    int m_samples, m_frequency = 44100;
    public float length => m_frequency > 0 ? (float)m_samples / m_frequency : 0;
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new AudioClip { name = name, m_samples = lengthSamples, m_frequency = frequency };
}
public class AudioSource : Behaviour
{
    double m_start;
    bool m_playing;
    [field: SerializeField] public AudioClip clip { get; set; }
    [field: SerializeField] public bool loop { get; set; }
    [SerializeField] float m_Volume = 1;
    public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
    /// <summary>True from Play until Stop, or until the clip's length has passed when not looping.</summary>
    public bool isPlaying => m_playing && clip != null && isActiveAndEnabled && (loop || Time.s_time - m_start < clip.length);
    public void Play() { if (clip == null) return; m_playing = true; m_start = Time.s_time; }
    public void Stop() => m_playing = false;
    public void PlayOneShot(AudioClip clip, float volumeScale = 1) { if (clip == null) Debug.LogWarning("PlayOneShot was called with a null AudioClip."); }
}

public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
public class ParticleSystem : Component
{
    [SerializeField] float m_Duration = 5;
    [SerializeField] bool m_Loop = true, m_Emission = true, m_Velocity;
    [SerializeField] MinMaxCurve m_StartSpeed = 5, m_StartLifetime = 5, m_Rate = 10, m_VelX, m_VelY, m_VelZ;
    [SerializeField] Burst[] m_Bursts = new Burst[0];
    bool m_playing;
    int m_count;
    public bool isPlaying => m_playing;
    public int particleCount => m_count;
    public void Play(bool withChildren = true) { m_playing = true; if (withChildren) foreach (var p in Children()) p.m_playing = true; }
    public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
    {
        foreach (var p in withChildren ? Children() : new List<ParticleSystem>()) p.Stop(false, stopBehavior);
        m_playing = false;
        if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_count = 0;
    }
    /// <summary>
    /// Only Emit raises the count. In this stub, Play and the emission rate add nothing and
    /// particles never expire, unlike Unity, where a playing system emits by its rate and bursts
    /// and each particle dies after its lifetime. Only Stop with StopEmittingAndClear brings
    /// particleCount back to 0.
    /// </summary>
    public void Emit(int count) => m_count += Math.Max(0, count);
    List<ParticleSystem> Children() { var l = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>(true)); l.RemoveAll(p => ReferenceEquals(p, this)); return l; }
    [Obsolete] public float emissionRate { get => m_Rate.constant; set => m_Rate = value; }
    [Obsolete] public bool enableEmission { get => m_Emission; set => m_Emission = value; }
    public MainModule main => new MainModule(this);
    public EmissionModule emission => new EmissionModule(this);
    public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

    public struct MinMaxCurve
    {
        public ParticleSystemCurveMode mode;
        public float constantMin, constantMax;
        public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = 0; constantMax = constant; }
        public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
        public float constant { get => constantMax; set => constantMax = value; }
        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }
    public struct Burst
    {
        public float time, repeatInterval;
        public int cycleCount;
        public MinMaxCurve count;
        public Burst(float time, short count) { this.time = time; this.count = count; cycleCount = 1; repeatInterval = 0.01f; }
        public Burst(float time, short minCount, short maxCount) : this(time, 0) { count = new MinMaxCurve(minCount, maxCount); }
        public short minCount { get => (short)count.constantMin; set => count.constantMin = value; }
        public short maxCount { get => (short)count.constantMax; set => count.constantMax = value; }
    }
    public struct MainModule
    {
        readonly ParticleSystem m_ps;
        internal MainModule(ParticleSystem ps) { m_ps = ps; }
        public float duration { get => m_ps.m_Duration; set => m_ps.m_Duration = value; }
        public bool loop { get => m_ps.m_Loop; set => m_ps.m_Loop = value; }
        public MinMaxCurve startSpeed { get => m_ps.m_StartSpeed; set => m_ps.m_StartSpeed = value; }
        public MinMaxCurve startLifetime { get => m_ps.m_StartLifetime; set => m_ps.m_StartLifetime = value; }
        public float startLifetimeMultiplier { get => m_ps.m_StartLifetime.constant; set => m_ps.m_StartLifetime.constant = value; }
    }
    public struct EmissionModule
    {
        readonly ParticleSystem m_ps;
        internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
        public bool enabled { get => m_ps.m_Emission; set => m_ps.m_Emission = value; }
        public MinMaxCurve rateOverTime { get => m_ps.m_Rate; set => m_ps.m_Rate = value; }
        public float rateOverTimeMultiplier { get => m_ps.m_Rate.constant; set => m_ps.m_Rate.constant = value; }
        public int burstCount { get => m_ps.m_Bursts.Length; set => Array.Resize(ref m_ps.m_Bursts, Math.Max(0, value)); }
        public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, m_ps.m_Bursts.Length); Array.Copy(m_ps.m_Bursts, bursts, n); return n; }
        public void SetBursts(Burst[] bursts) => m_ps.m_Bursts = (Burst[])bursts.Clone();
    }
    public struct VelocityOverLifetimeModule
    {
        readonly ParticleSystem m_ps;
        internal VelocityOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
        public bool enabled { get => m_ps.m_Velocity; set => m_ps.m_Velocity = value; }
        public MinMaxCurve x { get => m_ps.m_VelX; set => m_ps.m_VelX = value; }
        public MinMaxCurve y { get => m_ps.m_VelY; set => m_ps.m_VelY = value; }
        public MinMaxCurve z { get => m_ps.m_VelZ; set => m_ps.m_VelZ = value; }
    }
}
