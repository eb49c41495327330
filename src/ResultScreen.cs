/*
 * Shows the end-of-round placings. Players arrive ranked, with index 0 as the winner, and the flow
 * branches on whether that winner sits at seat 0. When it does, the winner panel scales in, and a
 * completion callback then reveals the glow and slides the place cards to their targets. Otherwise
 * the place cards move at once, the you-lost text appears and a delayed call highlights seat 0's
 * card. Start records the place cards' positions so hideResult can put them back for the next
 * showing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class ResultScreen : MonoBehaviour 
{
	public GameObject mBg;
	public RawImage mWinnerImage;
	public GameObject mGlow;
	public GameObject mConfetti;
	public GameObject mWinner;
	public GameObject m1stPlace;
	public GameObject m2ndPlace;
	public GameObject m3rddPlace;
	public GameObject m4thPlace;
	public GameObject mYouLostText;
	public GameObject mContinueBtn;

	public RawImage mWinnerFBImage;
	public GameObject mWinnerFBImageBorder;

	private List<Player> mPlayers = new List<Player> ();
	public List<RawImage> mProfileImages = new List<RawImage> ();
	public List<RawImage> mFBProfileImages = new List<RawImage> ();
	public List<Text> mProfileNames = new List<Text> ();
	public List<GameObject> mOtherPlayerTargets = new List<GameObject> ();
	private List<Vector3> initPos = new List<Vector3> ();
	private bool mIsPlayerWinner;
	public List<GameObject> mGlows = new List<GameObject> ();

	void Start ()
    {
		// Positions are captured in Start, so they exist only once the object has been active, and
		// hideResult reads all four of them.
		initPos.Add (m1stPlace.transform.position);
		initPos.Add (m2ndPlace.transform.position);
		initPos.Add (m3rddPlace.transform.position);
		initPos.Add (m4thPlace.transform.position);
	}

	public void showResult (List<Player> players)
	{
		this.gameObject.SetActive (true);
		mBg.SetActive (true);
		mContinueBtn.SetActive (true);

		mPlayers.Clear ();
		mPlayers.AddRange (players);

		for (int i = 0; i < mPlayers.Count; i++) {
			Debug.Log ("name: " + mPlayers [i].mName);
		}

		this.gameObject.SetActive (true);

		if (mPlayers [0].mSeatID == 0) {
			mIsPlayerWinner = true;
		} else {
			mIsPlayerWinner = false;
		}

		if (mIsPlayerWinner) {
			mConfetti.SetActive (true);
			Invoke ("showAnimations", 0.3f);

			// Slot i mirrors rank i; seat 0 at rank 0 is drawn in the large winner image instead
			// of slot 0, though its name still goes to mProfileNames[0].
			for (int i = 0; i < mPlayers.Count; i++) {
				Player p1 = mPlayers [i];
				if (p1.mSeatID == 0) {

					if (p1.mIsFbProfile) {
						mWinnerFBImage.gameObject.SetActive (true);
						mWinnerFBImage.texture = p1.mProfileTexture;
						mWinnerImage.gameObject.SetActive (false);
						mWinnerFBImageBorder.SetActive (true);
					} else {
						mWinnerImage.gameObject.SetActive (true);
						mWinnerImage.texture = p1.mProfileTexture;
						mWinnerFBImage.gameObject.SetActive (false);
						mWinnerFBImageBorder.SetActive (false);
					}


				} else {

					if (p1.mIsFbProfile) {
						mFBProfileImages [i].texture = p1.mProfileTexture;
						mFBProfileImages [i].gameObject.SetActive (true);
						mProfileImages [i].gameObject.SetActive (false);
					} else {
						mProfileImages [i].texture = p1.mProfileTexture;
						mProfileImages [i].gameObject.SetActive (true);
						mFBProfileImages [i].gameObject.SetActive (false);
					}
				}
				mProfileNames [i].text = p1.mName;
			}

		} else {
			for (int i = 0; i < mPlayers.Count; i++) {
				Player p1 = mPlayers [i];
				Debug.Log ("score: " + p1.mSeatID);

				if (p1.mIsFbProfile) {
					mFBProfileImages [i].texture = p1.mProfileTexture;
					mFBProfileImages [i].gameObject.SetActive (true);
					mProfileImages [i].gameObject.SetActive (false);
				} else {
					mProfileImages [i].texture = p1.mProfileTexture;
					mProfileImages [i].gameObject.SetActive (true);
					mFBProfileImages [i].gameObject.SetActive (false);
				}
				mProfileNames [i].text = p1.mName;
			}

			mConfetti.SetActive (false);

			m1stPlace.SetActive (true);

			// Two or three players use the shorter slide sequence, and any other count uses all
			// four cards.
			if (mPlayers.Count == 2 || mPlayers.Count == 3) {
				showOtherPlayers ();
			} else {
				showOtherPlayersEx ();
			}

			mYouLostText.SetActive (true);
			Invoke ("showMyGlow", 0.7f);
		}

		// With three players, the third-ranked player is also drawn in slot 3, the fourth card,
		// which showOtherPlayers relabels as 3rd Place.
		if (mPlayers.Count == 3) {
			if (mPlayers [2].mIsFbProfile) {
				mFBProfileImages [3].texture = mPlayers [2].mProfileTexture;
				mFBProfileImages [3].gameObject.SetActive (true);
				mProfileImages [3].gameObject.SetActive (false);
			} else {
				mProfileImages [3].texture = mPlayers [2].mProfileTexture;
				mProfileImages [3].gameObject.SetActive (true);
				mFBProfileImages [3].gameObject.SetActive (false);
			}

			mProfileNames [3].text = mPlayers [2].mName;
		}
	}

	void showMyGlow ()
	{
		// Glow i belongs to the card for rank i+1, so rank 1 lights mGlows[0]. With three players,
		// rank 2 is shown on the fourth card and lights mGlows[2]. Seat 0 cannot be rank 0 here,
		// because this runs only on the losing branch.
		int index = mPlayers.FindIndex (p => p.mSeatID == 0);
		if (mPlayers.Count == 3 && index == 2) {
			mGlows [2].SetActive (true);
		} else {
			mGlows [index - 1].SetActive (true);
		}

	}

	public void hideResult ()
	{
		this.gameObject.SetActive (false);

		if (mGlow != null) {
			mGlow.SetActive (false);
		}

		mBg.SetActive (false);
		mConfetti.SetActive (false);

		m1stPlace.transform.position = initPos [0];
		m2ndPlace.transform.position = initPos [1];
		m3rddPlace.transform.position = initPos [2];
		m4thPlace.transform.position = initPos [3];

		// The winner panel is reset to zero scale so the next DOScale grows it from nothing.
		mWinner.transform.localScale = new Vector3 (0, 0, 0);

		for (int i = 0; i < mGlows.Count; i++) {
			mGlows [i].SetActive (false);
		}

		mYouLostText.SetActive (false);
		mContinueBtn.SetActive (false);
	}

	void showAnimations ()
	{
		// Grows the winner panel over 0.4 seconds, and onWinnerShown runs only after that tween
		// completes.
		mWinner.transform.DOScale (new Vector3 (1, 1, 1), 0.4f).OnComplete (onWinnerShown);
	}

	void onWinnerShown ()
	{
		if (mGlow != null) {
			mGlow.SetActive (true);
		}

		if (mPlayers.Count == 2 || mPlayers.Count == 3) {
			showOtherPlayers ();
		} else {
			showOtherPlayersEx ();
		}
	}

	void showOtherPlayersEx ()
	{
		if (!mIsPlayerWinner) {
			// The first-place card moves only when seat 0 lost, because a winning seat 0 is shown
			// in the winner panel instead.
			m1stPlace.transform.DOMove (mOtherPlayerTargets [0].transform.position, 0.5f).SetEase (Ease.InOutQuad);
		}

		// Delays step up by 0.2 seconds so the cards arrive one after another, with shorter
		// durations for lower places.
		m2ndPlace.transform.DOMove (mOtherPlayerTargets [1].transform.position, 0.5f).SetEase (Ease.InOutQuad).SetDelay (0.2f);
		m3rddPlace.transform.DOMove (mOtherPlayerTargets [2].transform.position, 0.4f).SetEase (Ease.InOutQuad).SetDelay (0.4f);
		m4thPlace.transform.DOMove (mOtherPlayerTargets [3].transform.position, 0.3f).SetEase (Ease.InOutQuad).SetDelay (0.6f);
	}

	void showOtherPlayers ()
	{
		if (!mIsPlayerWinner) {
			m1stPlace.transform.DOMove (mOtherPlayerTargets [0].transform.position, 0.5f).SetEase (Ease.InOutQuad);
		}

		m2ndPlace.transform.DOMove (mOtherPlayerTargets [1].transform.position, 0.3f).SetEase (Ease.InOutQuad).SetDelay (0.2f);

		if (mPlayers.Count == 3) {
			// The label is found through the child names Image (2) and score, so renaming either
			// in the hierarchy breaks this lookup.
			m4thPlace.transform.Find ("Image (2)").transform.Find ("score").GetComponent<Text> ().text = "3rd Place";
			m4thPlace.transform.DOMove (mOtherPlayerTargets [3].transform.position, 0.4f).SetEase (Ease.InOutQuad).SetDelay (0.4f);
		}

		if (mPlayers.Count == 4) {
			m4thPlace.transform.DOMove (mOtherPlayerTargets [3].transform.position, 0.3f).SetEase (Ease.InOutQuad).SetDelay (0.6f);
		}
	}
}
