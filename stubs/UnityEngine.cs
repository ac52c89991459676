// Stand-in for UnityEngine: only the members that the mod calls and the host's part needs.
// Not Unity: a plain tree of GameObjects and components, so that the mod's code can run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public virtual string name { get; set; }

    public static GameObject Instantiate(GameObject original, Transform parent = null)
    {
        var clone = Copy(original, parent);
        clone.name += "(Clone)";
        return clone;
    }

    // Unity calls OnDestroy on what is destroyed.
    public static void Destroy(Object obj)
    {
        // Removal and OnDestroy happen at once here, and a GameObject's children are left alone.
        // Unity instead destroys at the end of the frame and takes the children with it.
        foreach (var component in obj is GameObject gameObject ? gameObject.components.ToArray() : new[] { (Component)obj })
        {
            component.gameObject.components.Remove(component);
            Component.Call(component, "OnDestroy");
        }
    }

    // The tree is copied, and each component's settings with it: a serializable class of the
    // game's is copied, references to Unity objects (meshes, prefabs) are shared.
    private static GameObject Copy(GameObject original, Transform parent)
    {
        var copy = new GameObject(original.name);
        copy.SetActive(original.activeSelf);
        copy.transform.SetParent(parent, false);
        copy.transform.localPosition = original.transform.localPosition;
        copy.transform.localRotation = original.transform.localRotation;
        copy.transform.localScale = original.transform.localScale;

        foreach (var component in original.components.Where(component => !(component is Transform)))
        {
            var added = (Component)Activator.CreateInstance(component.GetType());

            for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(component);
                    var own = value != null && value.GetType().IsClass && value.GetType().IsSerializable && value.GetType().Assembly != typeof(object).Assembly;
                    field.SetValue(added, own ? typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null) : value);
                }
            }

            copy.Add(added);
        }

        foreach (var child in original.transform.children.ToArray())
        {
            Copy(child.gameObject, copy.transform);
        }

        return copy;
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        Add(new Transform());
    }

    public Transform transform => (Transform)components[0];

    public bool activeSelf { get; private set; } = true;

    public void SetActive(bool value)
    {
        activeSelf = value;
    }

    public T AddComponent<T>() where T : Component, new()
    {
        return (T)Add(new T());
    }

    // Unity calls Awake on a component that is added.
    internal Component Add(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        // Awake runs at once even if the GameObject is inactive, unlike Unity, which waits until
        // the object becomes active.
        Component.Call(component, "Awake");
        return component;
    }

    // Calls the named method on every component of this GameObject, as Unity does with Update, OnGUI.
    public void SendMessage(string methodName)
    {
        foreach (var component in components.ToArray())
        {
            Component.Call(component, methodName);
        }
    }

    public T GetComponent<T>()
    {
        return components.OfType<T>().FirstOrDefault();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        if (!activeSelf && !includeInactive)
        {
            return new T[0];
        }

        return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>()
    {
        return gameObject.GetComponent<T>();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        return gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        return gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    internal static void Call(Component component, string methodName)
    {
        component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
    }
}

public class Behaviour : Component
{
}

public class MonoBehaviour : Behaviour
{
}

// Positions ignore the parents' rotation and scale: the mod reads and sets those of roots only.
public class Transform : Component
{
    internal readonly List<Transform> children = new();

    public Vector3 localPosition { get; set; }

    public Quaternion localRotation { get; set; } = Quaternion.identity;

    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get; private set; }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public Vector3 forward => localRotation * new Vector3(0f, 0f, 1f);

    public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

    /// <summary>
    /// worldPositionStays is ignored and the local values are kept. Unity, given true, adjusts them
    /// so the world position stays the same.
    /// </summary>
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }

    // A path of child names, "a/b".
    public Transform Find(string path)
    {
        var node = this;

        foreach (var part in path.Split('/'))
        {
            node = node?.children.FirstOrDefault(child => child.name == part);
        }

        return node;
    }
}

public struct Vector3
{
    public float x;

    public float y;

    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero => new(0f, 0f, 0f);

    public static Vector3 one => new(1f, 1f, 1f);

    public static Vector3 up => new(0f, 1f, 0f);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    public float x;

    public float y;

    public float z;

    public float w;

    public static Quaternion identity => new() { w = 1f };

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var t = new Vector3(2f * (q.y * v.z - q.z * v.y), 2f * (q.z * v.x - q.x * v.z), 2f * (q.x * v.y - q.y * v.x));
        return v + t * q.w + new Vector3(q.y * t.z - q.z * t.y, q.z * t.x - q.x * t.z, q.x * t.y - q.y * t.x);
    }
}

public static class Mathf
{
    public const float PI = (float)Math.PI;

    public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);

    public static float Round(float f) => (float)Math.Round(f);

    public static float Max(params float[] values) => values.Max();

    public static float Abs(float f) => Math.Abs(f);

    public static float Cos(float f) => (float)Math.Cos(f);

    public static float Sin(float f) => (float)Math.Sin(f);

    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
}

public struct Bounds
{
    public Vector3 extents;
}

public class Mesh : Object
{
    public Vector3[] vertices { get; set; } = new Vector3[0];

    public Vector3[] normals { get; set; }

    public int[] triangles { get; set; }

    public Bounds bounds { get; set; }

    /// <summary>
    /// Extents are measured from the origin, not from the vertices' centre as in Unity. A mesh off
    /// the origin therefore gets larger extents, and no centre is set.
    /// </summary>
    public void RecalculateBounds()
    {
        var extents = Vector3.zero;

        foreach (var vertex in vertices)
        {
            extents = new Vector3(Math.Max(extents.x, Math.Abs(vertex.x)), Math.Max(extents.y, Math.Abs(vertex.y)), Math.Max(extents.z, Math.Abs(vertex.z)));
        }

        bounds = new Bounds { extents = extents };
    }
}

public class Material : Object
{
}

public class MeshFilter : Component
{
    public Mesh sharedMesh;
}

public class MeshRenderer : Component
{
    public Material[] sharedMaterials;
}

public struct Color
{
    public float r;

    public float g;

    public float b;

    public float a;

    public static Color white => new() { r = 1f, g = 1f, b = 1f, a = 1f };
}

public struct Rect
{
    /// <summary>
    /// The arguments are dropped, unlike Unity's Rect, which stores them.
    /// </summary>
    public Rect(float x, float y, float width, float height)
    {
    }
}

public class GUIStyleState
{
    public Color textColor;
}

public class GUIStyle
{
    public GUIStyle()
    {
    }

    /// <summary>
    /// Only fontSize is copied, unlike Unity, which copies the whole style, text colour included.
    /// </summary>
    public GUIStyle(GUIStyle other)
    {
        fontSize = other.fontSize;
    }

    public int fontSize;

    public GUIStyleState normal = new();
}

public class GUISkin
{
    public GUIStyle label = new();
}

// The host prints what is drawn.
public static class GUI
{
    public static GUISkin skin { get; } = new();

    public static void Label(Rect position, string text, GUIStyle style)
    {
        Console.WriteLine($"[GUI] {text}");
    }
}

public static class Screen
{
    public static int width { get; set; } = 1920;

    public static int height { get; set; } = 1080;
}

public static class Time
{
    public static float deltaTime { get; set; }
}

public enum KeyCode
{
    E,
    Q,
    LeftShift,
    RightShift,
    LeftControl,
    RightControl
}
