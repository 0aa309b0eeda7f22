/*
 * Turns the attached UI element 3 degrees clockwise about its own position every frame, so its
 * speed follows the frame rate.
 */
using UnityEngine;

public class LoadingSpinner : MonoBehaviour
{
    private RectTransform rectTrans;

    void Start()
    {
        rectTrans = this.gameObject.GetComponent<RectTransform>();
    }

    void Update()
    {
        this.rectTrans.RotateAround(this.rectTrans.position, new Vector3(0f, 0f, 1f), -3f);
    }

}
