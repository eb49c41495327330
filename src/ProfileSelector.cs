/*
 * Drives the profile editing panel. show picks an avatar or the signed-in Facebook picture and
 * fills the name field. Avatar taps update the highlight, the shown image and the stored
 * profileID, and the buttons hand control back to the TitleScene on the parent object. Choices are
 * saved through PreferenceManager as soon as they are made.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Facebook.Unity;

public class ProfileSelector : MonoBehaviour {

	public RawImage mProfileImage;
	public InputField mNameField;
	public GameObject mLogoutBtn;
	private Texture2D mProfileTexture;
	private FBManager mFacebookMgr;
	public ScrollRect mScroller;

	public List<Image> mAllProfiles = new List<Image> ();
	
	void Start () 
	{

	}

	public void show ()
	{
		GameObject go = GameObject.Find ("FBManager");
		if (go != null) {
			mFacebookMgr = go.GetComponent<FBManager> ();
			updateFBBtn ();
		}

		int index = 1;
		if (!PreferenceManager.isProfileSet) {
			// Random.Range with int arguments excludes the upper bound, so a first-time profile
			// gets an avatar from 1 to 12.
			index = Random.Range (1, 13);
		} else {
			index = PreferenceManager.profileID;
		}

		if (FB.IsLoggedIn) {
			// Picking any avatar sets isProfilePicChanged, so after show has run once without a
			// Facebook login, the stored avatar takes priority over the Facebook picture.
			if (PreferenceManager.isProfilePicChanged) {
				onProfilePictureSelected (index);
			} else {
				onFBProfilePicSelected ();
			}
		} else {
			onProfilePictureSelected (index);
		}


		setName (PreferenceManager.playerName);
		PreferenceManager.isProfileSet = true;
	}

	void onFBProfilePicSelected ()
	{
		// Needs mFacebookMgr, which show assigns only when an FBManager object exists, and a
		// current access token.
		string graphUrl = "https://graph.facebook.com/" + AccessToken.CurrentAccessToken.UserId + "/picture?width=275&height=275";

		StartCoroutine (mFacebookMgr.loadUserProfilePicEx (mProfileImage.gameObject, graphUrl));
	}

	public void onProfilePictureSelected (int profId)
	{
		deSelectAllProfiles ();
		// profId is 1-based: avatar 5 highlights mAllProfiles[4] and loads avatars/5 from
		// Resources.
		mAllProfiles [profId - 1].gameObject.SetActive (true);

		Texture profileTexture = Resources.Load<Texture> ("avatars/" + profId);
		mProfileImage.texture = profileTexture;

		PreferenceManager.profileID = profId;
		PreferenceManager.isProfilePicChanged = true;

	}

	void deSelectAllProfiles ()
	{
		for (int i = 0; i < mAllProfiles.Count; i++) {
			mAllProfiles [i].gameObject.SetActive (false);
		}
	}

	public void onNameEdited ()
	{
		string value = mNameField.text;
		Debug.Log ("onNameEdited: " + value);
		if (!string.IsNullOrEmpty (value)) {
			PreferenceManager.playerName = value;
			PreferenceManager.isProfileNameChanged = true;
		} else {
			// An empty entry is rejected by putting the stored name back into the field.
			mNameField.text = PreferenceManager.playerName;
		}
	}

	void setName (string name)
	{
		mNameField.text = name;
	}

	public void onContinue ()
	{
		this.gameObject.SetActive (false);
		gameObject.transform.parent.transform.GetComponent<TitleScene> ().mTitleLayout.SetActive (true);
		gameObject.transform.parent.transform.GetComponent<TitleScene> ().onProfileEditComplete ();
	}

	public void onLoginToFB ()
	{
		gameObject.transform.parent.transform.GetComponent<TitleScene> ().onFBBtnTap ();
		this.gameObject.SetActive (false);
		gameObject.transform.parent.transform.GetComponent<TitleScene> ().mTitleLayout.SetActive (true);
	}

	void updateFBBtn ()
	{
		if (FB.IsLoggedIn) {
			mLogoutBtn.transform.Find ("Text").GetComponent<Text> ().text = "Logout";
		} else {
			mLogoutBtn.transform.Find ("Text").GetComponent<Text> ().text = "Login";
		}
	}

	public void onScrollLeft ()
	{
		// Positions past 1 are clamped to 1, and positions at or below 0 are moved to 0.1 before
		// the leftward velocity is set.
		if (mScroller.horizontalNormalizedPosition > 1) {
			mScroller.horizontalNormalizedPosition = 1;
		} 

		if (mScroller.horizontalNormalizedPosition <= 0 || mScroller.horizontalNormalizedPosition <= -1) {
			mScroller.horizontalNormalizedPosition = 0.1f;
		}

		Debug.Log (mScroller.horizontalNormalizedPosition + "");
		mScroller.velocity = new Vector2 (-900, 0);
	}

	public void onScrollRight ()
	{
		// At or past the right end, the position is pulled back to 0.9 before the rightward
		// velocity is applied.
		if (mScroller.horizontalNormalizedPosition >= 1) {
			mScroller.horizontalNormalizedPosition = 0.9f;
		}

		Debug.Log (mScroller.horizontalNormalizedPosition + "");
		mScroller.velocity = new Vector2 (900, 0);
	}
}
