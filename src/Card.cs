/*
 * Holds one card's color, rank, action and score. Tapping raises a static event carrying the
 * card's GameObject, but only while the card is enabled; enable and disable change tappability and
 * the cardState object's visibility together.
 */
using UnityEngine;
using System;
using UnityEngine.UI;


public class Card : MonoBehaviour
{
    public static event Action<GameObject> onCardTap = delegate { };

    //color,rank,color,cardback
    public Image cardBack;
    public Constants.CARD_COLORS COLOR;

    public int RANK;
    public Constants.ACTION_CARDS ACTION;

    public GameObject cardState;
    public Image color, imageC, imageLT, imageRB;
    public int SCORE;

    public bool mIsTappable;

    public void onTap()
    {
        // Taps on a disabled card are ignored, because mIsTappable stays false until enable is
        // called.
        if (onCardTap != null && mIsTappable)
        {
            onCardTap(this.gameObject);
        }
    }

    public void turnUpCard(bool val)
    {
        // Passing true shows the face by hiding the back image, and false covers the card again.
        if (val)
        {
            this.cardBack.gameObject.SetActive(false);
        }
        else
        {
            this.cardBack.gameObject.SetActive(true);
        }
    }

    public void disable()
    {
        mIsTappable = false;
        cardState.SetActive(true);
    }

    public void enable()
    {
        mIsTappable = true;
        cardState.SetActive(false);
    }
}
