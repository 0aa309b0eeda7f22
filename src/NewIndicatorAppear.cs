/*
 * Pops the attached UI element in: it starts at zero scale, waits 0.25 seconds, grows toward full
 * size for 0.25 seconds, then snaps to exactly one.
 */
using UnityEngine;
using System.Collections;

public class NewIndicatorAppear : MonoBehaviour 
{

	private RectTransform rect;
	// Use this for initialization
	private void Start () 
	{
		rect = this.gameObject.GetComponent<RectTransform>();
		rect.localScale = Vector3.zero;
		StartCoroutine(Appear());
	}

	private IEnumerator Appear() {
		yield return new WaitForSeconds (.25f);
		float t = Time.time;
		
		while (Time.time - t < .25f) {
			float step = Time.time - t;
			rect.localScale = Vector3.Lerp (rect.localScale, Vector3.one, step);
			
			yield return null;
		}
		rect.localScale = Vector3.one;
	}
}
