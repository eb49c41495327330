/*
 * Builds each scene's objects in code, assigns the fields its behaviours read, and records in
 * mWires which behaviour method each clickable object stands for, with an optional default
 * argument. register maps scene names to builders, and build drops entries for destroyed objects
 * before running one. Commands reads mWires to resolve presses and to list the methods an object
 * offers, and leaves roots in mHidden out of path lookup and the screen. The title builder also
 * creates the sound, preference and other manager objects; game scenes look them up by name with
 * GameObject.Find and cope when none is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The scenes' loaders: each makes the objects of its scene with every field set, and fills the
/// click table (object -> behaviour, method, default argument) that Commands reads.
/// </summary>
public static class Scenes {

    /// <summary>
    /// One pressable action: the component to call, the method name and the argument used when the
    /// command gives none.
    /// </summary>
    public class Wire {
        public Component mTarget;
        public string mMethod;
        public object mArg;
    }

    /// <summary>
    /// Keyed by object; each object holds a list, so several methods could be wired to one object.
    /// </summary>
    public static Dictionary<GameObject, List<Wire>> mWires = new Dictionary<GameObject, List<Wire>>();
    public static HashSet<GameObject> mHidden = new HashSet<GameObject>();
    /// <summary>
    /// Labels for the four places on the result screen, in order.
    /// </summary>
    static readonly string[] ORDINALS = { "1st Place", "2nd Place", "3rd Place", "4th Place" };

    public static void register() {
        Engine.registerScene("TitleScene", () => build(title));
        // Both game scenes share one builder and differ only in the number of seats, 4 or 2.
        Engine.registerScene("GameScene", () => build(() => game(4)));
        Engine.registerScene("GameScene_2P", () => build(() => game(2)));
    }

    static void build(Action builder) {
        // Destroyed objects compare equal to null, so stale entries from earlier scenes are
        // removed; the keys are copied first because removing while enumerating the dictionary
        // would throw.
        foreach (var go in mWires.Keys.Where(g => g == null).ToList()) {
            mWires.Remove(go);
        }
        mHidden.RemoveWhere(g => g == null);
        builder();
    }

    // ---------------------------------------------------------------- helpers
    static GameObject make(string name, GameObject parent = null, bool active = true) {
        GameObject go = new GameObject(name);
        if (parent != null) {
            // Parented without keeping world position, so local transform values stay as set.
            go.transform.SetParent(parent.transform, false);
        }
        if (!active) {
            go.SetActive(false);
        }
        return go;
    }

    static T add<T>(string name, GameObject parent, bool active = true) where T : Component {
        return make(name, parent, active).AddComponent<T>();
    }

    static Sprite sprite(string name) {
        // Named so the screen can print the sprite's name.
        return new Sprite { name = name };
    }

    static Image img(string name, GameObject parent, string spriteName, bool active = true) {
        Image i = add<Image>(name, parent, active);
        // A null name leaves the image without a sprite.
        i.sprite = spriteName == null ? null : sprite(spriteName);
        return i;
    }

    static Text text(string name, GameObject parent, string value, bool active = true) {
        Text t = add<Text>(name, parent, active);
        t.text = value;
        return t;
    }

    static void wire(GameObject go, Component target, string method, object arg = null) {
        if (!mWires.ContainsKey(go)) {
            // The list is created on an object's first wire.
            mWires[go] = new List<Wire>();
        }
        mWires[go].Add(new Wire { mTarget = target, mMethod = method, mArg = arg });
    }

    static GameObject btn(string name, GameObject parent, Component target, string method, object arg = null, bool active = true) {
        GameObject go = make(name, parent, active);
        go.AddComponent<ButtonTap>();
        wire(go, target, method, arg);
        return go;
    }

    /// <summary>An inactive dialog whose "dlg" child opens by scaling up from 0.</summary>
    static GameObject dlg(string name, GameObject parent, out GameObject inner) {
        // The outer object starts inactive and the inner "dlg" starts at zero scale, so neither
        // appears on the screen until opened.
        GameObject go = make(name, parent, false);
        inner = make("dlg", go);
        inner.transform.localScale = Vector3.zero;
        return go;
    }

    static AudioClip[] clips(string prefix, int count) {
        // Always at least one clip, named prefix plus index, e.g. "sfx0".
        return Enumerable.Range(0, Math.Max(count, 1)).Select(i => new AudioClip { name = prefix + i }).ToArray();
    }

    // ---------------------------------------------------------------- TitleScene
    static void title() {
        make("PreferenceManager").AddComponent<PreferenceManager>();
        SoundManager sm = make("SoundMgr").AddComponent<SoundManager>();
        sm.mAudioSrc = add<AudioSource>("sfx", sm.gameObject);
        sm.mBgAudioSrc = add<AudioSource>("bg", sm.gameObject);
        sm.mAudioSrcSplSfx = add<AudioSource>("sfx2", sm.gameObject);
        sm.mAudioSrcSpl2Sfx = add<AudioSource>("sfx3", sm.gameObject);
        // One clip for each value up to the enum's highest, so any value used as an index has a
        // clip; a highest value of 5 gives 6 clips.
        sm.mSFX = clips("sfx", Enum.GetValues(typeof(STARTSWITCH)).Cast<int>().Max() + 1);
        sm.mBGClips = clips("music", 1);
        make("FBManager").AddComponent<FBManager>();
        make("AdHelper").AddComponent<AdHelper>();

        TitleScene ts = make("TitleScene").AddComponent<TitleScene>();
        GameObject root = ts.gameObject, d;
        ts.mSoundMgr = sm;
        GameObject tl = ts.mTitleLayout = make("TitleLayout", root);
        ts.mTitleImageAndroid = img("logo", tl, "logo", false).gameObject;
        ts.mTitleImageIos = img("logoIos", tl, "logoIos", false).gameObject;
        // Empty until the behaviour fills it.
        ts.Version = text("version", tl, "");
        ts.mProfileImage = add<RawImage>("profilePic", tl);
        // The profile picture is pressable without a ButtonTap, through its wire alone.
        wire(ts.mProfileImage.gameObject, ts, "onProfilePicTap");
        ts.mProfileName = text("profileName", tl, "");
        btn("play", tl, ts, "play");
        btn("local", tl, ts, "onPlayLocal");
        btn("multiplayer", tl, ts, "onPlayMultiplayer");
        btn("friends", tl, ts, "onPlayWithFriends");
        ts.mLogoutBtn = btn("facebook", tl, ts, "onFBBtnTap");
        SoundToggle st = make("SoundToggle", tl).AddComponent<SoundToggle>();
        st.mBgToggle = img("sound", st.gameObject, null);
        st.mSfxToggle = img("sfx", st.gameObject, null);
        wire(st.mBgToggle.gameObject, st, "toggleBG");
        wire(st.mSfxToggle.gameObject, st, "toggleSfx");
        img("arrow", tl, "arrow").gameObject.AddComponent<ArrowMove>();

        // Starts inactive, so its children cannot be found by path until it is shown.
        GameObject pl = ts.mProfileLayout = make("ProfileLayout", root, false);
        ProfileSelector ps = pl.AddComponent<ProfileSelector>();
        ps.mProfileImage = add<RawImage>("pic", pl);
        ps.mNameField = add<InputField>("name", pl);
        // Commands.type raises onEndEdit, which reaches onNameEdited through this listener.
        ps.mNameField.onEndEdit.AddListener(s => ps.onNameEdited());
        ps.mLogoutBtn = btn("facebook", pl, ps, "onLoginToFB");
        text("Text", ps.mLogoutBtn, "Login");
        ps.mScroller = add<ScrollRect>("avatars", pl);
        for (int i = 1; i <= 12; i++) {
            // Each avatar's number is its default argument, so pressing avatar3 with no ARG passes
            // 3.
            GameObject a = btn("avatar" + i, ps.mScroller.gameObject, ps, "onProfilePictureSelected", i);
            a.AddComponent<RawImage>().texture = Resources.Load<Texture>("avatars/" + i);
            // mAllProfiles holds the hidden "selected" marks in avatar order, starting with avatar
            // 1.
            ps.mAllProfiles.Add(img("selected", a, "selected", false));
        }
        btn("left", pl, ps, "onScrollLeft");
        btn("right", pl, ps, "onScrollRight");
        btn("continue", pl, ps, "onContinue");

        ts.mProfileDlg = dlg("ProfileDlg", root, out d);
        text("title", d, "Choose your avatar");
        // The two buttons differ only by default argument, "0m" or "0f".
        btn("male", d, ts, "onProfileSelected", "0m");
        btn("female", d, ts, "onProfileSelected", "0f");

        ts.mSelectPlayersDlg = dlg("SelectPlayersDlg", root, out d);
        // Toggles for 2, 3 and 4 players, stored at index n - 2.
        ts.mSelectPlayerToggles = new Toggle[3];
        for (int n = 2; n <= 4; n++) {
            Toggle t = add<Toggle>("players" + n, d);
            // The player count is kept as the toggle's tag.
            t.gameObject.tag = n.ToString();
            // The 2-player toggle starts on, and only its "bg" image is active.
            t.isOn = n == 2;
            img("bg", t.gameObject, "checked", n == 2);
            ts.mSelectPlayerToggles[n - 2] = t;
        }
        foreach (Toggle t in ts.mSelectPlayerToggles) {
            // The foreach variable is fresh each iteration, so every listener refers to its own
            // toggle.
            t.onValueChanged.AddListener(on => ts.onToggleValueChanged(t));
            // the toggle group: one on at a time
            t.onValueChanged.AddListener(on => {
                foreach (Toggle o in ts.mSelectPlayerToggles) {
                    // Turning one on turns the others off; their own listeners then run with on
                    // false and change nothing more.
                    if (on && o != t) { o.isOn = false; }
                }
            });
        }
        btn("ok", d, ts, "onNumOfPlayerSelcted");

        ts.mNoInternetDlg = dlg("NoInternetDlg", root, out d);
        text("msg", d, "No internet connection");
        btn("ok", d, ts, "onHideNoInternetDlg");

        ts.mPrivateRoomDlg = dlg("PrivateRoomDlg", root, out d);
        btn("create", d, ts, "onCreatePrivateRoom");
        btn("join", d, ts, "onShowJoinRoomDlg");

        ts.mPrivateRoomJoinDlg = dlg("JoinRoomDlg", root, out d);
        InputField code = add<InputField>("code", d);
        Text codeText = text("Text", code.gameObject, "");
        // The default argument is the Text inside the code field, which Commands.type also
        // updates, so typing a code and pressing join passes the typed code.
        btn("join", d, ts, "onJoinPrivateRoom", codeText);

        ts.mQuitDlg = dlg("QuitDlg", root, out d);
        text("msg", d, "Quit?");
        btn("yes", d, ts, "onQuitYES");
        btn("no", d, ts, "hideQuitDlg");
    }

    // ---------------------------------------------------------------- GameScene, GameScene_2P
    static void game(int seats) {
        GameObject root = make("GameScene");
        GameScene gs = root.AddComponent<GameScene>();
        // The PhotonManager sits on the same object as GameScene, which finds it with
        // GetComponent.
        PhotonManager pm = root.AddComponent<PhotonManager>();
        root.AddComponent<PhotonView>();
        pm.mGameComp = gs;

        Deck deck = gs.mDeck = make("Deck").AddComponent<Deck>();
        deck.mCardRoot = make("pile", deck.gameObject);
        GameObject prefabs = make("Prefabs");
        // The prefab holder is a hidden root, so the reference card never shows on the screen or
        // resolves by path.
        mHidden.Add(prefabs);
        deck.mRefCard = card(prefabs);
        // Thirteen rank sprites, named rank0 to rank12.
        for (int i = 0; i < 13; i++) {
            deck.RANKS.Add(sprite("rank" + i));
        }
        deck.mPlusTwo = sprite("plus2");
        deck.mPlusFour = sprite("plus4");
        deck.mWildCard = sprite("wild");
        deck.mPlusFourDraw = sprite("plus4draw");

        gs.mProfilePics = new List<GameObject>();
        gs.mPlayerNames = new List<Text>();
        gs.mHands = new List<GameObject>();
        gs.mTimers = new List<Timer>();
        gs.mUNOSigns = new List<GameObject>();
        gs.mSkipSigns = new List<GameObject>();
        // Every per-seat list is filled in seat order, so index s in each list belongs to seat s.
        for (int s = 0; s < seats; s++) {
            GameObject seat = make("seat" + s);
            GameObject pic = make("pic", seat);
            add<RawImage>("fb", pic, false);
            add<RawImage>("Image", pic);
            gs.mProfilePics.Add(pic);
            gs.mPlayerNames.Add(text("name", seat, ""));
            gs.mHands.Add(make("hand", seat));
            Timer t = add<Timer>("timer", seat);
            // Each timer's id is its seat number.
            t.mId = s;
            t.timerImage = img("fill", t.gameObject, "timer", false);
            gs.mTimers.Add(t);
            gs.mUNOSigns.Add(text("uno", seat, "UNO!", false).gameObject);
            gs.mSkipSigns.Add(text("skip", seat, "Skip", false).gameObject);
        }
        gs.mDiscardPile = make("discard");
        // A null parent makes it a root of its own.
        gs.mColorIndicator = img("colorIndicator", null, "color");
        gs.mStatusText = text("status", null, "");

        GameObject cd = gs.mColorDlg = make("ColorDlg", null, false);
        Color32[] colors = { Constants.COLOR_RED, Constants.COLOR_GREEN, Constants.COLOR_BLUE, Constants.COLOR_YELLOW };
        string[] names = { "red", "green", "blue", "yellow" };
        // The colour buttons carry their index 0 to 3 as default argument, in the same red, green,
        // blue, yellow order as GameScene.setColor, and their images are tinted so the screen
        // names the colour.
        for (int c = 0; c < 4; c++) {
            btn(names[c], cd, gs, "onColorSelected", c).AddComponent<Image>().color = colors[c];
        }
        // Starts hidden and has no default argument.
        gs.mUNOBtn = btn("UNOBtn", null, gs, "onUNOTap", null, false);
        text("Text", gs.mUNOBtn, "UNO");
        gs.mShareDlg = make("ShareDlg", null, false);
        text("msg", gs.mShareDlg, "Share this code with your friends");
        gs.mRoomCodeText = text("code", gs.mShareDlg, "");
        gs.mAlertDlg = make("AlertDlg", null, false);
        gs.mAlertText = text("msg", gs.mAlertDlg, "");
        btn("ok", gs.mAlertDlg, gs, "onAlertOk");

        gs.mResultScreen = result(gs);
        gs.mChatComp = chat(pm);
    }

    /// <summary>The card prefab: face images, the back (shown) and the disabled overlay (hidden).</summary>
    static GameObject card(GameObject parent) {
        GameObject go = make("Card", parent);
        Card c = go.AddComponent<Card>();
        c.color = img("color", go, "face");
        c.imageC = img("imageC", go, null);
        c.imageLT = img("imageLT", go, null);
        c.imageRB = img("imageRB", go, null);
        // A new card starts face down with its overlay hidden.
        c.cardState = img("cardState", go, "dim", false).gameObject;
        c.cardBack = img("cardBack", go, "back");
        return go;
    }

    static ResultScreen result(GameScene gs) {
        ResultScreen rs = make("Result").AddComponent<ResultScreen>();
        GameObject r = rs.gameObject;
        rs.mBg = img("bg", r, "resultBg", false).gameObject;
        rs.mConfetti = img("confetti", r, "confetti", false).gameObject;
        rs.mWinner = make("winner", r);
        // Zero scale keeps the winner panel off the screen until it is scaled up.
        rs.mWinner.transform.localScale = Vector3.zero;
        rs.mWinnerImage = add<RawImage>("pic", rs.mWinner);
        rs.mWinnerFBImage = add<RawImage>("fb", rs.mWinner, false);
        rs.mWinnerFBImageBorder = img("border", rs.mWinner, "border", false).gameObject;
        rs.mGlow = img("glow", rs.mWinner, "glow", false).gameObject;
        text("title", rs.mWinner, "You won!");
        GameObject[] places = new GameObject[4], glows = new GameObject[4];
        for (int i = 0; i < 4; i++) {
            // Only the first place starts inactive; places sit at x -800 and y 200, 50, -100,
            // -250, level with their targets at x 0.
            GameObject p = places[i] = make("place" + (i + 1), r, i != 0);
            p.transform.localPosition = new Vector3(-800, 200 - 150 * i, 0);
            rs.mProfileImages.Add(add<RawImage>("pic", p));
            rs.mFBProfileImages.Add(add<RawImage>("fb", p, false));
            rs.mProfileNames.Add(text("name", p, ""));
            // Stored at (i + 3) % 4: place1's glow goes to index 3, place2's to 0, place3's to 1,
            // place4's to 2.
            glows[(i + 3) % 4] = img("glow", p, "glow", false).gameObject;
            // Each place's label sits in a child named "Image (2)".
            text("score", make("Image (2)", p), ORDINALS[i]);
            GameObject target = make("target" + (i + 1), r);
            target.transform.localPosition = new Vector3(0, 200 - 150 * i, 0);
            rs.mOtherPlayerTargets.Add(target);
        }
        // glow k marks standing k + 2 (ResultScreen.showMyGlow); the 1st place's comes last
        rs.mGlows.AddRange(glows);
        rs.m1stPlace = places[0];
        rs.m2ndPlace = places[1];
        rs.m3rddPlace = places[2];
        rs.m4thPlace = places[3];
        rs.mYouLostText = text("youLost", r, "You lost", false).gameObject;
        rs.mContinueBtn = btn("continue", r, gs, "onContinue", null, false);
        // The whole result screen starts inactive.
        r.SetActive(false);
        return rs;
    }

    static ChatComp chat(PhotonManager pm) {
        ChatComp cc = make("Chat").AddComponent<ChatComp>();
        GameObject c = cc.gameObject;
        cc.mPhotonMgr = pm;
        // Looked up by name; null when no such object exists.
        GameObject smgr = GameObject.Find("SoundMgr");
        cc.mSoundMgr = smgr != null ? smgr.GetComponent<SoundManager>() : null;
        cc.mChatRoot = make("panel", c);
        // The chat panel starts off to the right at x 800.
        cc.mChatRoot.transform.localPosition = new Vector3(800, 0, 0);
        cc.mChatArea = add<TMP_Text>("log", cc.mChatRoot);
        cc.mChatArea.text = "";
        cc.mChatInput = add<TMP_InputField>("input", cc.mChatRoot);
        cc.mScorllRect = add<ScrollRect>("scroll", cc.mChatRoot);
        btn("send", cc.mChatRoot, cc, "onChatSubmit");
        cc.mChatInTarget = make("inTarget", c);
        GameObject b = btn("chatBtn", c, cc, "toggleChat");
        cc.mChatClosedImage = img("closed", b, "chatClosed").gameObject;
        cc.mChatOpenedImage = img("opened", b, "chatOpened", false).gameObject;
        cc.mChatIcon = img("icon", b, "chat");
        // The unread ticker starts hidden at "0".
        cc.mTicker = make("ticker", b, false);
        text("count", cc.mTicker, "0");
        return cc;
    }
}
