/*
 * Slides a UI image down 4 units per physics step from y 40, drains its fill by 0.035 per step
 * once below -10, and restarts at 40 with a full fill after passing -150.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadingAnimation : MonoBehaviour {

    RectTransform rectTrans;
    Image img;

    int curPos = 40;
	void Start () 
    {
	    rectTrans = this.gameObject.GetComponent<RectTransform>();
        img = this.gameObject.GetComponent<Image>();
	}
	

	void FixedUpdate () 
    {

        if (curPos <= -150)
        {
            img.fillAmount = 1;
            curPos = 40;
        }

        if (curPos < -10)
        {
            img.fillAmount -= 0.035f;
        }

        curPos -= 4;

        rectTrans.anchoredPosition = new Vector2(0, curPos);
    }

    
}
