// A plain stand-in for the Unity engine: the members that the scripts in src/ call, and the few the example
// needs to play the host. No physics (a body moves only when code moves it) and no rotation (forward is +z).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public override string ToString() => $"({x:F2}, {y:F2})";
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 forward => new Vector3(0, 0, 1);
    public float magnitude => MathF.Sqrt(Dot(this, this));
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        Vector3 toTarget = target - current;
        float distance = toTarget.magnitude;
        return distance <= maxDistanceDelta ? target : current + toTarget * (maxDistanceDelta / distance);
    }
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion { }

public struct Ray
{
    public Vector3 origin, direction;
    public Vector3 GetPoint(float distance) => origin + direction * distance;
}

public struct Plane
{
    Vector3 normal;
    float distance;
    public Plane(Vector3 inNormal, Vector3 inPoint) => (normal, distance) = (inNormal * (1 / inNormal.magnitude), -Vector3.Dot(inNormal, inPoint) / inNormal.magnitude);
    public bool Raycast(Ray ray, out float enter)
    {
        float along = Vector3.Dot(ray.direction, normal);
        enter = along == 0 ? 0 : -(Vector3.Dot(ray.origin, normal) + distance) / along;
        return along != 0 && enter > 0;
    }
}

public class Object
{
    internal bool destroyed;
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    public static void Destroy(GameObject obj, float t) => Engine.Schedule(t, obj, () => obj.transform.Tree().ToList().ForEach(c => Engine.Kill(c.gameObject)));

    // Copies the whole object, with children and components; public fields that point inside it point at the copies.
    public static T Instantiate<T>(T original) where T : Component
    {
        Dictionary<Object, Object> copies = new();
        GameObject copy = Clone(original.gameObject, null, copies);
        // Only public instance fields are carried over and remapped. Unity's Instantiate also
        // copies private fields marked SerializeField, which here keep the defaults a fresh
        // component gets.
        foreach (var pair in copies.Where(p => p.Key is Component))
            foreach (FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), copies));
        // The copy's root is always made active, even from an inactive original. Unity's
        // Instantiate keeps the original's active state, so there an inactive prefab gives an
        // inactive copy.
        copy.SetActive(true);
        return (T)copies[original];
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component
    {
        T copy = Instantiate(original);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy;
    }

    static GameObject Clone(GameObject original, Transform parent, Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(original.name);
        copy.SetActive(original.activeSelf);
        copy.transform.SetParent(parent);
        copies[original] = copy;
        copies[original.transform] = copy.transform;
        foreach (Component component in original.components.Skip(1))
            copies[component] = copy.AddComponent(component.GetType());
        original.transform.children.ForEach(child => Clone(child.gameObject, copy.transform, copies));
        return copy;
    }

    static object Remap(object value, Dictionary<Object, Object> copies)
    {
        if (value is Object original)
            return copies.TryGetValue(original, out Object copy) ? copy : original;
        if (value is not IList list)
            return value;
        var copied = (IList)Activator.CreateInstance(list.GetType());
        foreach (object item in list)
            copied.Add(Remap(item, copies));
        return copied;
    }
}

public class GameObject : Object
{
    public string name;
    internal readonly List<Component> components = new();
    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    /// <summary>
    /// Only the flag changes here. Unity also sends OnEnable or OnDisable to the object's enabled
    /// scripts when this changes whether they are active.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type componentType)
    {
        var component = (Component)Activator.CreateInstance(componentType);
        component.gameObject = this;
        components.Add(component);
        return component;
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    internal void Send(string message) => components.OfType<MonoBehaviour>().ToList().ForEach(m => m.Send(message));
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>() =>
        transform.Tree().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
}

public class Transform : Component
{
    public Vector3 localPosition;
    public Quaternion rotation;
    public Transform parent { get; private set; }
    internal readonly List<Transform> children = new();

    public Vector3 position
    {
        get => parent ? parent.position + localPosition : localPosition;
        set => localPosition = parent ? value - parent.position : value;
    }
    public Vector3 forward => Vector3.forward;

    public void SetParent(Transform newParent)
    {
        Vector3 at = position;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        position = at;
    }
    internal IEnumerable<Transform> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);
}

public class Behaviour : Component { public bool enabled = true; }

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class MonoBehaviour : Behaviour
{
    internal bool started;

    internal void Send(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    public void Invoke(string methodName, float time) => Engine.Schedule(time, this, () => Send(methodName));
    public void InvokeRepeating(string methodName, float time, float repeatRate) =>
        Engine.Schedule(time, this, () => { Send(methodName); InvokeRepeating(methodName, repeatRate, repeatRate); });

    // Runs the routine at once up to its first yield; a WaitForSeconds holds it that long, anything else a frame.
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext())
            Engine.Schedule((routine.Current as WaitForSeconds)?.seconds ?? 0, this, () => StartCoroutine(routine));
    }
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public float angularVelocity;
    public bool isKinematic;
    // No inertia: a torque adds straight to the angular velocity.
    public void AddTorque(float torque) => angularVelocity += torque;
}

public struct JointMotor2D { public float motorSpeed; }

public class HingeJoint2D : Behaviour
{
    public Rigidbody2D connectedBody;
    public bool useMotor;
    public JointMotor2D motor;
}

// A circle: the scene sets its radius.
public class Collider2D : Behaviour { public float radius = 0.5f; }

public static class Physics2D
{
    public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => Engine.Live<Collider2D>()
        .Where(c => c.enabled && ((Vector2)c.transform.position - point).magnitude <= radius + c.radius).ToArray();
}

public class Material { public Vector2 mainTextureOffset; }

public class Renderer : Component { public Material material = new(); }

// Orthographic, one world unit to a screen unit, centred on the camera.
public class Camera : Behaviour
{
    /// <summary>
    /// This takes the first enabled camera of any live object. Unity's Camera.main takes only a
    /// camera whose object is tagged MainCamera, and objects here have no tags.
    /// </summary>
    public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.enabled);
    public Ray ScreenPointToRay(Vector3 pos) => new Ray { origin = transform.position + new Vector3(pos.x, pos.y, 0), direction = transform.forward };
}

public static class Time { public static float deltaTime, timeSinceLevelLoad; }

public static class Input
{
    internal static readonly bool[] held = new bool[3], heldBefore = new bool[3];
    public static Vector3 mousePosition;
    public static void SetMouseButton(int button, bool down) => held[button] = down;
    public static bool GetMouseButtonDown(int button) => held[button] && !heldBefore[button];
    internal static void EndFrame() => held.CopyTo(heldBefore, 0);
}

public static class Random
{
    static readonly System.Random random = new();
    public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
}

// The host's loop: the loaded scene's objects, the pending Invokes, coroutines and delayed destroys.
public static class Engine
{
    internal static readonly List<GameObject> objects = new();
    static readonly List<(float due, Object owner, Action action)> timers = new();
    static GameObject pressed;

    internal static void Schedule(float delay, Object owner, Action action) => timers.Add((Time.timeSinceLevelLoad + delay, owner, action));
    internal static List<T> Live<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

    /// <summary>
    /// The object is marked destroyed and dropped from the scene, but no OnDestroy is sent. Unity
    /// sends OnDestroy to the scripts of a destroyed object that had been active.
    /// </summary>
    internal static void Kill(GameObject gameObject)
    {
        gameObject.destroyed = true;
        gameObject.components.ForEach(c => c.destroyed = true);
        objects.Remove(gameObject);
    }

    internal static void Clear()
    {
        objects.ToList().ForEach(Kill);
        timers.Clear();
        Time.timeSinceLevelLoad = 0;
    }

    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Time.timeSinceLevelLoad += deltaTime;
        List<MonoBehaviour> scripts = Live<MonoBehaviour>().Where(m => m.enabled).ToList();
        foreach (MonoBehaviour script in scripts.Where(m => !m.started))
        {
            script.started = true;
            script.Send("Start");
        }
        if (Input.GetMouseButtonDown(0) && Camera.main)
        {
            // The collider under the mouse that is nearest the camera.
            pressed = Physics2D.OverlapCircleAll(Camera.main.ScreenPointToRay(Input.mousePosition).origin, 0)
                .OrderBy(c => c.transform.position.z).FirstOrDefault()?.gameObject;
            pressed?.Send("OnMouseDown");
        }
        else if (pressed && Input.held[0])
            pressed.Send("OnMouseDrag");
        else if (pressed)
        {
            pressed.Send("OnMouseUp");
            pressed = null;
        }
        foreach (MonoBehaviour script in scripts.Where(m => m))
            script.Send("Update");
        foreach (var timer in timers.Where(t => t.due <= Time.timeSinceLevelLoad).OrderBy(t => t.due).ToList())
        {
            timers.Remove(timer);
            if (timer.owner)
                timer.action();
        }
        Input.EndFrame();
    }
}
