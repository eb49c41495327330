/*
 * Sorts card objects by descending CARD_COLORS value and ignores rank, so COLOR_NONE and
 * COLOR_BLACK come first and COLOR_RED comes last.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class CardColorSort : IComparer<GameObject> {

    public int Compare(GameObject lhs, GameObject rhs)
    {
   
        int retval = 0;
        // Both objects must carry a Card component.
        Card cl = lhs.GetComponent<Card>();
        Card cr = rhs.GetComponent<Card>();

        // The comparison is inverted, so a higher enum value returns -1 and sorts earlier.
        if (cl.COLOR > cr.COLOR)
        {
            retval = -1;
        }
        else if (cl.COLOR < cr.COLOR)
        {
            retval = 1;
        }
        else
        {
            retval = 0;
        }

        return retval;
    }
}
