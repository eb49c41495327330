// Stand-in for the Unity engine's player loop (Engine: frames, scenes, lifecycle, Invoke, coroutines, Instantiate) and Application/Time/Input/Debug/Random; no rendering, sound or physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace UnityEngine {

public static class Engine {
    sealed class Invocation { internal MonoBehaviour owner; internal string method; internal double due; }
    sealed class Method { internal MethodInfo info; internal ParameterInfo[] ps; }

    static readonly Dictionary<string, Action> mScenes = new Dictionary<string, Action>();
    internal static readonly List<GameObject> mObjects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> mBehaviours = new List<MonoBehaviour>();
    static readonly List<Object> mToDestroy = new List<Object>();
    static readonly List<Invocation> mInvokes = new List<Invocation>();
    static readonly List<Coroutine> mCoroutines = new List<Coroutine>();
    static readonly Dictionary<(Type, string), Method[]> mMethods = new Dictionary<(Type, string), Method[]>();
    static readonly Dictionary<Type, int> mLoop = new Dictionary<Type, int>();
    static readonly Dictionary<Type, FieldInfo[]> mFields = new Dictionary<Type, FieldInfo[]>();
    static HashSet<KeyCode> mKeys = new HashSet<KeyCode>(), mNextKeys = new HashSet<KeyCode>();
    static bool mBuilding;
    internal static string mPendingScene;
    internal static double mTime;
    internal static int mFrame;

    public static bool isQuit { get; internal set; }
    // Exceptions thrown by scripts: logged and swallowed as the engine does, and kept here for tests.
    public static readonly List<Exception> exceptions = new List<Exception>();
    public static IEnumerable<GameObject> roots { get { return mObjects.Where(o => o.mTransform.mParent is null).ToList(); } }
    internal static event Action onFrame;
    internal static event Action onReset;

    public static void registerScene(string name, Action build) { mScenes[name] = build; }
    public static void pressKey(KeyCode key) { mNextKeys.Add(key); }
    internal static bool keyDown(KeyCode key) { return mKeys.Contains(key); }

    public static void runFrame(float deltaTime) {
        if (mPendingScene != null) load();
        var k = mKeys; mKeys = mNextKeys; mNextKeys = k; mNextKeys.Clear();
        Time.deltaTime = deltaTime;
        mTime += deltaTime;
        mFrame++;
        startAll();
        // Only Start and Update are looked up for the loop, so LateUpdate and FixedUpdate are
        // never called, unlike in Unity.
        foreach (var b in mBehaviours.ToArray()) if (b.mLive && b.mStarted && has(b, 2)) call(b, "Update");
        runInvokes();
        foreach (var co in mCoroutines.ToArray()) {
            if (!co.mDone && !co.mOwner.mDestroyed && mFrame >= co.mFrame && mTime + 1e-5 >= co.mWakeAt
                && (co.mWaitFor is null || co.mWaitFor.mDone)) step(co);
        }
        DG.Tweening.DOTween.update(deltaTime);
        if (onFrame != null) foreach (Action a in onFrame.GetInvocationList()) guard(a);
        flushDestroys();
        if (mPendingScene != null) load();
        startAll();
        mKeys.Clear();
    }

    // Start runs before the first Update, and at the end of the frame for what became live during it, so that
    // what the host does between frames (as input in a later frame would) finds every live behaviour started.
    static void startAll() {
        foreach (var b in mBehaviours.ToArray()) {
            if (b.mLive && !b.mStarted) { b.mStarted = true; if (has(b, 1)) call(b, "Start"); }
        }
    }

    // Destroys every object (kept ones too) and clears all engine state, for tests.
    public static void reset() {
        foreach (var go in roots) destroyNow(go);
        mObjects.Clear(); mBehaviours.Clear(); mToDestroy.Clear(); mInvokes.Clear(); mCoroutines.Clear();
        DG.Tweening.DOTween.mTweens.Clear();
        mKeys.Clear(); mNextKeys.Clear();
        mTime = 0; mFrame = 0; Time.deltaTime = 0;
        isQuit = false; mPendingScene = null; mBuilding = false;
        PlayerPrefs.mPrefs = null;
        AudioListener.volume = 1f;
        exceptions.Clear();
        onReset?.Invoke();
    }

    static void load() {
        string name = mPendingScene;
        mPendingScene = null;
        if (!mScenes.TryGetValue(name, out var build)) {
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return;
        }
        foreach (var go in roots) if (!go.mKeep) destroyNow(go);
        mBuilding = true;
        try { guard(build); } finally { mBuilding = false; }
        foreach (var b in mBehaviours.ToArray()) refreshOne(b);
        flushDestroys();
    }

    internal static void guard(Action a) {
        try {
            a();
        } catch (Exception e) {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Debug.LogException(e);
        }
    }

    static Method[] methods(Type type, string name) {
        if (!mMethods.TryGetValue((type, name), out var ms)) {
            var l = new List<Method>();
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name == name && !m.IsGenericMethodDefinition) l.Add(new Method { info = m, ps = m.GetParameters() });
                }
            }
            mMethods[(type, name)] = ms = l.ToArray();
        }
        return ms;
    }

    static bool has(MonoBehaviour b, int bit) {
        var t = b.GetType();
        if (!mLoop.TryGetValue(t, out int m)) {
            mLoop[t] = m = (methods(t, "Start").Length > 0 ? 1 : 0) | (methods(t, "Update").Length > 0 ? 2 : 0);
        }
        return (m & bit) != 0;
    }

    // Calls a method by name, private ones too; a method without parameters also takes a message with arguments.
    internal static bool call(MonoBehaviour b, string name, params object[] args) {
        var ms = methods(b.GetType(), name);
        if (ms.Length == 0) return false;
        Method m = ms.FirstOrDefault(x => x.ps.Length == args.Length) ?? ms.FirstOrDefault(x => x.ps.Length == 0) ?? ms[0];
        var a = new object[m.ps.Length];
        for (int i = 0; i < a.Length; i++) a[i] = i < args.Length ? args[i] : m.ps[i].HasDefaultValue ? m.ps[i].DefaultValue : null;
        guard(() => {
            if (m.info.Invoke(b, a) is IEnumerator e && b.mGameObject.activeInHierarchy) startCoroutine(b, e);
        });
        return true;
    }

    // As SendMessage on every behaviour of every active object.
    internal static void broadcast(string method, params object[] args) {
        foreach (var b in mBehaviours.ToArray()) {
            if (!b.mDestroyed && b.mGameObject.activeInHierarchy) call(b, method, args);
        }
    }

    static bool under(Transform t, Transform root) {
        for (; t is not null; t = t.mParent) if (ReferenceEquals(t, root)) return true;
        return false;
    }

    internal static void refresh(GameObject go) {
        if (mBuilding) return;
        foreach (var b in mBehaviours.ToArray()) if (under(b.mGameObject.mTransform, go.mTransform)) refreshOne(b);
    }

    // Awake on first activation, then OnEnable/OnDisable when the behaviour starts or stops being live.
    internal static void refreshOne(MonoBehaviour b) {
        if (mBuilding || b.mDestroyed) return;
        if (!b.mAwoken && b.mGameObject.activeInHierarchy) { b.mAwoken = true; call(b, "Awake"); }
        bool active = b.mGameObject.activeInHierarchy;
        bool live = active && b.mEnabled && !b.mDestroyed;
        if (live == b.mLive) return;
        b.mLive = live;
        if (!active) stopCoroutines(b, null);
        call(b, live ? "OnEnable" : "OnDisable");
    }

    internal static void destroy(Object o) {
        // Destroying a Transform is silently ignored here; Unity refuses it too, but logs an
        // error.
        if (o is null || o.mDestroyed || o is Transform || mToDestroy.Contains(o)) return;
        mToDestroy.Add(o);
    }

    static void flushDestroys() {
        while (mToDestroy.Count > 0) {
            var l = mToDestroy.ToArray();
            mToDestroy.Clear();
            foreach (var o in l) destroyNow(o);
        }
    }

    static void destroyNow(Object o) {
        if (o.mDestroyed) return;
        if (o is GameObject go) {
            var bs = mBehaviours.Where(b => under(b.mGameObject.mTransform, go.mTransform)).ToList();
            foreach (var b in bs) if (b.mLive) { b.mLive = false; call(b, "OnDisable"); }
            foreach (var b in bs) if (b.mAwoken) call(b, "OnDestroy");
            go.mTransform.mParent?.mChildren.Remove(go.mTransform);
            mark(go);
        } else {
            if (o is MonoBehaviour b) {
                if (b.mLive) { b.mLive = false; call(b, "OnDisable"); }
                if (b.mAwoken) call(b, "OnDestroy");
            }
            if (o is Component c) c.mGameObject.mComponents.Remove(c);
            o.mDestroyed = true;
        }
        mObjects.RemoveAll(x => x.mDestroyed);
        mBehaviours.RemoveAll(x => x.mDestroyed);
        mInvokes.RemoveAll(x => x.owner.mDestroyed);
        mCoroutines.RemoveAll(x => x.mOwner.mDestroyed);
    }

    static void mark(GameObject go) {
        go.mDestroyed = true;
        foreach (var c in go.mComponents) c.mDestroyed = true;
        foreach (var t in go.mTransform.mChildren) mark(t.mGameObject);
    }

    internal static GameObject find(string name) {
        bool rooted = name.StartsWith("/");
        var parts = name.Trim('/').Split('/');
        foreach (var o in mObjects) {
            if (o.name != parts[parts.Length - 1] || !o.activeInHierarchy) continue;
            var t = o.mTransform.mParent;
            bool ok = true;
            for (int i = parts.Length - 2; i >= 0 && ok; i--) {
                ok = t is not null && t.name == parts[i];
                if (ok) t = t.mParent;
            }
            if (ok && (!rooted || t is null)) return o;
        }
        return null;
    }

    internal static List<T> findAll<T>() where T : Object {
        var l = new List<T>();
        foreach (var go in mObjects) {
            if (go.mDestroyed || !go.activeInHierarchy) continue;
            if (go is T g) l.Add(g);
            foreach (var c in go.mComponents) if (c is T t) l.Add(t);
        }
        return l;
    }

    internal static void invoke(MonoBehaviour b, string method, float delay) {
        mInvokes.Add(new Invocation { owner = b, method = method, due = mTime + delay });
    }
    internal static void cancelInvoke(MonoBehaviour b, string method) {
        mInvokes.RemoveAll(i => ReferenceEquals(i.owner, b) && (method == null || i.method == method));
    }
    internal static bool isInvoking(MonoBehaviour b, string method) {
        return mInvokes.Exists(i => ReferenceEquals(i.owner, b) && (method == null || i.method == method));
    }
    static void runInvokes() {
        foreach (var i in mInvokes.Where(x => x.due <= mTime + 1e-5).OrderBy(x => x.due).ToList()) {
            if (!mInvokes.Remove(i) || i.owner.mDestroyed) continue;
            if (!call(i.owner, i.method)) {
                Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }
    }

    internal static Coroutine startCoroutine(MonoBehaviour b, IEnumerator routine) {
        var co = new Coroutine { mOwner = b };
        co.mStack.Push(routine);
        mCoroutines.Add(co);
        step(co);
        return co;
    }
    internal static void stopCoroutines(MonoBehaviour b, Coroutine only) {
        foreach (var co in mCoroutines) if (ReferenceEquals(co.mOwner, b) && (only is null || co == only)) co.mDone = true;
        mCoroutines.RemoveAll(x => x.mDone);
    }

    // Runs to the next yield: null, WWW and others wait a frame, WaitForSeconds its time, a Coroutine its end; an IEnumerator runs nested.
    static void step(Coroutine co) {
        while (co.mStack.Count > 0) {
            var e = co.mStack.Peek();
            bool moved;
            try {
                moved = e.MoveNext();
            } catch (Exception ex) {
                Debug.LogException(ex);
                break;
            }
            if (co.mDone) return;
            if (!moved) { co.mStack.Pop(); continue; }
            object y = e.Current;
            if (y is IEnumerator inner) { co.mStack.Push(inner); continue; }
            co.mFrame = mFrame + 1;
            co.mWaitFor = y as Coroutine;
            co.mWakeAt = y is WaitForSeconds w ? mTime + w.mSeconds : 0;
            return;
        }
        co.mDone = true;
        mCoroutines.Remove(co);
    }

    // Deep copy of the hierarchy; references to objects inside it (also in lists, arrays and UnityEvents) point into the copy.
    internal static Object instantiate(Object original, Transform parent) {
        if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject src = original as GameObject ?? (original as Component)?.mGameObject;
        if (src is null) {
            var a = original.clone();
            a.mName = original.name + "(Clone)";
            return a;
        }
        var map = new Dictionary<Object, Object>();
        var order = new List<Object>();
        copy(src, map, order);
        foreach (var o in order) {
            foreach (var f in fields(o.GetType())) {
                object v = f.GetValue(o), n = remap(v, map);
                if (!ReferenceEquals(v, n)) f.SetValue(o, n);
            }
        }
        var root = (GameObject)map[src];
        root.mName = src.name + "(Clone)";
        root.mTransform.mParent = null;
        if (parent is not null) {
            root.mTransform.mParent = parent;
            parent.mChildren.Add(root.mTransform);
        } else {
            root.mTransform.localPosition = src.mTransform.position;
        }
        foreach (var o in order) {
            o.mDestroyed = false;
            if (o is GameObject g) { g.mKeep = false; mObjects.Add(g); }
            if (o is MonoBehaviour b) { b.mAwoken = b.mLive = b.mStarted = false; mBehaviours.Add(b); }
        }
        refresh(root);
        return map[original];
    }

    static void copy(GameObject go, Dictionary<Object, Object> map, List<Object> order) {
        order.Add(map[go] = go.clone());
        foreach (var c in go.mComponents) order.Add(map[c] = c.clone());
        foreach (var t in go.mTransform.mChildren) copy(t.mGameObject, map, order);
    }

    static FieldInfo[] fields(Type type) {
        if (!mFields.TryGetValue(type, out var fs)) {
            var l = new List<FieldInfo>();
            for (var t = type; t != null; t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!f.FieldType.IsValueType && f.FieldType != typeof(string)) l.Add(f);
                }
            }
            mFields[type] = fs = l.ToArray();
        }
        return fs;
    }

    static object remap(object v, Dictionary<Object, Object> map) {
        switch (v) {
            case Object o:
                return map.TryGetValue(o, out var n) ? n : o;
            case UnityEngine.Events.UnityEventBase e:
                return e.copy(map);
            case Array a: {
                var c = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsValueType) {
                    for (int i = 0; i < c.Length; i++) c.SetValue(remap(c.GetValue(i), map), i);
                }
                return c;
            }
            case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>): {
                var c = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) c.Add(remap(x, map));
                return c;
            }
            default:
                return v;
        }
    }
}

public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

public static class Application {
    /// <summary>
    /// Fixed at 1.0 in this stub, whereas Unity returns the version set in the project's player
    /// settings.
    /// </summary>
    public static string version { get { return "1.0"; } }
    // Loads at the start of the next frame, or at the end of the current one if called during a frame.
    public static void LoadLevel(string name) { Engine.mPendingScene = name; }
    /// <summary>
    /// Only raises isQuit, and frames keep running while the host calls runFrame, whereas Unity
    /// shuts the player down.
    /// </summary>
    public static void Quit() { Engine.isQuit = true; }
    public static NetworkReachability internetReachability {
        get {
            if (Environment.GetEnvironmentVariable("UNITY_OFFLINE") == "1") return NetworkReachability.NotReachable;
            try {
                bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                return up ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            } catch (Exception) {
                return NetworkReachability.NotReachable;
            }
        }
    }
}

public static class Time {
    static readonly System.Diagnostics.Stopwatch mClock = System.Diagnostics.Stopwatch.StartNew();
    public static float deltaTime { get; internal set; }
    public static float time { get { return (float)Engine.mTime; } }
    public static float realtimeSinceStartup { get { return (float)mClock.Elapsed.TotalSeconds; } }
}

public static class Input {
    /// <summary>
    /// True only during the frame after Engine.pressKey queued the key. No keyboard or other device
    /// is read, unlike in Unity.
    /// </summary>
    public static bool GetKeyDown(KeyCode key) { return Engine.keyDown(key); }
}

public static class Debug {
    public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
    public static void LogWarning(object message) { Log(message); }
    /// <summary>
    /// Errors and warnings print to standard output just as Log does, with no severity mark, while
    /// Unity tags each message by its log type.
    /// </summary>
    public static void LogError(object message) { Log(message); }
    public static void LogException(Exception exception) {
        Engine.exceptions.Add(exception);
        Log(exception);
    }
}

public static class Random {
    static System.Random mRng = new System.Random();
    public static void InitState(int seed) { mRng = new System.Random(seed); }
    public static int Range(int minInclusive, int maxExclusive) {
        return maxExclusive <= minInclusive ? minInclusive : mRng.Next(minInclusive, maxExclusive);
    }
    public static float Range(float minInclusive, float maxInclusive) {
        // NextDouble stays below 1, so maxInclusive is reached only through float rounding,
        // whereas Unity's float Range can return it.
        return minInclusive + (float)mRng.NextDouble() * (maxInclusive - minInclusive);
    }
}

}
