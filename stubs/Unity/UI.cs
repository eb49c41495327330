// Stand-in for the Unity engine's UnityEvents, UI components (UnityEngine.UI) and TextMesh Pro (TMPro): they keep state and fire events; no rendering, layout or pointer input.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events {

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

public abstract class UnityEventBase {
    internal List<Delegate> mCalls = new List<Delegate>();

    public void RemoveAllListeners() { mCalls.Clear(); }

    // Instantiate's copy: listeners on objects inside the copied hierarchy are bound to their copies.
    internal UnityEventBase copy(Dictionary<Object, Object> map) {
        var e = (UnityEventBase)MemberwiseClone();
        e.mCalls = mCalls.ConvertAll(d => d.Target is Object o && map.TryGetValue(o, out var n)
            ? Delegate.CreateDelegate(d.GetType(), n, d.Method) : d);
        return e;
    }
}

public class UnityEvent : UnityEventBase {
    public void AddListener(UnityAction call) { mCalls.Add(call); }
    public void RemoveListener(UnityAction call) { mCalls.Remove(call); }
    public void Invoke() {
        foreach (UnityAction a in mCalls.ToArray()) Engine.guard(() => a());
    }
}

public class UnityEvent<T0> : UnityEventBase {
    public void AddListener(UnityAction<T0> call) { mCalls.Add(call); }
    public void RemoveListener(UnityAction<T0> call) { mCalls.Remove(call); }
    public void Invoke(T0 arg0) {
        foreach (UnityAction<T0> a in mCalls.ToArray()) Engine.guard(() => a(arg0));
    }
}

}

namespace UnityEngine.UI {

public class Graphic : MonoBehaviour {
    public Color color = Color.white;
}

public class Image : Graphic {
    float mFillAmount = 1f;
    public Sprite sprite;
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Math.Clamp(value, 0f, 1f); } }
}

public class RawImage : Graphic {
    public Texture texture;
}

public class Text : Graphic {
    public string text = "";
}

public class Selectable : MonoBehaviour {
    /// <summary>
    /// Does nothing here, while Unity makes this the selected object of the current EventSystem.
    /// </summary>
    public void Select() { }
}

public class Button : Selectable {
    public UnityEvent onClick = new UnityEvent();
}

public class ToggleGroup : MonoBehaviour { }

public class Toggle : Selectable {
    bool mIsOn;
    public ToggleGroup group;
    public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

    // A change fires onValueChanged; turning on one toggle of a group turns the others off first.
    public bool isOn {
        get { return mIsOn; }
        set {
            if (mIsOn == value) return;
            mIsOn = value;
            if (value && group is not null) {
                foreach (var b in Engine.mBehaviours.ToArray()) {
                    if (b is Toggle t && t != this && ReferenceEquals(t.group, group)) t.isOn = false;
                }
            }
            onValueChanged.Invoke(value);
        }
    }
}

public class InputField : Selectable {
    public string text = "";
    public UnityEvent<string> onEndEdit = new UnityEvent<string>();
}

public class ScrollRect : MonoBehaviour {
    public float verticalNormalizedPosition, horizontalNormalizedPosition;
    public Vector2 velocity;
}

}

namespace TMPro {

public class TMP_Text : UnityEngine.UI.Graphic {
    public string text = "";
}

public class TMP_InputField : UnityEngine.UI.Selectable {
    public string text = "";
    public UnityEvent<string> onEndEdit = new UnityEvent<string>();
}

}
