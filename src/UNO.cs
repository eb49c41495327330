/*
 * Card-choice helpers for computer players that match a hand of card objects against a given rank
 * and color. Each card's Card component supplies its color, rank and action. Two methods pick a
 * single card to play, returning null when nothing fits, and two split the hand into playable and
 * unplayable lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class UNO
{
    private List<Player> mPlayers = new List<Player>();

    public void setPlayers(List<Player> players)
    {
        mPlayers = players;
    }

    /*****************     AI      ********************/

    /* this is for normal drop */
    public GameObject getDropCard(List<GameObject> cardsList, int RANK, Constants.CARD_COLORS COLOR)
    {
        // Preference order is color, then rank, then Wild or PlusFour. For example, with a red 5
        // to match and a hand of blue 5 and red 9, the red 9 is picked.
        GameObject dropCard = cardsList.Find(c => c.GetComponent<Card>().COLOR == COLOR);
        if (dropCard == null)
        {
            dropCard = cardsList.Find(c => c.GetComponent<Card>().RANK == RANK);
        }

        if (dropCard == null)
        {
            dropCard = cardsList.Find(c => c.GetComponent<Card>().ACTION == Constants.ACTION_CARDS.Wild 
                || c.GetComponent<Card>().ACTION == Constants.ACTION_CARDS.PlusFour);
        }

        return dropCard;
    }

    /* this is for force drop at the time of MO */
    public GameObject getDropCardEx(List<GameObject> cardsList, int RANK, Constants.CARD_COLORS COLOR)
    {
        // Only plain color cards with no action match by color here, and wild cards are never
        // chosen, so the result can be null even when a wild card is held.
        GameObject dropCard = cardsList.Find
            (c => c.GetComponent<Card>().COLOR == COLOR && c.GetComponent<Card>().ACTION == Constants.ACTION_CARDS.None);
        if (dropCard == null)
        {
            dropCard = cardsList.Find(c => c.GetComponent<Card>().RANK == RANK);
        }
        return dropCard;
    }

    //returns cards array that has rank & colour different from the last dropped card
    public List<GameObject> getNonDroppableCardList(List<GameObject> cardsList, int RANK, Constants.CARD_COLORS COLOR)
    {
        // A card counts as unplayable only if it matches neither color nor rank and is neither
        // Wild nor PlusFour.
        List<GameObject> nonDroppableCards = cardsList.FindAll(c => (c.GetComponent<Card>().COLOR != COLOR
        && c.GetComponent<Card>().RANK != RANK) &&
        (c.GetComponent<Card>().ACTION != Constants.ACTION_CARDS.Wild &&
        !(c.GetComponent<Card>().ACTION == Constants.ACTION_CARDS.PlusFour)));
        return nonDroppableCards;
    }

    //returns cards array that has rank & colour same from the last dropped card
    public List<GameObject> getDroppableCardList(List<GameObject> cardsList, int RANK, Constants.CARD_COLORS COLOR)
    {

        List<GameObject> droppableCards = cardsList.FindAll(c => c.GetComponent<Card>().COLOR == COLOR
       || c.GetComponent<Card>().RANK == RANK);

        // Wild and PlusFour cards are added after the color and rank matches, so they come last in
        // the list.
        List<GameObject> wildDroppableCards = cardsList.FindAll(c => c.GetComponent<Card>().ACTION == Constants.ACTION_CARDS.Wild
        || c.GetComponent<Card>().ACTION == Constants.ACTION_CARDS.PlusFour);

        if (wildDroppableCards.Count > 0)
            droppableCards.AddRange(wildDroppableCards);
        return droppableCards;
    }
}
