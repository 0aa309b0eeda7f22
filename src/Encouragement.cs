/*
 * Moves a UI element along three straight legs, startPos to midPos to midPos2 to endPos. Each leg
 * lasts firstLerp seconds, 1.5 s in all at the default. The object then deactivates and rewinds.
 */
using UnityEngine;

public class Encouragement : MonoBehaviour {

    public Vector2 startPos;
    public Vector2 midPos;
    public Vector2 midPos2;
    public Vector2 endPos;

    public RectTransform encTransform;

    public float firstTimer;
    public float secondTimer;
    public float thirdTimer;
    public float firstLerp = 0.5f;

    void Start()
    {
        encTransform.anchoredPosition = startPos;
    }

    void Update()
    {
        if (firstTimer < firstLerp)
        {
            firstTimer += Time.deltaTime;
            encTransform.anchoredPosition = Vector2.Lerp(startPos, midPos, firstTimer / firstLerp);
        }
        else if (secondTimer < firstLerp)
        {
            secondTimer += Time.deltaTime;
            encTransform.anchoredPosition = Vector2.Lerp(midPos, midPos2, secondTimer / firstLerp);
        }
        else if (thirdTimer < firstLerp)
        {
            thirdTimer += Time.deltaTime;
            encTransform.anchoredPosition = Vector2.Lerp(midPos2, endPos, thirdTimer / firstLerp);
        }
        else
        {
            this.gameObject.SetActive(false);
            Reset();
        }
    }

    /// <summary>
    /// Zeroing all three timers restarts the path from its first leg when the object is enabled
    /// again. The method is public, so other code can rewind the element early.
    /// </summary>
    public void Reset()
    {
        firstTimer = 0f;
        secondTimer = 0f;
        thirdTimer = 0f;
        encTransform.anchoredPosition = startPos;
    }
}
