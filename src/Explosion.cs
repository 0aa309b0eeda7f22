/*
 * Hides its own GameObject once it has been active for displayTime seconds (1.25 by default). It
 * rewinds the timer so the next activation lasts just as long.
 */
using UnityEngine;

public class Explosion : MonoBehaviour {

    public RuntimeAnimatorController boomController;
    public RuntimeAnimatorController boom2Controller;
    public RuntimeAnimatorController crashController;
    public Animator effectAnimator;

    public float displayTime = 1.25f;
    float timer;

    void Update()
    {
        if (this.gameObject.activeSelf)
        {
            timer += Time.deltaTime;

            if (timer >= displayTime)
            {
                this.gameObject.SetActive(false);
                timer = 0f;
            }
        }
    }
}
