// Stand-in for the Unity engine: the members the mod calls, plus the clock and key press the host
// drives. Plain, but its transform maths is real: a parent moves, turns and scales its children.
using System;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> Live = new();
        private static int _ids;
        private readonly int _id = ++_ids;
        protected Object() => Live.Add(this);
        public virtual string name { get; set; } = "";
        public int GetInstanceID() => _id;
        /// <summary>
        /// Returns every live object of the type, inactive or disabled ones included, whereas
        /// Unity's call leaves inactive objects out.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().ToArray();

        /// <summary>
        /// Takes effect at once, detaching the object and dropping it and everything under it from
        /// the live list; Unity only destroys an object at the end of the current frame.
        /// </summary>
        public static void Destroy(GameObject g)
        {
            g.transform.SetParent(null, false);
            foreach (var c in g.GetComponentsInChildren<Component>(true)) Live.RemoveAll(o => o == c || o == c.gameObject);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _parts = new();
        public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); }
        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            _parts.Add(c);
            return c;
        }

        /// <summary>
        /// includeInactive is ignored, as nothing here can be inactive; Unity skips inactive
        /// children when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            _parts.OfType<T>().Concat(transform.Children.SelectMany(t => t.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new();
        private Transform? _parent;
        public Vector3 localPosition;
        public Quaternion localRotation = new(0, 0, 0, 1);
        public Vector3 localScale = new(1, 1, 1);
        public int childCount => Children.Count;
        public Transform GetChild(int i) => Children[i];

        // local values are kept: worldPositionStays false, the only form called
        public void SetParent(Transform? parent, bool worldPositionStays)
        {
            _parent?.Children.Remove(this);
            _parent = parent;
            parent?.Children.Add(this);
        }

        public Vector3 position
        {
            get => TransformPoint(default);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            var r = localRotation;
            var v = new Quaternion(-r.x, -r.y, -r.z, r.w) * ((_parent == null ? world : _parent.InverseTransformPoint(world)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = Array.Empty<Material>();
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public Material? sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials[0] = value!; }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class MeshFilter : Component { public Mesh? sharedMesh; }
    public sealed class Mesh : Object { public Vector3[] vertices = Array.Empty<Vector3>(); public int[] triangles = Array.Empty<int>(); }
    public sealed class BoxCollider : Component { public Vector3 size; }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, float> _values = new();
        public Color color;
        public int renderQueue = 2000;
        public void SetFloat(string key, float v) => _values[key] = v;
        public void SetInt(string key, int v) => _values[key] = v;
        public float GetFloat(string key) => _values.GetValueOrDefault(key);
        /// <summary>
        /// Both do nothing here, while in Unity they set the shader's override tag and turn on a
        /// shader keyword.
        /// </summary>
        public void SetOverrideTag(string tag, string value) { }
        public void EnableKeyword(string keyword) { }
    }

    public enum LightType { Point }
    public enum LightShadows { None }

    public sealed class Light : Behaviour
    {
        public LightType type;
        public float range, intensity;
        public Color color;
        public LightShadows shadows;
    }

    public struct RaycastHit { }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        // yaw, pitch, roll: turned about Z first, then X, then Y, as the engine does
        public static Quaternion Euler(Vector3 e)
        {
            var q = N.Quaternion.CreateFromYawPitchRoll(e.y * Mathf.Deg2Rad, e.x * Mathf.Deg2Rad, e.z * Mathf.Deg2Rad);
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), new N.Quaternion(q.x, q.y, q.z, q.w));
            return new Vector3(r.X, r.Y, r.Z);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f, Rad2Deg = 180f / MathF.PI;
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static int Clamp(int v, int min, int max) => Math.Clamp(v, min, max);
    }

    // the host moves the clock on
    public static class Time { public static float unscaledTime; }

    public enum KeyCode { None, E }

    // the host holds a key down for a frame by setting Pressed
    public static class Input
    {
        public static KeyCode Pressed;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == Pressed;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }
}
