/*
 * Moves the object back and forth forever with DOTween: first to local (-13, 8), then down to y 0
 * with x left at -13. Each leg takes 0.5 s, and when one tween finishes it starts the other.
 */
using DG.Tweening;
using UnityEngine;

public class ArrowMove : MonoBehaviour {

	void Start () {
        startMove();
	}

	void startMove () {
        gameObject.transform.DOLocalMove(new Vector3(-13f, 8f), 0.5f).OnComplete(endMove);
      

	}

	void endMove () {
        gameObject.transform.DOLocalMoveY(0f, 0.5f).OnComplete(startMove);	
	}
}
