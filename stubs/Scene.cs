// Stand-in for Unity's scene objects and its frame loop, written from what the scripts in src/ call.
// Unity itself can't run here: SceneHost plays the host's part (a scene, frames, input, recorded draws).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class DrawCall
{
    public string kind;
    public Mesh mesh;
    public Material material;
    public Matrix4x4[] matrices;
    public int count;
    public ComputeBuffer args;
    public MaterialPropertyBlock properties;
}

public static class SceneHost
{
    public static List<GameObject> scene = new List<GameObject>();
    public static List<DrawCall> draws = new List<DrawCall>();
    public static List<Vector3[]> segments = new List<Vector3[]>();
    public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
    public static Vector3 mousePosition;
    public static bool supportsInstancing = true;
    internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

    // An empty scene, nothing pressed, cursor free, a device with instancing
    public static void Reset()
    {
        scene.Clear();
        behaviours.Clear();
        draws.Clear();
        segments.Clear();
        keys.Clear();
        mousePosition = Vector3.zero;
        supportsInstancing = true;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    // One frame with these keys down: Awake, then Start, then Update, as Unity runs a loaded scene
    public static void Frame(params KeyCode[] pressed)
    {
        keys = new HashSet<KeyCode>(pressed);
        draws.Clear();
        segments.Clear();
        foreach (MonoBehaviour b in behaviours.ToArray())
            if (Runs(b, false) && !b.awoken) { b.awoken = true; Call(b, "Awake"); }
        foreach (MonoBehaviour b in behaviours.ToArray())
            if (Runs(b, true) && !b.started) { b.started = true; Call(b, "Start"); }
        foreach (MonoBehaviour b in behaviours.ToArray())
            if (Runs(b, true) && b.started) Call(b, "Update");
    }

    static bool Runs(MonoBehaviour b, bool needsEnabled) =>
        !b.destroyed && b.gameObject.activeInHierarchy && (b.enabled || !needsEnabled) && (b.awoken || !needsEnabled);

    static void Call(MonoBehaviour b, string message) =>
        b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)
            ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
}

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Removes at once, unlike Unity, which destroys objects only at the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (GameObject child in SceneHost.scene.Where(g => g.transform.IsUnder(go.transform)).ToArray())
                {
                    child.destroyed = true;
                    child.components.ForEach(c => c.destroyed = true);
                    SceneHost.scene.Remove(child);
                }
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        public static T FindObjectOfType<T>() where T : Object =>
            SceneHost.scene.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

        public static T Instantiate<T>(T original) where T : Object
        {
            T copy = (T)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            if (copy is Mesh mesh) mesh.uvs = (Vector4[][])mesh.uvs.Clone();
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // This object and its descendants, in creation order
        public T[] GetComponentsInChildren<T>() =>
            SceneHost.scene.Where(g => g.transform.IsUnder(transform)).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        public Transform transform;
        internal List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            SceneHost.scene.Add(this);
        }

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag, unlike Unity, which also runs OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            // Awake waits for the next Frame here, unlike Unity, which runs it inside AddComponent
            // on an active object.
            if (component is MonoBehaviour b) SceneHost.behaviours.Add(b);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
    }

    public class Transform : Component
    {
        /// <summary>
        /// This is a plain field, so setting it keeps the local values, unlike Unity, where
        /// assigning parent keeps the world position.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        internal bool IsUnder(Transform ancestor) => this == ancestor || (parent != null && parent.IsUnder(ancestor));

        Quaternion rotation => parent == null ? LocalRotation : parent.rotation * LocalRotation;
        Quaternion LocalRotation => Quaternion.Euler(localEulerAngles.x, localEulerAngles.y, localEulerAngles.z);

        public Matrix4x4 localToWorldMatrix =>
            (parent == null ? Matrix4x4.identity : parent.localToWorldMatrix) * Matrix4x4.TRS(localPosition, LocalRotation, localScale);

        public Vector3 position => TransformPoint(Vector3.zero);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint3x4(point);
        public Vector3 InverseTransformPoint(Vector3 point) => localToWorldMatrix.inverse.MultiplyPoint3x4(point);

        // Directions turn with the rotation only, as Unity's do
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
    }
}
