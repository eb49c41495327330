/*
 * Shows the background-music and sound-effect preferences as toggle icons and flips them on tap.
 * Start looks up the sound manager by object name and paints both icons. Each toggle plays a click
 * effect if the manager was found, inverts its stored flag and repaints. The music toggle also
 * raises a static event so listeners can start or stop playback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SoundToggle : MonoBehaviour {

    public Image mSfxToggle;
    public Image mBgToggle;
    private SoundManager mSoundMgr;
    /// <summary>
    /// Starts with an empty handler, so raising it with no outside subscribers does nothing.
    /// </summary>
    public static event Action<bool> onToggleBg = delegate { };

    
    void Start()
    {
        GameObject smgr = GameObject.Find("SoundMgr");
        if (smgr != null)
        {
            mSoundMgr = smgr.GetComponent<SoundManager>();
        }

        updateSoundState();
    }

    /// <summary>
    /// Both icons are repainted on every call, with sprites loaded from Resources by name, so one
    /// method serves both toggles and the initial paint.
    /// </summary>
    private void updateSoundState()
    {
        if (PreferenceManager.isBgSoundEnabled)
        {
            mBgToggle.sprite = Resources.Load<Sprite>("Sound");
        }
        else
        {
            mBgToggle.sprite = Resources.Load<Sprite>("Sound_Off");
        }

        if (PreferenceManager.isSFXEnabled)
        {
            mSfxToggle.sprite = Resources.Load<Sprite>("Sfx");
        }
        else
        {
            mSfxToggle.sprite = Resources.Load<Sprite>("Sfx_Off");
        }
    }

    public void toggleSfx()
    {
        if(mSoundMgr != null)
        {
            mSoundMgr.playSfx(0);
        }

        // The flag is flipped before the repaint, so the icon shows the new state.
        PreferenceManager.isSFXEnabled = !PreferenceManager.isSFXEnabled;
        updateSoundState();
    }

    public void toggleBG()
    {
        if (mSoundMgr != null)
        {
            mSoundMgr.playSfx(0);
        }

        PreferenceManager.isBgSoundEnabled = !PreferenceManager.isBgSoundEnabled;
        updateSoundState();

        // Listeners receive the new value, where true means music is now enabled.
        if(onToggleBg != null)
        {
            onToggleBg(PreferenceManager.isBgSoundEnabled);
        }
    }
}
