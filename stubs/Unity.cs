// Stand-in for the Unity engine (plain: no renderer, physics or networking): the members Glacial Perforator, its Worm and the start use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static System.Reflection.BindingFlags;
using UnityEngine.Rendering;

namespace UnityEngine {
public class Object {
    public virtual string name { get; set; }
    internal bool destroyed;
    internal static readonly List<GameObject> scene = new();
    const BindingFlags Fields = Instance | Public | NonPublic | DeclaredOnly;
    public static implicit operator bool(Object o) => o is object && !o.destroyed;
    /// <summary>
    /// Destruction happens at once in this stub, unlike Unity's Destroy, which waits until after
    /// the current frame's update.
    /// </summary>
    public static void Destroy(Object o) => DestroyImmediate(o);
    public static void DestroyImmediate(Object o) {
        if (!o) return; o.destroyed = true;
        if (o is GameObject g) { scene.Remove(g); foreach (var t in g.transform.children.ToArray()) DestroyImmediate(t.gameObject); foreach (var c in g.components) { c.destroyed = true; c.Send("OnDestroy"); } }
        else if (o is Component c) { c.gameObject.components.Remove(c); c.Send("OnDestroy"); }
    }
    public static T[] FindObjectsOfType<T>() where T : Component => scene.SelectMany(g => g.components).OfType<T>().ToArray();
    // As Unity's: a copy whose arrays, lists and inner references are its own.
    public static T Instantiate<T>(T original) where T : Object {
        var map = new Dictionary<Object, Object>(); Collect(original, map);
        // Every field is copied, private and unserialized ones and dictionaries included, unlike
        // Unity's Instantiate, which copies only serialized fields.
        foreach (var copy in map.Values) for (var t = copy.GetType(); t != null; t = t.BaseType) foreach (var f in t.GetFields(Fields)) f.SetValue(copy, Copy(f.GetValue(copy), map));
        var root = (T)map[original]; root.name = original.name + "(Clone)";
        // No Awake or OnEnable is sent to the copy's components, unlike Unity, which sends them on
        // Instantiate for active objects.
        if (root is GameObject g) { g.transform.parent = null; g.Live(true); }
        return root;
    }
    static void Collect(Object o, Dictionary<Object, Object> map) {
        map[o] = (Object)o.MemberwiseClone();
        if (o is GameObject g) { foreach (var c in g.components) map[c] = (Object)c.MemberwiseClone(); foreach (var t in g.transform.children) Collect(t.gameObject, map); }
    }
    static object Copy(object v, Dictionary<Object, Object> map) {
        if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
        if (v is Array a) { a = (Array)a.Clone(); for (int i = 0; i < a.Length; i++) a.SetValue(Copy(a.GetValue(i), map), i); return a; }
        if (v is IList l && v.GetType().IsGenericType) { var n = (IList)Activator.CreateInstance(v.GetType()); foreach (var x in l) n.Add(Copy(x, map)); return n; }
        if (v is IDictionary d) { var n = (IDictionary)Activator.CreateInstance(v.GetType()); foreach (DictionaryEntry e in d) n[e.Key] = Copy(e.Value, map); return n; }
        if (v is ValueType && !v.GetType().IsEnum && v.GetType().Assembly == typeof(Object).Assembly) foreach (var f in v.GetType().GetFields(Fields)) f.SetValue(v, Copy(f.GetValue(v), map));
        return v;
    }
}
public sealed class GameObject : Object {
    internal List<Component> components = new();
    public int layer;
    public GameObject(string name = "GameObject") { this.name = name; AddComponent<Transform>(); scene.Add(this); }
    public Transform transform => (Transform)components[0];
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T AddComponent<T>() where T : Component, new() { var c = new T { gameObject = this }; components.Add(c); if (scene.Contains(this)) c.Send("Awake"); return c; }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(true))).ToArray();
    internal GameObject Live(bool live) { scene.Remove(this); if (live) scene.Add(this); foreach (var t in transform.children) t.gameObject.Live(live); return this; }
}
public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    /// <summary>
    /// Only Awake and OnDestroy are ever sent through here, so Start, OnEnable and Update never run
    /// in this stub, unlike Unity.
    /// </summary>
    internal void Send(string message) => GetType().GetMethod(message, Instance | Public | NonPublic)?.Invoke(this, null);
}
public class MonoBehaviour : Component { }
public sealed class Transform : Component {
    public Vector3 position, localScale = Vector3.one, forward = Vector3.forward;
    internal Transform parent; internal List<Transform> children = new();
    internal void Attach(GameObject child) { child.transform.parent = this; children.Add(child.transform); }
}
public class ScriptableObject : Object { public static T CreateInstance<T>() where T : ScriptableObject, new() => new T(); }

public struct Vector2(float x, float y) { public float x = x, y = y; }
public struct Vector3(float x, float y, float z) {
    public float x = x, y = y, z = z;
    public static Vector3 zero => default; public static Vector3 one => new(1, 1, 1); public static Vector3 up => new(0, 1, 0); public static Vector3 down => new(0, -1, 0); public static Vector3 forward => new(0, 0, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
    public float sqrMagnitude => x * x + y * y + z * z;
    public Vector3 normalized => sqrMagnitude > 1e-10f ? this * (1f / (float)Math.Sqrt(sqrMagnitude)) : zero;
    public static Vector3 ProjectOnPlane(Vector3 v, Vector3 n) => v - n * ((v.x * n.x + v.y * n.y + v.z * n.z) / n.sqrMagnitude);
}
public struct Quaternion { public static Quaternion identity => default; }
public struct Rect(float x, float y, float width, float height) { public float width = width, height = height; }
public struct Color32(byte r, byte g, byte b, byte a) { public byte r = r, g = g, b = b, a = a; }
public struct Color(float r, float g, float b, float a = 1f) {
    public float r = r, g = g, b = b, a = a;
    public static Color white => new(1, 1, 1);
    public static Color Lerp(Color x, Color y, float t) => new(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
    static byte Byte(float v) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
    public static implicit operator Color32(Color c) => new(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}
public static class Mathf {
    public static int Min(int a, int b) => Math.Min(a, b); public static float Min(float a, float b) => Math.Min(a, b);
    public static int Max(int a, int b) => Math.Max(a, b); public static float Max(float a, float b) => Math.Max(a, b);
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
}

public enum FilterMode { Point, Bilinear }
public enum TextureWrapMode { Repeat, Clamp }
public enum TextureFormat { RGBA32 = 4 }
public enum RenderTextureFormat { ARGB32 }
public enum RenderTextureReadWrite { Default, Linear, sRGB }
public class Texture : Object { public int width, height; public FilterMode filterMode; public TextureWrapMode wrapMode; internal Color32[] pixels; }
// No graphics device (SystemInfo says Null): GPU reads and writes do nothing.
public class Texture2D : Texture {
    public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true, bool linear = false) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
    public void ReadPixels(Rect source, int x, int y) { }
    public Color32[] GetPixels32() => (Color32[])pixels.Clone();
    public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
}
public class RenderTexture : Texture {
    public static RenderTexture active;
    public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new() { width = width, height = height };
    public static void ReleaseTemporary(RenderTexture texture) => Destroy(texture);
}
public static class Graphics { public static void Blit(Texture source, RenderTexture dest) { } }
/// <summary>
/// The device type is fixed at Null, as Unity reports when it runs without a graphics device.
/// </summary>
public static class SystemInfo { public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null; }
public class Sprite : Object {
    public Texture2D texture; public Rect rect; public Vector2 pivot; public float pixelsPerUnit;
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new() { texture = texture, rect = rect, pivot = new(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
}
public class Material : Object {
    readonly Dictionary<string, object> properties;
    public Material(Material source) { name = source.name; properties = new(source.properties); }
    internal Material(string name, Dictionary<string, object> properties) { this.name = name; this.properties = properties; }
    public bool HasProperty(string property) => properties.ContainsKey(property);
    T Get<T>(string property) => properties.TryGetValue(property, out var v) && v is T t ? t : default;
    public Texture GetTexture(string property) => Get<Texture>(property); public void SetTexture(string property, Texture value) => properties[property] = value;
    public Color GetColor(string property) => Get<Color>(property); public void SetColor(string property, Color value) => properties[property] = value;
    public float GetFloat(string property) => Get<float>(property); public void SetFloat(string property, float value) => properties[property] = value;
}
public class Renderer : Component { Material[] materials = new Material[0]; public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); } }
public class ParticleSystemRenderer : Renderer { }
public class Light : Component { public Color color; public float intensity, range; }

public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
public enum GradientMode { Blend, Fixed }
public struct GradientColorKey(Color color, float time) { public Color color = color; public float time = time; }
public struct GradientAlphaKey(float alpha, float time) { public float alpha = alpha, time = time; }
public class Gradient {
    GradientColorKey[] colors = new GradientColorKey[0]; GradientAlphaKey[] alphas = new GradientAlphaKey[0];
    public GradientMode mode;
    public GradientColorKey[] colorKeys { get => (GradientColorKey[])colors.Clone(); set => colors = (GradientColorKey[])value.Clone(); }
    public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])alphas.Clone(); set => alphas = (GradientAlphaKey[])value.Clone(); }
    public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
}
public class ParticleSystem : Component {
    internal MinMaxGradient[] colors = new MinMaxGradient[3]; internal bool[] on = { true, false, false };
    public Module main => new() { system = this, index = 0 };
    public Module colorBySpeed => new() { system = this, index = 1 };
    public Module colorOverLifetime => new() { system = this, index = 2 };
    // As Unity's modules: a struct that writes through to its system.
    public struct Module {
        internal ParticleSystem system; internal int index;
        public bool enabled { get => system.on[index]; set => system.on[index] = value; }
        public MinMaxGradient color { get => system.colors[index]; set => system.colors[index] = value; }
        public MinMaxGradient startColor { get => color; set => color = value; }
    }
    public struct MinMaxGradient {
        public ParticleSystemGradientMode mode; public Color color, colorMin, colorMax; public Gradient gradient, gradientMin, gradientMax;
        public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
        public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
        public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
        public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }
        public static implicit operator MinMaxGradient(Color color) => new(color);
        public static implicit operator MinMaxGradient(Gradient gradient) => new(gradient);
    }
}

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
public struct RaycastHit { public Vector3 point; }
public class BoxCollider : Component { public Vector3 center, size; }
public static class Physics {
    // Hits the top faces of the box colliders (the stages' ground) from above.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction query) {
        hit = default; var best = float.MaxValue;
        foreach (var box in Object.FindObjectsOfType<BoxCollider>()) {
            // The box's rotation and scale and the query argument are ignored, and hit carries
            // only point, unlike Unity, which also fills normal, distance and collider.
            var c = box.transform.position + box.center; var t = (c.y + box.size.y / 2f - origin.y) / direction.y; var p = origin + direction * t;
            if ((layerMask & 1 << box.gameObject.layer) == 0 || direction.y >= 0f || t > maxDistance || t >= best || Math.Abs(p.x - c.x) > box.size.x / 2f || Math.Abs(p.z - c.z) > box.size.z / 2f) continue;
            best = t; hit.point = p;
        }
        return best < float.MaxValue;
    }
}
public static class Debug { public static void Log(object message) => Console.WriteLine("[Info   : Unity Log] " + message); }
}

namespace UnityEngine.Rendering { public enum GraphicsDeviceType { Null = 4 } }

namespace UnityEngine.Rendering.PostProcessing {
public class PostProcessVolume : MonoBehaviour { public PostProcessProfile sharedProfile; }
public class PostProcessProfile : ScriptableObject { public List<PostProcessEffectSettings> settings = new(); public T AddSettings<T>() where T : PostProcessEffectSettings, new() { var s = new T(); settings.Add(s); return s; } }
public class PostProcessEffectSettings : ScriptableObject { public ParameterOverride<bool> enabled = new(); }
public sealed class ColorGrading : PostProcessEffectSettings { public ParameterOverride<Color> colorFilter = new(); public ParameterOverride<float> saturation = new(); }
public class ParameterOverride<T> { public T value; public bool overrideState; public void Override(T x) { overrideState = true; value = x; } }
}

namespace UnityEngine.AddressableAssets {
public class AssetReference { public AssetReference(string key) => RuntimeKey = key; public object RuntimeKey { get; } public bool RuntimeKeyIsValid() => RuntimeKey is string k && k.Length > 0; }
public struct AsyncOperationHandle<T> { internal T result; public T WaitForCompletion() => result; }
/// <summary>
/// The asset is looked up at once, so the handle is already complete, unlike Unity, which loads
/// asynchronously and blocks in WaitForCompletion until the load is done.
/// </summary>
public static class Addressables { public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => new() { result = RoR2.NativeContent.Get(key as string) is T t ? t : default }; }
}

namespace UnityEngine.Networking { public static class NetworkServer { public static bool active; } }
