/*
 * Smoothly scrolls a ScrollRect back to its top, and hides this button's Image while the list is
 * already at the top.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BackToTopButton : MonoBehaviour {

	private Image img;
	public ScrollRect scroller;

	// Use this for initialization
	void Start () {
		img = this.gameObject.GetComponent<Image>();
	}
	
	public void ScrollToTop(){
		StartCoroutine(LerpToTop());
	}

	IEnumerator LerpToTop(){
		float t = Time.time;
		float currPos = scroller.verticalNormalizedPosition;

		while(scroller.verticalNormalizedPosition < 1f){
			// The step reaches 1 a third of a second after the tap. For example, at 0.2 s the
			// position is 0.6 of the way to the top. Lerp clamps at 1, which ends the loop.
			float step = (Time.time - t) * 3f;
			scroller.verticalNormalizedPosition = Mathf.Lerp(currPos, 1f, step);
			Debug.Log(scroller.verticalNormalizedPosition);
			yield return null;
		}
	}

	// Update is called once per frame
	void Update () {
		if(scroller.verticalNormalizedPosition == 1f){
			if(img.color.a == 1f ){
				Debug.Log("OFF");
				Color c = img.color;
				c.a = 0f;
				img.color = c;
			}
		}
		if(scroller.verticalNormalizedPosition < 1 ){
			if(img.color.a == 0){
				Debug.Log("ON");
				Color c = img.color;
				c.a = 1f;
				img.color = c;
			}
		}
	}
}
