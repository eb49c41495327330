/*
 * While the object is pressed, it shrinks to 85% of its starting scale, and on release it returns
 * to that scale.
 */
using UnityEngine;

public class ButtonTap : MonoBehaviour {
	
	float scaleX = 1f,scaleY = 1f,scaleZ = 1f;
	
	// Use this for initialization
	void Start () {
		// The scene's scale is read once here, so a starting x of 2 shrinks to 1.7 on press and
		// goes back to 2 on release.
		scaleX = gameObject.transform.localScale.x;
		scaleY = gameObject.transform.localScale.y;
		scaleZ = gameObject.transform.localScale.z;
	}
	
	void OnMouseDown(){
		gameObject.transform.localScale = new Vector3(scaleX - (scaleX*0.15f), scaleY - (scaleY*0.15f), scaleZ - (scaleZ*0.15f));
	}

	void OnMouseUp(){

		gameObject.transform.localScale = new Vector3(scaleX, scaleY, scaleZ);

	}
}
