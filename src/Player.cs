/*
 * Holds one seated player's hand of card GameObjects along with profile and network state. Its
 * helpers read each card's Card component to score, reveal, look up or destroy the hand.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player
{
	public int mID = -1;
	public List<GameObject> mCards = new List<GameObject> ();
	public int mSeatID = -1;
	public int mTotalScore;
	public PhotonPlayer mPhotonPlayer;
	public bool mIsActive = true;
	public bool mIsUNOdisplayed = false;
	public bool mIsRealPlayer = false;
	public Texture mProfileTexture;
	public string mName;
	public bool mIsFbProfile = false;

	public Player ()
	{
	
	}

	/// <summary>
	/// Sums SCORE over every card's Card component, so an empty hand scores 0; a card without that
	/// component throws.
	/// </summary>
	public int calculateCardScore ()
	{
		int count = mCards.Count;
		int totalScore = 0;
		for (int i = 0; i < count; i++) {
			totalScore += mCards [i].GetComponent<Card> ().SCORE;
		}

		return totalScore;
	}

	public void turnUpAllAcards ()
	{
		int count = mCards.Count;
		for (int i = 0; i < count; i++) {
			GameObject card = mCards [i];
			card.GetComponent<Card> ().turnUpCard (true);
		}
	}

	public void destroyCards ()
	{
		int count = mCards.Count;
		for (int i = 0; i < count; i++) {
			GameObject card = mCards [i];
			GameObject.Destroy (card);
		}

		// Destroy only marks objects for removal, so the list is cleared afterward to drop the
		// references to the removed cards.
		mCards.Clear ();
	}

	public GameObject getCard (Constants.CARD_COLORS color, int rank, Constants.ACTION_CARDS action, int score)
	{
		// Returns the first card whose colour, rank, score and action all match, or null when none
		// does.
		return mCards.Find (c => c.GetComponent<Card> ().COLOR == color && c.GetComponent<Card> ().RANK == rank 
			&& c.GetComponent<Card> ().SCORE == score && c.GetComponent<Card> ().ACTION == action);
	}

	public bool isRealNWPlayer ()
	{
		bool isRealPlayer = false;
		// Defaults to false unless the network player carries an isRealPlayer custom property,
		// which is then cast straight to bool.
		if (mPhotonPlayer != null
			&& mPhotonPlayer.CustomProperties != null
			&& mPhotonPlayer.CustomProperties.ContainsKey ("isRealPlayer")) {
			isRealPlayer = (bool)mPhotonPlayer.CustomProperties ["isRealPlayer"];
		}

		return isRealPlayer;
	}
}
