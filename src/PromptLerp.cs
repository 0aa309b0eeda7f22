/*
 * Slides a UI prompt from startPosition to endPosition over lerpTime seconds while active;
 * ResetPosition restarts the slide.
 */
using UnityEngine;

public class PromptLerp : MonoBehaviour 
{

    public RectTransform promptTransform;
    public Vector3 startPosition;
    public Vector3 endPosition;
    private float lerpTimer;
    public float lerpTime = 0.5f;

	void Start () 
    {
        promptTransform.anchoredPosition3D = startPosition;
	}

    public void ResetPosition()
    {
        lerpTimer = 0;
        promptTransform.anchoredPosition3D = startPosition;
    }
	
	void Update () 
    {
        lerpTimer += Time.deltaTime;

        // Lerp clamps, so after lerpTime the prompt rests at endPosition.
        promptTransform.anchoredPosition3D = Vector3.Lerp(startPosition, endPosition, lerpTimer / lerpTime);
	}
}
