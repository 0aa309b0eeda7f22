/*
 * Plays a one-shot hit marker. Over lerpTime (0.5 s) it slides from startPos to endPos, fades
 * alpha from 1 to 0.75 and grows to three times startScale. It then hides itself and adds
 * damageDone to the controller's cityDamage.
 */
using UnityEngine;
using UnityEngine.UI;

public class Damage : MonoBehaviour {

    public Vector2 startPos;
    public Vector2 endPos;
    public RectTransform damageTransform;
    public Image damageImage;
    public GameController gameController;

    Vector3 startScale = new Vector3(0.2f, 0.7f, 1f);
    Vector3 endScale = new Vector3(0.6f, 2.1f, 1f);

    Color alphaColour = new Color(1f, 1f, 1f, 1f);

    float lerpTimer;
    float lerpTime = 0.5f;

    public int damageDone;

	void Update () 
    {
        if (lerpTimer < lerpTime)
        {
            lerpTimer += Time.deltaTime;
            damageTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, (lerpTimer / lerpTime));
            damageImage.color = Color.Lerp(alphaColour, new Color(1f, 1f, 1f, 0.75f), (lerpTimer / lerpTime));
            damageTransform.localScale = Vector3.Lerp(startScale, endScale, (lerpTimer / lerpTime));

        }
        else
        {
            this.Reset();
        }
	}

    /// <summary>
    /// Restores full alpha, the starting scale and a zero timer so the next activation replays from
    /// the start. Damage is counted only when the animation finishes.
    /// </summary>
    private void Reset()
    {
        this.gameObject.SetActive(false);
        damageImage.color = new Color(damageImage.color.r, damageImage.color.g, damageImage.color.b, 1f);
        damageTransform.localScale = startScale;
        lerpTimer = 0f;
        gameController.cityDamage += damageDone;
    }
}
