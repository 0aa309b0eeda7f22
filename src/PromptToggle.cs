/*
 * Hides its object after 0.25 seconds of being active, then resets the timer.
 */
using UnityEngine;

public class PromptToggle : MonoBehaviour 
{
	private float visTimer;
	private float visTime = 0.25f;

	void Update () 
	{
		if(visTimer < visTime)
		{
			visTimer += Time.deltaTime;
		}
		else
		{
			visTimer = 0;
			gameObject.SetActive(false);
		}
	}
}
