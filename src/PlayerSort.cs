/*
 * Orders players by hand size for List.Sort: fewer cards compares as smaller, so the player with
 * the fewest cards comes first, and equal counts return 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PlayerSort : IComparer<Player>
{
	public PlayerSort ()
	{
	}

	public int Compare (Player lhs, Player rhs)
	{
		int value = 0;
		if (lhs.mCards.Count > rhs.mCards.Count) {

			if (!lhs.mIsActive) {
				value = -1;
			}

			value = 1;

		} else if (lhs.mCards.Count < rhs.mCards.Count) {
			value = -1;
		} else {

			if (!lhs.mIsActive) {
				value = -1;
			}

			value = 0;
		}

		return value;
	}
}
