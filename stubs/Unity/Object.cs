// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour, Transform); no rendering, sound or physics.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

public class Object {
    internal string mName = "";
    internal bool mDestroyed;

    public virtual string name { get { return mName; } set { mName = value; } }

    // Unity's fake null: a destroyed object equals null.
    public static bool operator ==(Object a, Object b) {
        bool an = a is null, bn = b is null;
        if (an && bn) return true;
        if (bn) return a.mDestroyed;
        if (an) return b.mDestroyed;
        return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public static implicit operator bool(Object o) { return o is not null && !o.mDestroyed; }
    /// <summary>
    /// Only the same reference counts as equal here, so a destroyed object's Equals(null) is false,
    /// while Unity's Equals agrees with its == operator and gives true.
    /// </summary>
    public override bool Equals(object other) { return ReferenceEquals(this, other); }
    public override int GetHashCode() { return base.GetHashCode(); }
    public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    internal Object clone() { return (Object)MemberwiseClone(); }

    public static T Instantiate<T>(T original) where T : Object { return (T)Engine.instantiate(original, null); }
    public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.instantiate(original, parent); }
    public static void Destroy(Object obj) { Engine.destroy(obj); }
    public static T[] FindObjectsOfType<T>() where T : Object { return Engine.findAll<T>().ToArray(); }
    public static T FindObjectOfType<T>() where T : Object { var l = Engine.findAll<T>(); return l.Count > 0 ? l[0] : null; }

    // As in Unity, only a root object (or a component on one) is kept across LoadLevel, with its children.
    public static void DontDestroyOnLoad(Object target) {
        GameObject go = target as GameObject ?? (target as Component)?.mGameObject;
        if (go is null) return;
        if (go.mTransform.mParent is not null) {
            Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            return;
        }
        go.mKeep = true;
    }
}

public sealed class GameObject : Object {
    internal List<Component> mComponents = new List<Component>();
    internal Transform mTransform;
    internal bool mActive = true, mKeep;
    string mTag = "Untagged";

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) {
        mName = name;
        mTransform = new Transform();
        mTransform.mGameObject = this;
        mComponents.Add(mTransform);
        Engine.mObjects.Add(this);
    }

    public Transform transform { get { return mTransform; } }
    public GameObject gameObject { get { return this; } }
    /// <summary>
    /// Any string is accepted as a tag here, while Unity throws when the tag is not defined in the
    /// project.
    /// </summary>
    public string tag { get { return mTag; } set { mTag = value; } }
    public bool activeSelf { get { return mActive; } }
    public bool activeInHierarchy {
        get { return mActive && (mTransform.mParent is null || mTransform.mParent.mGameObject.activeInHierarchy); }
    }

    public void SetActive(bool value) {
        if (mActive == value) return;
        mActive = value;
        Engine.refresh(this);
    }

    public T GetComponent<T>() {
        foreach (var c in mComponents) if (c is T t) return t;
        return default(T);
    }
    public T GetComponentInChildren<T>(bool includeInactive = false) {
        if (!includeInactive && !activeInHierarchy) return default(T);
        T r = GetComponent<T>();
        if (r != null) return r;
        foreach (var t in mTransform.mChildren) {
            r = t.mGameObject.GetComponentInChildren<T>(includeInactive);
            if (r != null) return r;
        }
        return default(T);
    }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
    public Component AddComponent(Type componentType) {
        var c = (Component)Activator.CreateInstance(componentType, true);
        c.mGameObject = this;
        mComponents.Add(c);
        if (c is MonoBehaviour b) {
            Engine.mBehaviours.Add(b);
            Engine.refreshOne(b);
        }
        return c;
    }

    // Calls the method on every behaviour of this object, private ones too (not on inactive objects).
    public void SendMessage(string methodName, object value = null) {
        if (!activeInHierarchy) return;
        object[] args = value == null ? new object[0] : new[] { value };
        foreach (var c in mComponents.ToArray()) if (c is MonoBehaviour b) Engine.call(b, methodName, args);
    }

    public static GameObject Find(string name) { return Engine.find(name); }
}

public class Component : Object {
    internal GameObject mGameObject;

    public GameObject gameObject { get { return mGameObject; } }
    public Transform transform { get { return mGameObject.mTransform; } }
    public override string name {
        get { return mGameObject is null ? mName : mGameObject.name; }
        set { if (mGameObject is null) mName = value; else mGameObject.name = value; }
    }
    public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
    public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
    public T GetComponentInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
    public void SendMessage(string methodName, object value = null) { mGameObject.SendMessage(methodName, value); }
}

public class Behaviour : Component {
    internal bool mEnabled = true;
    public bool enabled {
        get { return mEnabled; }
        set {
            if (mEnabled == value) return;
            mEnabled = value;
            if (this is MonoBehaviour b) Engine.refreshOne(b);
        }
    }
}

public class MonoBehaviour : Behaviour {
    internal bool mAwoken, mLive, mStarted;

    public void Invoke(string methodName, float time) { Engine.invoke(this, methodName, time); }
    public void CancelInvoke() { Engine.cancelInvoke(this, null); }
    public void CancelInvoke(string methodName) { Engine.cancelInvoke(this, methodName); }
    public bool IsInvoking() { return Engine.isInvoking(this, null); }
    public bool IsInvoking(string methodName) { return Engine.isInvoking(this, methodName); }

    public Coroutine StartCoroutine(IEnumerator routine) {
        if (!mGameObject.activeInHierarchy) {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return null;
        }
        return Engine.startCoroutine(this, routine);
    }
    public void StopCoroutine(Coroutine routine) { if (routine is not null) Engine.stopCoroutines(this, routine); }
    public void StopAllCoroutines() { Engine.stopCoroutines(this, null); }

    public static void print(object message) { Debug.Log(message); }
}

// Positions ignore rotation and scale: position = parent.position + localPosition.
public class Transform : Component, IEnumerable {
    internal Transform mParent;
    internal List<Transform> mChildren = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    /// <summary>
    /// The angles are stored as given and are not combined with any parent's. Unity derives them
    /// from the world rotation and returns them in the 0 to 360 range.
    /// </summary>
    public Vector3 eulerAngles { get; set; }
    public Vector3 position {
        get { return mParent is null ? localPosition : mParent.position + localPosition; }
        set { localPosition = mParent is null ? value : value - mParent.position; }
    }

    public Transform parent { get { return mParent; } set { SetParent(value, true); } }
    public Transform root { get { return mParent is null ? this : mParent.root; } }
    public int childCount { get { return mChildren.Count; } }
    public Transform GetChild(int index) { return mChildren[index]; }

    public void SetParent(Transform parent) { SetParent(parent, true); }
    public void SetParent(Transform parent, bool worldPositionStays) {
        Vector3 world = position;
        if (!ReferenceEquals(mParent, parent)) {
            mParent?.mChildren.Remove(this);
            mParent = parent;
            parent?.mChildren.Add(this);
        }
        if (worldPositionStays) position = world;
        Engine.refresh(mGameObject);
    }

    // Path of child names ("a/b"), inactive children included.
    public Transform Find(string n) {
        Transform t = this;
        foreach (var part in n.Split('/')) {
            t = t.mChildren.Find(c => c.name == part);
            if (t is null) return null;
        }
        return t;
    }

    /// <summary>
    /// A root object always gets 0 here, and SetSiblingIndex ignores it. Unity instead orders root
    /// objects among the other roots of their scene.
    /// </summary>
    public int GetSiblingIndex() { return mParent is null ? 0 : mParent.mChildren.IndexOf(this); }
    public void SetSiblingIndex(int index) {
        if (mParent is null) return;
        var l = mParent.mChildren;
        l.Remove(this);
        l.Insert(Math.Clamp(index, 0, l.Count), this);
    }

    public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
}

public class YieldInstruction { }
public sealed class WaitForSeconds : YieldInstruction {
    internal float mSeconds;
    public WaitForSeconds(float seconds) { mSeconds = seconds; }
}
public sealed class Coroutine : YieldInstruction {
    internal MonoBehaviour mOwner;
    internal Stack<IEnumerator> mStack = new Stack<IEnumerator>();
    internal int mFrame;
    internal double mWakeAt;
    internal Coroutine mWaitFor;
    internal bool mDone;
}

}
