/*
 * Drives the title screen: background music, the profile panel, mode choice, and a set of scaled
 * pop-up dialogs. Start resets the static mode flags in Constants, then shows either the profile
 * selector or the title layout. Mode buttons set Constants flags and the player count before
 * loading the game scene. Two flags track what is open: isShowingProfile and mIsShowingDlg, which
 * together decide what the back key closes. Facebook events subscribed in OnEnable update the
 * profile picture and name. A name fetched from Facebook replaces the stored name only if the
 * player has not edited it.
 */
using UnityEngine;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine.UI;

public class TitleScene : MonoBehaviour 
{
	public GameObject mProfileDlg;
	public SoundManager mSoundMgr;
	public GameObject mSelectPlayersDlg;
	public Toggle[] mSelectPlayerToggles;
	public GameObject mNoInternetDlg;
	public GameObject mPrivateRoomDlg;
	public GameObject mPrivateRoomJoinDlg;
	public GameObject mTitleImageAndroid, mTitleImageIos;
	public GameObject mQuitDlg;
    public Text Version;
	
	/// <summary>
	/// Set when any dialog is shown; the back key closes all dialogs while it is set.
	/// </summary>
	private bool mIsShowingDlg;
	public GameObject mLogoutBtn;

    private FBManager mFacebookMgr;
    public RawImage mProfileImage;
    public Text mProfileName;
	public GameObject mTitleLayout, mProfileLayout;
	/// <summary>
	/// True while the profile layout replaces the title layout; it takes precedence on back press.
	/// </summary>
	private bool isShowingProfile = false;
	/// <summary>
	/// Subscriptions are paired with removals in OnDisable, so the static events never call into a
	/// disabled title screen.
	/// </summary>
	void OnEnable() 
    {
        SoundToggle.onToggleBg += onBgSoundStateChanged;
        FBManager.onFBLoginSuccess += onFBLoginSuccess;
        FBManager.onFBLoginFailure += onFBLoginFailure;
        FBManager.onFBLogoutSuccess += onFBLogoutSuccess;
        FBManager.onFBNameRecvd += onPlayerFBNameRecvd;
    }
    
    void OnDisable() 
    {
        SoundToggle.onToggleBg -= onBgSoundStateChanged;
        FBManager.onFBLoginSuccess -= onFBLoginSuccess;
        FBManager.onFBLoginFailure -= onFBLoginFailure;
        FBManager.onFBLogoutSuccess -= onFBLogoutSuccess;
        FBManager.onFBNameRecvd -= onPlayerFBNameRecvd;
    }

    
    // Use this for initialization
    void Start ()
    {
        mTitleImageAndroid.SetActive(true);
        GameObject smgr = GameObject.Find ("SoundMgr");
        if (smgr != null) 
        {
            mSoundMgr = smgr.GetComponent<SoundManager>();
        }

        playBG();
        GameObject fbmgr = GameObject.Find("FBManager");
        if (fbmgr != null)
        {
            mFacebookMgr = fbmgr.GetComponent<FBManager>();
        }

		// Clears mode flags left over from an earlier game before any choice is made.
		Constants.CREATE_PVT_ROOM = false;
		Constants.PLAY_LOCAL = false;
		Constants.PLAY_WITH_FRIENDS = false;
		resetNames();

        // A first run with no profile goes straight to the profile selector instead of the title.
        if (!PreferenceManager.isProfileSet)
        {
            mTitleLayout.SetActive(false);
            mProfileLayout.SetActive(true);
            isShowingProfile = true;
            mProfileLayout.GetComponent<ProfileSelector>().show();
        }
        else
        {
            mTitleLayout.SetActive(true);
            mProfileLayout.SetActive(false);
  
            loadProfilePic();
        }
        Version.text = "Version " + Application.version;
	}

	void resetNames()
	{
		// Restores the four default entries of Constants.mNames on every start of the title
		// screen.
		Constants.mNames = new string[4] { "Harry", "Kate", "Shirley", "William" };
	}

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			onBackPressed();
		}
	}

	/// <summary>
	/// Closes the profile panel first, then any open dialogs, and quits only when nothing is open.
	/// </summary>
	public void onBackPressed()
	{
        if (isShowingProfile)
        {
            mTitleLayout.SetActive(true);
            mProfileLayout.SetActive(false);
            loadProfilePic();
            isShowingProfile = false;
        }
        else if (mIsShowingDlg)
		{
			// All four closing calls run whatever is open; each hide animates its own dialog to
			// zero scale.
			mSelectPlayersDlg.SetActive(false);
			mIsShowingDlg = false;
			hideCreateRoomDlg();
			hideJoinRoomDlg();
			hideQuitDlg();
		} 
		else 
		{
			Application.Quit();
		}
	}

    /// <summary>
    /// Handler for SoundToggle's music event: true starts track 0, false stops the music.
    /// </summary>
    void onBgSoundStateChanged(bool val)
    {
        if(val)
        {
            mSoundMgr.playBG(0);
        }
        else
        {
            mSoundMgr.stopBGSound();
        }
    }

	private void playBG()
	{
        if (PreferenceManager.isBgSoundEnabled)
		{
			mSoundMgr.playBG(0);
		}
		else
		{
			Debug.Log("no sound");
		}
	}

	public void play()
	{
		mSoundMgr.playSfx(0);
        // The profile dialog is offered once; showProfileDlg clears isFirstLaunch, and the
        // play-type step follows after it closes.
        if (PreferenceManager.isFirstLaunch)
        {
            showProfileDlg();
        }
        else
        {
            showPlayTypeDlg();
        }
	}

    public void onProfileSelected(string name)
    {
        mSoundMgr.playSfx(0);
        PreferenceManager.playerAvatar = name;
        hideProfileDlg();
    }

	private void showPlayTypeDlg()
	{
		// Only marks a dialog as open; it shows nothing itself.
		mIsShowingDlg = true;
	}

	public void onNumOfPlayerSelcted()
	{
		mSoundMgr.playSfx(0);
		Toggle tog = getSelectedToggle();
		// The selected toggle's tag holds the player count as text, e.g. "2" loads the two-player
		// scene and any other number loads the standard one.
		int num = int.Parse(tog.tag);
		Constants.PLAY_LOCAL = false;
        Constants.JOIN_PVT_ROOM = false;
		Constants.NUM_OF_PLAYERS = num;
        if (num == 2) { Application.LoadLevel("GameScene_2P"); }
        else { Application.LoadLevel("GameScene"); }
	}

	public void onPlayLocal()
	{
		mSoundMgr.playSfx(0);
		loadGameScene();
	}

	public void onPlayMultiplayer()
	{
		mSoundMgr.playSfx (0);
		if (isInternetAvailable ()) {
            Constants.PLAY_WITH_FRIENDS = false;
            showSlectPlayerDlg();
		} else {
			showNoInternetDlg();
		}
	}

	public void onPlayWithFriends()
	{
		mSoundMgr.playSfx (0);
		if (isInternetAvailable ()) {
            Constants.PLAY_WITH_FRIENDS = true;
			showCreatePrivateRoomDlg ();
		} else {
			showNoInternetDlg ();
		}
	}

	private void showSlectPlayerDlg()
	{
		mIsShowingDlg = true;
		mSelectPlayersDlg.SetActive (true);
		GameObject dlg = mSelectPlayersDlg.transform.Find ("dlg").gameObject;
		dlg.transform.DOScale (new Vector3 (1, 1, 1), 0.3f);
	}

	private void loadGameScene()
	{
		Constants.PLAY_LOCAL = true;
        Constants.JOIN_PVT_ROOM = false;
        Constants.PLAY_WITH_FRIENDS = false;
        Constants.NUM_OF_PLAYERS = 4;
        Application.LoadLevel("GameScene");

    }

    private void showProfileDlg()
    {
        if(PreferenceManager.isFirstLaunch)
        {
            mProfileDlg.SetActive(true);
            GameObject dlg = mProfileDlg.transform.Find("dlg").gameObject;
            dlg.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.4f);
            PreferenceManager.isFirstLaunch = false;
        }
    }

    private void hideProfileDlg()
    {
        GameObject dlg = mProfileDlg.transform.Find("dlg").gameObject;
        // The dialog is deactivated only after the shrink animation ends, and onProfileHidden then
        // opens the play-type step.
        dlg.transform.DOScale(new Vector3(0.0f, 0.0f, 0.0f), 0.4f).OnComplete(onProfileHidden);
    }

    void onProfileHidden()
    {
        mProfileDlg.SetActive(false);
        showPlayTypeDlg();
    }

	/// <summary>
	/// Checks only the first three toggles and returns the first one switched on.
	/// </summary>
	private Toggle getSelectedToggle()
	{
		int selIndx = -1;
		for (int i=0;i<3 ;i++ )
		{
			Toggle tog = mSelectPlayerToggles[i];
            if (tog.isOn)
			{
				selIndx = i;
				break;
			}
		}

		return mSelectPlayerToggles[selIndx];
	}
    
	public void onFBBtnTap()
	{
		mSoundMgr.playSfx (0);
		isShowingProfile = false;
		if (isInternetAvailable ()) {
			mFacebookMgr.onFBBtnTap ();
		} 
		else 
		{
			showNoInternetDlg ();
		}
	}
	
	public void onFBLoginSuccess()
	{
        // Clearing both change flags lets the Facebook picture and name replace the local choices
        // in loadProfilePic.
        PreferenceManager.isProfilePicChanged = false;
        PreferenceManager.isProfileNameChanged = false;

        loadProfilePic();
	}

	public void onFBLoginFailure()
	{

	}

    public void onFBLogoutSuccess()
    {
        // Reverts to the stored local avatar and the name "Guest".
        onFBLogout(PreferenceManager.profileID);
    }
	
	public void onToggleValueChanged(Toggle parent)
	{
		// Each toggle's child named "bg" serves as its highlight and follows the toggle state.
		GameObject bg = parent.transform.Find ("bg").gameObject;
		
		if (parent.isOn) 
		{
			bg.SetActive(true);
		} 
		else 
		{
			bg.SetActive (false);
		}
	}
	
	public void onHideNoInternetDlg()
	{
		mSoundMgr.playSfx(0);
		GameObject dlg = mNoInternetDlg.transform.Find ("dlg").gameObject;
		// Deactivation and clearing the dialog flag wait until the shrink animation completes.
		dlg.transform.DOScale (new Vector3 (0, 0, 0), 0.3f).OnComplete (() => 
          {
              mNoInternetDlg.SetActive(false);
              mIsShowingDlg = false;
          });
	}

    public void showNoInternetDlg()
	{
		mNoInternetDlg.SetActive (true);
		GameObject dlg = mNoInternetDlg.transform.Find ("dlg").gameObject;
		dlg.transform.DOScale (new Vector3 (1, 1, 1), 0.4f);
		mIsShowingDlg = true;
	}

	/// <summary>
	/// Reads only Unity's reachability state, so a reachable network does not prove a server
	/// responds.
	/// </summary>
	public static bool isInternetAvailable()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable) 
		{
			return false;
		} 
		else 
		{
			return true;
		}
	}

	public void showCreatePrivateRoomDlg()
    {
		mPrivateRoomDlg.SetActive (true);
		GameObject dlg = mPrivateRoomDlg.transform.Find ("dlg").gameObject;
		dlg.transform.DOScale (new Vector3 (1, 1, 1), 0.4f);
		mIsShowingDlg = true;
	}

	public void hideCreateRoomDlg()
    {
		GameObject dlg = mPrivateRoomDlg.transform.Find ("dlg").gameObject;
		// Leaves mIsShowingDlg as it is; onCreatePrivateRoom goes straight on to the player-count
		// dialog.
		dlg.transform.DOScale (new Vector3 (0, 0, 0), 0.3f).OnComplete (() => 
		{
			mPrivateRoomDlg.SetActive (false);
		});
	}

	public void onCreatePrivateRoom()
	{
		mSoundMgr.playSfx (0);
		Constants.CREATE_PVT_ROOM = true;
        Constants.JOIN_PVT_ROOM = false;
		hideCreateRoomDlg ();
		showSlectPlayerDlg ();
	}

	public void onShowJoinRoomDlg()
	{
		mSoundMgr.playSfx (0);
		Constants.CREATE_PVT_ROOM = false;
        Constants.JOIN_PVT_ROOM = true;
		mPrivateRoomJoinDlg.SetActive (true);
		GameObject dlg = mPrivateRoomJoinDlg.transform.Find ("dlg").gameObject;
		dlg.transform.DOScale (new Vector3 (1, 1, 1), 0.4f);
	}

	public void hideJoinRoomDlg()
    {
		GameObject dlg = mPrivateRoomJoinDlg.transform.Find ("dlg").gameObject;
		dlg.transform.DOScale (new Vector3 (0, 0, 0), 0.3f).OnComplete (() => 
		{
			mPrivateRoomJoinDlg.SetActive (false);
			mIsShowingDlg = false;
		});
	}

	public void onJoinPrivateRoom(Text text)
	{
		mSoundMgr.playSfx (0);
        // The join flags are set before validation, so a refused code still leaves JOIN_PVT_ROOM
        // set.
        Constants.CREATE_PVT_ROOM = false;
        Constants.JOIN_PVT_ROOM = true;

        string txt = text.text;
        // Room codes are exactly 5 characters, and the last one is the player count. For example,
        // "K7QX2" loads the two-player scene. A code whose last character is no digit is refused.
        if (string.IsNullOrEmpty(txt) || txt.Length != 5 || txt[4] < '0' || txt[4] > '9')
        {
            return;
        }
        else
        {
            Constants.PRIVATE_ROOM_CODE = text.text;
            
            // The last character becomes the player count, e.g. "K7QX4" gives 4 and loads the
            // standard scene.
            string num = Constants.PRIVATE_ROOM_CODE.Substring(Constants.PRIVATE_ROOM_CODE.Length - 1);
            Constants.NUM_OF_PLAYERS = int.Parse(num);
            if (Constants.NUM_OF_PLAYERS == 2)
                Application.LoadLevel("GameScene_2P");
            else
                Application.LoadLevel("GameScene");
        }
	}

	private void showQuitDlg()
    {
		mQuitDlg.SetActive (true);
		GameObject dlg = mQuitDlg.transform.Find ("dlg").gameObject;
		dlg.transform.DOScale (new Vector3 (1, 1, 1), 0.3f);
		mIsShowingDlg = true;
	}

	public void hideQuitDlg()
    {
		GameObject dlg = mQuitDlg.transform.Find ("dlg").gameObject;
		// Deactivates in onQuitDlgHideComplete, once the shrink ends; the dialog flag is cleared
		// by onBackPressed.
		dlg.transform.DOScale (new Vector3 (0, 0, 0), 0.3f).OnComplete (onQuitDlgHideComplete);
	}

	void onQuitDlgHideComplete()
	{
		mQuitDlg.SetActive (false);
	}

	public void onQuitYES()
	{
		Application.Quit ();
	}
        

	/// <summary>
	/// Swaps to the profile panel; onProfileEditComplete or the back key returns to the title.
	/// </summary>
	public void onProfilePicTap()
	{
        mProfileLayout.SetActive(true);
		mTitleLayout.SetActive(false);
       
        mProfileLayout.GetComponent<ProfileSelector>().show();

        isShowingProfile = true;
	}

    public void onProfileEditComplete()
    {
        loadProfilePic();
        isShowingProfile = false;
    }
    
    private void loadProfilePic()
    {
         // When logged in with no local picture chosen, the picture is fetched from the Facebook
         // Graph API at 275×275 for the current user, and the name is requested and arrives later
         // through onPlayerFBNameRecvd.
         if(FB.IsLoggedIn)
         {
             if (PreferenceManager.isProfilePicChanged)
             {
                 updateProfPic(PreferenceManager.profileID);
             }
             else
             {
                 string URL = "https://graph.facebook.com/" +
                 AccessToken.CurrentAccessToken.UserId + "/picture?width=275&height=275";
                 StartCoroutine(mFacebookMgr.loadUserProfilePicEx(mProfileImage.gameObject, URL));
                 mFacebookMgr.fetchPlayerName();
             }
         }
         else
         {
             // Otherwise the avatar comes from Resources at "avatars/<profileID>".
             updateProfPic(PreferenceManager.profileID);
         }
    }

    void onPlayerFBNameRecvd(string name)
    {
        // A name the player edited wins over the Facebook name.
        if (!PreferenceManager.isProfileNameChanged)
        {
            mProfileName.text = name;
            PreferenceManager.playerName = name;
        }
        else
        {
            mProfileName.text = PreferenceManager.playerName;
        }
    }

    void onFBLogout(int id)
    {
        Texture t = Resources.Load<Texture>("avatars/" + id);
        mProfileImage.texture = t;
        mProfileName.text = "Guest";
        PreferenceManager.playerName = "Guest";
    }

    /// <summary>
    /// With no name passed, the stored player name is shown; a later Facebook name fetch can still
    /// replace it if the player has not edited it.
    /// </summary>
    void updateProfPic(int id, string name = null)
    {
        Texture t = Resources.Load<Texture>("avatars/" + id);
        mProfileImage.texture = t;
        if (string.IsNullOrEmpty(name))
        {
            mProfileName.text = PreferenceManager.playerName;
        }
        else
        {
            mProfileName.text = name;
            PreferenceManager.playerName = name;
        }

        if(FB.IsLoggedIn && !PreferenceManager.isProfileNameChanged)
        {
            mFacebookMgr.fetchPlayerName();
        }
    }
}
