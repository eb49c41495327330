/*
 * Turns one typed line into an action: quitting, waiting a number of frames, pressing a key,
 * typing into a field or toggle, or calling a method on an object reached by a slash path. After
 * the action it runs one engine frame and returns a text view of the visible object tree. press
 * looks the method up first in the Scenes wire table and otherwise by reflection over the game's
 * MonoBehaviour types. find and print walk the same active roots, and print folds runs of
 * identical leaf lines into one counted line. The static clock in frame is shared by every caller,
 * so a real-time delta is measured from whichever frame ran last, here or in the main loop.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Typed commands stand in for touches: "PATH METHOD [ARG]", "type PATH TEXT", "key KEY",
/// "wait SECONDS", "quit". Each runs, then one frame, and returns the screen.
/// </summary>
public class Commands {

    /// <summary>
    /// The fixed step of 1/30 s: wait converts seconds to frames with it, and frame uses it outside
    /// real time and on the very first frame.
    /// </summary>
    public const float FRAME = 1f / 30f;
    /// <summary>
    /// When true, wait sleeps between its frames and every frame takes the measured time since the
    /// last one as its delta.
    /// </summary>
    public bool mRealTime = true;
    /// <summary>
    /// Set only by "quit"; the main loop stops when it sees it.
    /// </summary>
    public bool mQuit;

    public string execute(string line) {
        line = line.Trim();
        // At most three words, so the third keeps its spaces: "type a/b hello world" gives the
        // text "hello world"; repeated spaces between words are dropped.
        string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string msg = null;
        try {
            // An empty line does nothing here but still runs a frame and returns the screen.
            if (w.Length == 0) {
            } else if (w[0] == "quit") {
                mQuit = true;
                // quit returns at once, without the trailing frame or a screen.
                return "";
            } else if (w[0] == "wait") {
                // Seconds to frames: "wait 1" gives 30, so the loop runs 29 and the frame after
                // the try makes 30; "wait 0" still runs that one frame. A missing or unparsable
                // number throws and is reported as an error.
                int frames = (int)Math.Round(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture) / FRAME);
                for (int i = 0; i < frames - 1; i++) {
                    // The cast truncates 33.3 ms to 33 ms of sleep per frame.
                    if (mRealTime) { Thread.Sleep((int)(FRAME * 1000)); }
                    frame(mRealTime);
                }
            } else if (w[0] == "key") {
                // The key name is matched ignoring case, so "space" and "Space" give the same
                // KeyCode; an unknown name throws and is reported.
                Engine.pressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
            } else if (w[0] == "type") {
                // "type PATH" with no text sets an empty value.
                type(find(w[1]), w.Length > 2 ? w[2] : "");
            } else if (w.Length >= 2) {
                // Any other line with at least two words is read as PATH METHOD [ARG].
                press(find(w[0]), w[1], w.Length > 2 ? w[2] : null);
            } else {
                msg = "usage: PATH METHOD [ARG] | type PATH TEXT | key KEY | wait SECONDS | quit";
            }
        } catch (Exception e) {
            // Reflection wraps an exception thrown inside the called method; the inner one is
            // shown so the message is the method's own.
            msg = "error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message;
        }
        // Runs even after an error, so the returned screen shows whatever the command changed
        // before failing.
        frame(mRealTime);
        return (msg != null ? msg + "\n" : "") + screen();
    }

    /// <summary>
    /// Shared by all frames, whether they come from commands or from the main loop.
    /// </summary>
    static readonly Stopwatch mClock = Stopwatch.StartNew();
    /// <summary>
    /// Zero until the first frame, which therefore gets FRAME even in real time.
    /// </summary>
    static double mLastFrame;

    // a frame of FRAME seconds, or in real time as long as the time since the last one, as the engine's
    public static void frame(bool realTime = false) {
        double now = mClock.Elapsed.TotalSeconds;
        // In real time the delta is the gap since the last frame, e.g. frames at 1.00 s and 1.05 s
        // give 0.05.
        float deltaTime = realTime && mLastFrame > 0 ? (float)(now - mLastFrame) : FRAME;
        mLastFrame = now;
        try {
            // Exceptions from the engine are printed to the console, not returned, so one failing
            // behaviour does not end the loop.
            Engine.runFrame(deltaTime);
        } catch (Exception e) {
            Console.WriteLine("error in frame: " + e);
        }
    }

    // ---------------------------------------------------------------- input
    void type(GameObject go, string value) {
        // Checked in this order: an object with a Toggle is treated as a toggle even if it also
        // has a field.
        Toggle toggle = go.GetComponent<Toggle>();
        InputField field = go.GetComponent<InputField>();
        TMP_InputField tmp = go.GetComponent<TMP_InputField>();
        if (toggle != null) {
            // Only the exact word "on" turns it on; any other text turns it off.
            toggle.isOn = value == "on";
        } else if (field != null) {
            field.text = value;
            // The child "Text" is updated too because other code holds that Text, e.g. the join
            // button's default argument in Scenes, and shown() skips it so the value is not
            // printed twice.
            Transform shown = go.transform.Find("Text");
            if (shown != null && shown.GetComponent<Text>() != null) {
                shown.GetComponent<Text>().text = value;
            }
            // Fires the end-of-edit listeners as a finished edit would, e.g. the profile name
            // field's onNameEdited.
            field.onEndEdit.Invoke(value);
        } else if (tmp != null) {
            // For this kind of field only the text is set; no event is raised.
            tmp.text = value;
        } else {
            throw new Exception(go.name + " takes no typing");
        }
    }

    /// <summary>A press: OnMouseDown, OnMouseUp, then METHOD on the wired behaviour or on one of the object's own.</summary>
    void press(GameObject go, string method, string arg) {
        go.SendMessage("OnMouseDown");
        go.SendMessage("OnMouseUp");
        List<Scenes.Wire> wires;
        // The first wire with the same method name wins; others on the same object with that name
        // are never reached.
        Scenes.Wire wire = Scenes.mWires.TryGetValue(go, out wires) ? wires.FirstOrDefault(x => x.mMethod == method) : null;
        Component target = wire != null ? wire.mTarget : null;
        MethodInfo m = null;
        if (target == null) {
            // Without a wire, every MonoBehaviour type in the game's assembly is tried, and the
            // first that both has the method and is attached to the object becomes the target.
            foreach (Type t in typeof(GameScene).Assembly.GetTypes().Where(x => typeof(MonoBehaviour).IsAssignableFrom(x))) {
                if ((m = lookup(t, method, arg != null)) != null && (target = component(go, t)) != null) { break; }
            }
            // lookup may have succeeded on a type the object lacks, so m is dropped when no
            // component was found.
            m = target != null ? m : null;
        } else {
            // With a wire, the one-parameter overload is preferred when either the command or the
            // wire supplies an argument.
            m = lookup(target.GetType(), method, arg != null || wire.mArg != null);
        }
        if (m == null) {
            throw new Exception("no " + method + " at " + go.name);
        }
        object[] args = new object[0];
        if (m.GetParameters().Length == 1) {
            // A one-parameter method gets the typed argument converted to its type, else the
            // wire's default, else null; e.g. pressing avatar3 with no ARG passes the wired 3.
            args = new[] { arg != null ? convert(arg, m.GetParameters()[0].ParameterType) : wire != null ? wire.mArg : null };
        }
        // Non-public methods can be called too, since lookup includes them.
        m.Invoke(target, args);
    }

    static Component component(GameObject go, Type type) {
        // GetComponent<T> called by reflection because the component type is known only at run
        // time.
        return (Component)typeof(GameObject).GetMethod("GetComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
    }

    static MethodInfo lookup(Type t, string name, bool withArg) {
        var all = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(x => x.Name == name && x.GetParameters().Length <= 1).ToList();
        // Prefers the arity asked for, else any match, so an ARG given to a parameterless method
        // is ignored rather than failing.
        return all.FirstOrDefault(x => x.GetParameters().Length == (withArg ? 1 : 0)) ?? all.FirstOrDefault();
    }

    static object convert(string arg, Type type) {
        // Tried in order: string as is, GameObject by path, a component on the object at that
        // path, enum by name ignoring case, then a culture-independent conversion such as "0.5" to
        // float.
        if (type == typeof(string)) { return arg; }
        if (type == typeof(GameObject)) { return find(arg); }
        if (typeof(Component).IsAssignableFrom(type)) { return component(find(arg), type); }
        if (type.IsEnum) { return Enum.Parse(type, arg, true); }
        return Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    // ---------------------------------------------------------------- paths
    static List<GameObject> children(GameObject go) {
        var list = new List<GameObject>();
        // A card is printed as one line by shown(), so its face, back and overlay children are not
        // listed.
        if (go.GetComponent<Card>() != null) {
            return list;
        }
        foreach (Transform t in go.transform) {
            // Only active children with nonzero x scale are listed, so a dialog's "dlg" child or
            // the result's winner stays off the screen until scaled up.
            if (t.gameObject.activeSelf && t.localScale.x != 0) { list.Add(t.gameObject); }
        }
        return list;
    }

    static List<GameObject> roots() {
        // Roots in Scenes.mHidden, such as the prefab holder, are left out of both the screen and
        // path lookup.
        return Engine.roots.Where(g => g.activeSelf && !Scenes.mHidden.Contains(g)).ToList();
    }

    /// <summary>"a/b#2/c": among active objects; "#k" is the k-th of same-named siblings, "#-1" the last.</summary>
    public static GameObject find(string path) {
        List<GameObject> level = roots();
        GameObject go = null;
        foreach (string seg in path.Split('/')) {
            // The last '#' splits name from index, so "card#2" means the third active "card" among
            // its siblings.
            int hash = seg.LastIndexOf('#');
            string name = hash < 0 ? seg : seg.Substring(0, hash);
            int k = hash < 0 ? 0 : int.Parse(seg.Substring(hash + 1));
            List<GameObject> same = level.Where(g => g.name == name).ToList();
            // Negative indexes count from the end: "#-1" among three gives 2.
            if (k < 0) { k += same.Count; }
            if (k < 0 || k >= same.Count) {
                throw new Exception("no object " + path);
            }
            go = same[k];
            // The next level is all active children; unlike children(), neither scale nor cards
            // cut it off.
            level = go.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.gameObject).ToList();
        }
        return go;
    }

    // ---------------------------------------------------------------- screen
    public static string screen() {
        var sb = new StringBuilder();
        print(roots(), "", sb);
        return sb.ToString();
    }

    static void print(List<GameObject> objs, string prefix, StringBuilder sb) {
        // Names used more than once at a level get a "#k" suffix, k counting from 0 in sibling
        // order as find does.
        var counts = objs.GroupBy(g => g.name).ToDictionary(g => g.Key, g => g.Count());
        var seen = new Dictionary<string, int>();
        string runKey = null, runLine = null;
        int run = 0;
        foreach (GameObject go in objs) {
            int k = seen.TryGetValue(go.name, out k) ? k : 0;
            seen[go.name] = k + 1;
            string path = prefix + go.name + (counts[go.name] > 1 ? "#" + k : "");
            string value = shown(go);
            var sub = new StringBuilder();
            print(children(go), path + "/", sub);
            // Only leaves with a value get a key, made of name and value, so two leaves compare
            // equal only if both match.
            string key = sub.Length == 0 && value != "" ? go.name + "\n" + value : null;
            // Consecutive equal leaves are folded: three face-down cards print as
            // "seat1/hand/Card#0 back x3", with the first card's path.
            if (key != null && key == runKey) {
                run++;
                continue;
            }
            // A different object ends the current run, which is written out first.
            flush(sb, runLine, run);
            runKey = key;
            runLine = key != null ? path + " " + value : null;
            run = 1;
            // An object with children or no value is printed at once with its subtree, and it ends
            // any run.
            if (key == null) {
                if (value != "") { sb.AppendLine(path + " " + value); }
                sb.Append(sub);
            }
        }
        flush(sb, runLine, run);
    }

    static void flush(StringBuilder sb, string line, int run) {
        // The " xN" suffix appears only for runs longer than one.
        if (line != null) { sb.AppendLine(line + (run > 1 ? " x" + run : "")); }
    }

    /// <summary>
    /// Indexed by the card's colour value, and its first four entries follow the order of
    /// colorName's table.
    /// </summary>
    static readonly string[] COLORS = { "red", "green", "blue", "yellow", "black", "none" };

    public static string shown(GameObject go) {
        var parts = new List<string>();
        Card card = go.GetComponent<Card>();
        if (card != null) {
            // A face-down card shows only "back".
            if (card.cardBack.gameObject.activeSelf) { return "back"; }
            // The face is the rank for plain cards, "+2" or "+4" for draw cards, and the action's
            // name otherwise.
            string face = card.ACTION == Constants.ACTION_CARDS.None ? card.RANK.ToString()
                : card.ACTION == Constants.ACTION_CARDS.PluseTwo ? "+2"
                : card.ACTION == Constants.ACTION_CARDS.PlusFour ? "+4" : card.ACTION.ToString();
            // "(dim)" marks a card whose cardState overlay is active.
            return COLORS[(int)card.COLOR] + " " + face + (card.cardState.activeSelf ? " (dim)" : "");
        }
        Text text = go.GetComponent<Text>();
        // A Text inside an InputField is skipped because the field's own value is printed in
        // brackets.
        if (text != null && (go.transform.parent == null || go.transform.parent.GetComponent<InputField>() == null)) {
            parts.Add(quote(text.text));
        }
        TMP_Text tmpText = go.GetComponent<TMP_Text>();
        if (tmpText != null) { parts.Add(quote(tmpText.text)); }
        InputField field = go.GetComponent<InputField>();
        if (field != null) { parts.Add("[" + field.text + "]"); }
        TMP_InputField tmpField = go.GetComponent<TMP_InputField>();
        if (tmpField != null) { parts.Add("[" + tmpField.text + "]"); }
        Image image = go.GetComponent<Image>();
        if (image != null) {
            if (image.sprite != null) { parts.Add(image.sprite.name); }
            string c = colorName(image.color);
            if (c != null) { parts.Add(c); }
            // A partial fill is shown as a percentage, e.g. 0.25 prints "25%".
            if (image.fillAmount < 1f) { parts.Add((int)Math.Round(image.fillAmount * 100) + "%"); }
        }
        RawImage raw = go.GetComponent<RawImage>();
        if (raw != null && raw.texture != null) { parts.Add(raw.texture.name); }
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null) { parts.Add(toggle.isOn ? "on" : "off"); }
        AudioSource audio = go.GetComponent<AudioSource>();
        if (audio != null && audio.isPlaying) {
            parts.Add("playing " + audio.clip.name + (audio.volume == 0 ? " (muted)" : ""));
        }
        List<Scenes.Wire> wires;
        if (Scenes.mWires.TryGetValue(go, out wires)) {
            // The wired method names in brackets show what can be pressed on the object.
            parts.Add("[" + string.Join(", ", wires.Select(x => x.mMethod)) + "]");
        }
        return string.Join(" ", parts);
    }

    static string quote(string s) {
        // Newlines become " | " so each object stays on one line; null prints as "".
        return "\"" + (s ?? "").Replace("\n", " | ") + "\"";
    }

    static string colorName(Color c) {
        // A fully transparent colour gets no name.
        if (c.a == 0) { return null; }
        Color32[] all = { Constants.COLOR_RED, Constants.COLOR_GREEN, Constants.COLOR_BLUE, Constants.COLOR_YELLOW };
        // Channels are rounded to bytes and must match a game colour exactly; pure black is named,
        // and any other colour adds nothing.
        int r = (int)Math.Round(c.r * 255), g = (int)Math.Round(c.g * 255), b = (int)Math.Round(c.b * 255);
        for (int i = 0; i < all.Length; i++) {
            if (all[i].r == r && all[i].g == g && all[i].b == b) { return COLORS[i]; }
        }
        return r == 0 && g == 0 && b == 0 ? "black" : null;
    }
}
