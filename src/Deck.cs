/*
 * Builds a 54-card deck from the mRefCard prefab under mCardRoot and then raises onCardsCreated
 * with the card list. Each of the four colors gets ranks 0-12, where 10, 11 and 12 become Skip,
 * Reverse and PlusTwo worth 20, and the rest score their rank. After those come one black PlusFour
 * and one black Wild, each worth 50. shuffleCards then reorders the same list and copies its order
 * into the sibling order under the root.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class Deck : MonoBehaviour{
    
    public static event Action<List<GameObject>> onCardsCreated = delegate { };
    public GameObject mRefCard;
    public GameObject mCardRoot;
    /// <summary>
    /// Indexed by rank 0-12, so it needs at least 13 sprites.
    /// </summary>
    public List<Sprite> RANKS = new List<Sprite>();

    public Sprite mPlusTwo;
    public Sprite mPlusFour;
    public Sprite mWildCard;
    public Sprite mPlusFourDraw;

    public List<GameObject> mCards = new List<GameObject>();

    void Start(){
        // createCards does all of its work before its only yield, so the deck is complete once
        // StartCoroutine returns.
        StartCoroutine(createCards());
    }

    public IEnumerator createCards(){
        // Four colors times 13 ranks gives 52 colored cards, and the two black cards bring the
        // total to 54.
        int cards_per_color = 13;
        int colors = 4;
        int spl_cards = 2;     
        // The index order here matches CARD_COLORS, so j selects both the enum value and its tint.
        Color32[] allColors = new Color32[4]{Constants.COLOR_RED, Constants.COLOR_GREEN ,Constants.COLOR_BLUE, Constants.COLOR_YELLOW};             

        float[] offset = new float[5]{0.05f,0.02f,0.03f,0.07f,0.04f};    
        float offX =  0f;
        float offY = 0f;

        for (int j = 0; j < colors; j++)
        {
            for (int i = 0; i < cards_per_color; i++)
            {
                GameObject card = Instantiate(mRefCard) as GameObject;
                card.transform.SetParent(mCardRoot.transform);
                card.transform.localScale = new Vector3(1,1,1);
                card.transform.eulerAngles = new Vector3(0,0,-60f);

                card.transform.localPosition = new Vector3(0,0,0);
                Vector3 cPos = card.transform.position;

                // Random.Range with integer bounds leaves out the maximum, so the index runs from
                // 0 to 4.
                cPos.x += cPos.x + offset[UnityEngine.Random.Range(0, offset.Length)];
                cPos.y += cPos.y + offset[UnityEngine.Random.Range(0, offset.Length)];
                card.transform.position = new Vector3(cPos.x ,cPos.y,0);
                // The card finally sits at the root's local origin, whatever world offset came
                // before.
                card.transform.localPosition = Vector3.zero;

                Card cc = card.GetComponent<Card>();
                // Rank and base score both start as the loop index, for example 7 gives rank 7 and
                // score 7.
                cc.RANK = i;
                cc.COLOR = (Constants.CARD_COLORS)j;
                cc.SCORE = i;

                Image color = cc.color;
                Image imageC = cc.imageC;
                Image imageLT = cc.imageLT;
                Image imageRB = cc.imageRB;

                color.color = allColors[j];

                imageC.sprite = RANKS[i];
                imageLT.sprite = RANKS[i];
                imageRB.sprite = RANKS[i];
                // Only the background and the center symbol get the color tint; the corner sprites
                // keep their own.
                imageC.color = allColors[j];

                if (i == 10)
                {
                    cc.ACTION = Constants.ACTION_CARDS.Skip;                                       
                    cc.SCORE = 20;
                }
                else if (i == 11)
                {
                    cc.ACTION = Constants.ACTION_CARDS.Reverse;                                     
                    cc.SCORE = 20;
                }
                else if (i == 12)
                {
                    // Only the corners switch to the +2 art, while the center keeps the rank-12
                    // sprite set above.
                    imageLT.sprite = mPlusTwo;
                    imageRB.sprite = mPlusTwo;
                    cc.ACTION = Constants.ACTION_CARDS.PluseTwo;
                    cc.SCORE = 20;
                }
                else
                {
                    cc.ACTION = Constants.ACTION_CARDS.None;
                }
                mCards.Add(card);
            }
        }

        // Cloned under the root's parent, then moved under the root so it sits with the colored
        // cards.
        GameObject plus4 = Instantiate(mRefCard,mCardRoot.transform.parent.transform) as GameObject;

        plus4.transform.SetParent(mCardRoot.transform);
        plus4.transform.eulerAngles = new Vector3(0,0,-60f);
        plus4.SetActive(true);
        plus4.transform.localPosition = new Vector3(0,0,0);

        Card cc1 = plus4.GetComponent<Card>();
        // Ranks 13 and 14 lie outside the 0-12 range used by colored cards.
        cc1.RANK = 13;
        // COLOR_BLACK is not one of the four tints, so the background is set to plain black here.
        cc1.COLOR = Constants.CARD_COLORS.COLOR_BLACK;
        cc1.ACTION = Constants.ACTION_CARDS.PlusFour;
        cc1.SCORE = 50;

        Image color1 = cc1.color;
        Image imageC1 = cc1.imageC;

        Image imageLT1 = cc1.imageLT;
        Image imageRB1 = cc1.imageRB;

        color1.color = Color.black;

        // The center shows the draw artwork and the corners show the +4 icon.
        imageC1.sprite = mPlusFourDraw;
        imageLT1.sprite = mPlusFour;
        imageRB1.sprite = mPlusFour;

        mCards.Add(plus4);

        GameObject wildCard = Instantiate(mRefCard,mCardRoot.transform.parent.transform) as GameObject;

        wildCard.transform.SetParent(mCardRoot.transform);
        wildCard.transform.eulerAngles = new Vector3(0,0,-60f);
        wildCard.SetActive(true);
        wildCard.transform.localPosition = new Vector3(0,0,0);

        Card cc2 = wildCard.GetComponent<Card>();

        cc2.RANK = 14;
        cc2.COLOR = Constants.CARD_COLORS.COLOR_BLACK;
        cc2.ACTION = Constants.ACTION_CARDS.Wild;
        cc2.SCORE = 50;

        Image color2 = cc2.color;
        Image imageC2 = cc2.imageC;
        Image imageLT2 = cc2.imageLT;
        Image imageRB2 = cc2.imageRB;
        
        color2.color = Color.black;

        imageC2.sprite = mWildCard;
        imageLT2.sprite = mWildCard;
        imageRB2.sprite = mWildCard;

        mCards.Add(wildCard);
        if (onCardsCreated != null)
        {
            // Handlers receive the mCards list itself, so any later shuffle changes the order they
            // see.
            onCardsCreated(mCards);
        }
        yield return null;
    }

    /// <summary>
    /// Repeatedly takes a random remaining card, so each card is moved exactly once; with 54 cards
    /// that is 54 picks over a list that shrinks each time.
    /// </summary>
    public void shuffleCards()
    {
        List<GameObject> cc = new List<GameObject>();
        while (mCards.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, mCards.Count);
            cc.Add(mCards[index]);
            mCards.RemoveAt(index);
        }
        mCards.Clear();
        // Refilling the same list object, rather than replacing it, keeps the references already
        // held by event handlers valid.
        mCards.AddRange(cc);

        for (int i = 0; i < mCards.Count; i++) {
            GameObject g = mCards[i];
            // Matching the sibling index to the list position makes UI draw order follow deck
            // order, since later siblings are drawn on top.
            g.transform.SetSiblingIndex(i);
        }
    }
}
