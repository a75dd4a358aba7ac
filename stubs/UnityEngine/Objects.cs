// Stand-in for Unity's scene objects and components: only what the scripts, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        static IEnumerable<Component> Live() =>
            Engine.objects.ToArray().Where(o => o.activeInHierarchy).SelectMany(o => o.components);

        public static T FindObjectOfType<T>() where T : Object => Live().OfType<T>().FirstOrDefault();
        public static Object FindObjectOfType(Type type) => Live().FirstOrDefault(type.IsInstanceOfType);
        public static T[] FindObjectsOfType<T>() where T : Object => Live().OfType<T>().ToArray();
    }

    public enum PrimitiveType { Quad }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(typeof(Transform));
            Engine.objects.Add(this);
        }

        /// <summary>
        /// Only the flag changes in this stub, while Unity also runs OnEnable or OnDisable on the
        /// object's scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)Attach(typeof(T));

        Component Attach(Type type)
        {
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(need.type.IsInstanceOfType)) Attach(need.type);
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Ignores whether this object or its children are active. Unity's default
        /// GetComponentInChildren returns only components on active objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            if (own != null) return own;
            return Engine.objects.ToArray().Where(o => o.transform.parent == transform)
                .Select(o => o.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            primitive.AddComponent<Renderer>();
            return primitive;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(routine);
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Transform parent;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        /// <summary>
        /// Adds the parents' local positions only and ignores their rotation and scale. In Unity,
        /// the world position applies each parent's full transform.
        /// </summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);
        /// <summary>
        /// Matches only a direct child by exact name, while Unity's Transform.Find also accepts a
        /// path of names separated by '/'.
        /// </summary>
        public Transform Find(string name) => Engine.objects.FirstOrDefault(o => o.transform.parent == this && o.name == name)?.transform;
    }

    public class Material { public Texture mainTexture; }
    public class Renderer : Component { public Material material { get; } = new Material(); }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first camera on an active MainCamera-tagged object, whether or not the camera
        /// is enabled. Unity's Camera.main returns an enabled one.
        /// </summary>
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Light : Behaviour { }

    public class DetailPrototype { public float maxHeight = 2f; }

    public class TerrainData
    {
        DetailPrototype[] prototypes = new DetailPrototype[0];
        public DetailPrototype[] detailPrototypes
        {
            get => prototypes.Select(p => new DetailPrototype { maxHeight = p.maxHeight }).ToArray();
            set => prototypes = value;
        }
        public Color wavingGrassTint;
        public float wavingGrassAmount, wavingGrassStrength, wavingGrassSpeed;
    }

    public class Terrain : Component { public TerrainData terrainData = new TerrainData(); }
    public class WindZone : Component { public float windMain = 1f, windTurbulence = 1f; }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    // The stand-in plays no animation: the parameters the scripts set are kept and shown.
    public class Animator : Behaviour
    {
        public readonly Dictionary<string, int> integers = new Dictionary<string, int>();
        public void SetInteger(string name, int value) => integers[name] = value;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        public int timeSamples;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        /// <summary>
        /// Starts at once and ignores the time, while Unity starts the clip when the audio clock
        /// reaches that time.
        /// </summary>
        public void PlayScheduled(double time) => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>
    /// Follows the game clock here, while Unity's dspTime is the audio system's own clock.
    /// </summary>
    public static class AudioSettings { public static double dspTime => Time.time; }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done;
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public bool updatePosition = true, updateRotation = true;
        public Vector3 velocity;
        Vector3? destination;
        bool stopped;

        public bool SetDestination(Vector3 target) { destination = target; return true; }
        public void Stop() => stopped = true;
        public void Resume() => stopped = false;

        public Vector3 desiredVelocity =>
            destination == null || stopped ? Vector3.zero : (destination.Value - transform.position).normalized * speed;

        // Called by the frame loop: straight toward the destination at speed units a second.
        internal void Advance(float seconds)
        {
            if (destination == null || stopped) return;
            var toGo = destination.Value - transform.position;
            var step = speed * seconds;
            transform.position = toGo.magnitude <= step ? destination.Value : transform.position + toGo.normalized * step;
            velocity = desiredVelocity;
        }
    }
}
