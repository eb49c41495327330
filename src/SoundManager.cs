/*
 * Keeps one audio manager alive across scene loads and plays sound effects on three separate
 * sources, so up to three effects can overlap, plus a looping background clip. Whether effects
 * play and how loud the background is follow the stored preferences at the moment of each call.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour 
{

	public AudioClip[] mSFX;
	public AudioClip[] mBGClips;
	public static SoundManager myInstance;
	public AudioSource mAudioSrc;
	public AudioSource mBgAudioSrc;

	public AudioSource mAudioSrcSplSfx;
	public AudioSource mAudioSrcSpl2Sfx;

	int mAudioSate = 1;

	// Use this for initialization
	void Awake ()
	{
	    if(myInstance == null)
        {
            // The first instance survives scene loads, and any later copy destroys its own
            // GameObject, so myInstance keeps pointing at the first one.
            myInstance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }

	}

	// Use this for initialization
	void Start () 
	{
	
	}
		
	public void playSfx (int clip)
	{
		if (PreferenceManager.isSFXEnabled) {
			mAudioSrc.clip = mSFX [clip];
			mAudioSrc.Play ();
		}
	}

	public void playSfxEx (int clip)
	{
		if (PreferenceManager.isSFXEnabled) {
			mAudioSrcSplSfx.clip = mSFX [clip];
			mAudioSrcSplSfx.Play ();
		}
	}

	public void playSfxEx2 (int clip)
	{
		if (PreferenceManager.isSFXEnabled) {
			mAudioSrcSpl2Sfx.clip = mSFX [clip];
			mAudioSrcSpl2Sfx.Play ();
		}
	}

	public void stopSfx ()
	{
		mAudioSrc.Stop ();
	}

	public void playBG (int whichSound)
	{
		var clip = mBGClips [whichSound];
        if (clip != null)
        {
			if (PreferenceManager.isBgSoundEnabled) {
				// When background sound is disabled, the clip still starts and loops at zero
				// volume.
				mBgAudioSrc.volume = 0.3f;
			} else {
				mBgAudioSrc.volume = 0f;
			}
            mBgAudioSrc.clip = clip;
            mBgAudioSrc.loop = true;
            mBgAudioSrc.Play();
        }
	}

	public void stopBGSound ()
	{
		mBgAudioSrc.Stop ();
	}

    public void mute()
    {
        // AudioListener.volume is global, so this silences every source, including effects.
        AudioListener.volume = 0;
    }

    public void unMute()
    {
        AudioListener.volume = 1;
    }

	public void stop()
	{
		if (mAudioSrc != null) {
			mAudioSrc.Stop ();
		}
	}
}
