/*
 * Fades a full-screen black image in when fadeToBlack is set and out when it is cleared, each over
 * fadeTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeBlack : MonoBehaviour {

    public bool fadeToBlack;
    public Image canvasBlack;
    public GameObject arrival;

    public float fadeTimer;
    public float fadeTime = 0.5f;


	void Update () {

        // Color.Lerp clamps, so the last frame lands on exactly 1 or 0 alpha and ends the branch.
        // A timer left past fadeTime is zeroed on the first frame of the next fade.
        if (fadeToBlack && canvasBlack.color.a < 1)
        {
            if (fadeTimer < fadeTime)
            {
                fadeTimer += Time.deltaTime;
                canvasBlack.color = Color.Lerp(new Color(0f, 0f, 0f, 0f), new Color(0f, 0f, 0f, 1f), (fadeTimer / fadeTime));
            }
            else
            {
                fadeTimer = 0f;
            }
        }
        else if(!fadeToBlack && canvasBlack.color.a > 0)
        {
            if (fadeTimer < fadeTime)
            {
                fadeTimer += Time.deltaTime;
                canvasBlack.color = Color.Lerp(new Color(0f, 0f, 0f, 1f), new Color(0f, 0f, 0f, 0f), (fadeTimer / fadeTime));
            }
            else
            {
                fadeTimer = 0f;
            }
        }
	}
}
