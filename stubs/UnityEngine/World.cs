// Stand-in for the Unity engine: the player loop. A World (driver API, not Unity's) is one running
// device with its own scene objects, input and active scene; all worlds share one simulated clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class World
    {
        public class SceneEntry
        {
            public string Name;
            public Action Build;
        }

        static readonly List<World> all = new List<World>();
        static readonly Dictionary<Type, object> shared = new Dictionary<Type, object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        public static readonly List<SceneEntry> BuildList = new List<SceneEntry>();
        public static World Current { get; private set; }
        public static IReadOnlyList<World> All { get { return all; } }

        public readonly string Name;
        public event Action FrameHook;
        internal readonly List<GameObject> objects = new List<GameObject>();
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        internal readonly HashSet<(int, int)> overlaps = new HashSet<(int, int)>();
        readonly List<Object> toDestroy = new List<Object>();
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        internal int frameCount, version;
        int cachedVersion = -1;
        List<GameObject> active;
        List<MonoBehaviour> behaviours;
        List<Animator> animators;
        List<Collider> colliders;
        internal bool loading, inEndOfFrame;
        internal Scene scene = new Scene(-1, "");
        internal int pendingScene = -1;
        internal AsyncOperation pendingAsync;
        double lastFrameTime, fixedTime;

        public World(string name)
        {
            Name = name;
            lastFrameTime = fixedTime = Time.now;
            all.Add(this);
            if (Current == null) Current = this;
        }

        // Clears every world, the clock and the shared services (such as the Photon server).
        public static void Reset()
        {
            all.Clear();
            shared.Clear();
            BuildList.Clear();
            Current = null;
            Time.now = 0;
            Time.deltaTime = 0;
        }

        public static T Shared<T>() where T : class, new()
        {
            object s;
            if (!shared.TryGetValue(typeof(T), out s)) shared[typeof(T)] = s = new T();
            return (T)s;
        }

        public T Service<T>() where T : class, new()
        {
            object s;
            if (!services.TryGetValue(typeof(T), out s))
            {
                var previous = Enter();
                services[typeof(T)] = s = new T();
                Current = previous;
            }
            return (T)s;
        }

        public IReadOnlyList<GameObject> Objects { get { return objects; } }

        // Makes this world the current one and returns the one that was.
        public World Enter()
        {
            var previous = Current;
            Current = this;
            return previous;
        }

        // Builds objects in this world as a scene does: Awake and OnEnable run once the build returns.
        public void Build(Action build)
        {
            var previous = Enter();
            int first = objects.Count;
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (var go in objects.Skip(first))
                foreach (var c in go.components) Object.FillSerialized(c);
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && go.activeInHierarchy) Activate(go);
            Current = previous;
        }

        public void LoadScene(int index)
        {
            var previous = Enter();
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            scene = new Scene(index, BuildList[index].Name);
            Debug.Log("scene " + scene.name);
            Build(BuildList[index].Build);
            Current = previous;
        }

        public void Press(params KeyCode[] keys)
        {
            foreach (var k in keys) { pressed.Add(k); down.Add(k); }
        }

        public void Hold(KeyCode key)
        {
            if (held.Add(key)) down.Add(key);
        }

        public void Release(KeyCode key)
        {
            held.Remove(key);
        }

        public static void StepAll(float dt)
        {
            Time.now += dt;
            foreach (var w in all.ToArray()) w.RunFrame();
        }

        public void Step(float dt)
        {
            Time.now += dt;
            RunFrame();
        }

        void RunFrame()
        {
            var previous = Enter();
            frameCount++;
            float dt = (float)(Time.now - lastFrameTime);
            lastFrameTime = Time.now;
            // Fixed steps catch up with no cap here, so one long step runs as many FixedUpdate
            // calls as it spans, while Unity limits the catch-up through Time.maximumDeltaTime.
            while (fixedTime + Time.fixedDeltaTime <= Time.now + 1e-6)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var b in Behaviours()) if (b.started && b.IsLive) Call(b, "FixedUpdate");
                Physics.Step(this);
            }
            Time.deltaTime = dt;
            if (FrameHook != null) FrameHook();
            foreach (var b in Behaviours())
                if (!b.started && b.IsLive)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            foreach (var b in Behaviours()) if (b.started && b.IsLive) Call(b, "Update");
            foreach (var c in coroutines.ToArray())
                if (c.waitEndOfFrame < 0 && c.resumeFrame < frameCount && Time.now >= c.resumeTime - 1e-6) c.Resume();
            foreach (var b in Behaviours()) if (b.started && b.IsLive) Call(b, "LateUpdate");
            Refresh();
            // OnAnimatorIK runs here after LateUpdate, while Unity calls it during the animation
            // update, which comes between Update and LateUpdate.
            foreach (var a in animators.Where(a => a.IsLive))
                foreach (var b in a.GetComponents<MonoBehaviour>()) if (b.IsLive) Call(b, "OnAnimatorIK");
            EndOfFrame();
            Current = previous;
        }

        void EndOfFrame()
        {
            inEndOfFrame = true;
            foreach (var c in coroutines.ToArray())
                if (c.waitEndOfFrame >= 0 && c.waitEndOfFrame <= frameCount) c.Resume();
            inEndOfFrame = false;
            foreach (var o in toDestroy.ToArray())
                if (!o.destroyed) DestroyNow(o);
            toDestroy.Clear();
            if (pendingAsync != null && pendingAsync.loaded) pendingScene = pendingAsync.scene;
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                LoadScene(index);
                if (pendingAsync != null) pendingAsync.isDone = true;
                pendingAsync = null;
            }
            pressed.Clear();
            down.Clear();
        }

        // What is active is kept until something is created, destroyed, activated, reparented or added.
        void Refresh()
        {
            if (cachedVersion == version) return;
            cachedVersion = version;
            active = objects.Where(go => go.activeInHierarchy).ToList();
            behaviours = active.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            animators = active.SelectMany(go => go.components.OfType<Animator>()).ToList();
            colliders = active.SelectMany(go => go.components.OfType<Collider>()).ToList();
        }

        internal List<GameObject> Active() { Refresh(); return active; }
        List<MonoBehaviour> Behaviours() { Refresh(); return behaviours; }
        internal List<Collider> Colliders() { Refresh(); return colliders; }

        internal void ScheduleDestroy(Object o)
        {
            toDestroy.Add(o);
        }

        // Runs Awake and OnEnable for what has just become active under go.
        internal void Activate(GameObject go)
        {
            if (loading || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b) Enable(b);
            foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        // Runs OnDisable and stops coroutines for what is about to become inactive under go.
        internal void Deactivate(GameObject go)
        {
            if (loading || !go.activeInHierarchy) return;
            foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour m) coroutines.RemoveAll(r => r.owner == m);
                if (c is Behaviour b) Disable(b);
            }
        }

        internal static void Enable(Behaviour b)
        {
            if (!b.awake)
            {
                b.awake = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.live && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.live) return;
            b.live = false;
            Call(b, "OnDisable");
        }

        void DestroyNow(Object o)
        {
            if (o is Component component)
            {
                if (component is Behaviour b)
                {
                    Disable(b);
                    if (b.awake) Call(b, "OnDestroy");
                }
                if (component is MonoBehaviour m) coroutines.RemoveAll(r => r.owner == m);
                component.gameObject.components.Remove(component);
                version++;
                component.destroyed = true;
                return;
            }
            var go = (GameObject)o;
            if (go.destroyed) return;
            Deactivate(go);
            foreach (var t in go.transform.GetComponentsInChildren<Transform>(true).Reverse())
            {
                foreach (var c in t.gameObject.components)
                {
                    if (c is Behaviour b && b.awake) Call(b, "OnDestroy");
                    c.destroyed = true;
                }
                t.gameObject.destroyed = true;
                objects.Remove(t.gameObject);
                version++;
            }
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            go.transform.p = null;
        }

        // Sends a message by reflection to the most-derived declaration of that name, of any access,
        // with or without its one parameter as declared. Exceptions are logged, as Unity does.
        public static bool Call(Component target, string name, object arg = null)
        {
            var method = FindMessage(target.GetType(), name);
            if (method == null) return false;
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            MethodInfo found;
            if (messages.TryGetValue((type, name), out found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (found != null) break;
            }
            messages[(type, name)] = found;
            return found;
        }

        // Coroutines run until their first yield at once, then as the frame order says.
        internal Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, world = this, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            c.Resume();
            return c;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal World world;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double resumeTime;
        internal int resumeFrame, waitEndOfFrame = -1;
        internal bool done;

        internal void Resume()
        {
            waitEndOfFrame = -1;
            while (true)
            {
                bool more;
                try
                {
                    more = stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    stack.Clear();
                }
                if (!more)
                {
                    if (stack.Count > 0) stack.Pop();
                    if (stack.Count > 0) continue;
                    done = true;
                    world.coroutines.Remove(this);
                    return;
                }
                if (!world.coroutines.Contains(this)) return;
                var current = stack.Peek().Current;
                resumeFrame = world.frameCount;
                resumeTime = 0;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                // A yielded Coroutine is not waited on here and resumes the next frame as null
                // does, while Unity holds the caller until that coroutine has finished.
                if (current is WaitForSeconds w) resumeTime = Time.now + w.seconds;
                else if (current is WaitForEndOfFrame) waitEndOfFrame = world.inEndOfFrame ? world.frameCount + 1 : world.frameCount;
                return;
            }
        }
    }
}
