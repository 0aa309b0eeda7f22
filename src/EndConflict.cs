/*
 * Runs a tapping contest meter. conflictMeter starts at 50 and drains by 6 per second, and each
 * SuperTap adds 1. At 7 or less the game is lost with an explosion, and at 100 it is won. The
 * meter value also decides how many shock animators show and how fast they play. While the game
 * controller is paused, the prompts stay hidden.
 */
using UnityEngine;

public class EndConflict : MonoBehaviour
{
    public GameObject superTap;
    public GameObject superPrompt;
    public GameObject superPrompt2;
    public GameObject glowEffect;

    public GameObject conflictDisplay;

    public RectTransform hulkBusterMeter;

    public AudioSource shockSound;
    public AudioSource tankBoom;

    public GameController gameController;

    public Animator[] shockEffects;
    public GameObject explosion;

    /// <summary>
    /// Without taps, the meter falls from 50 to the losing value in about 7 seconds (43 / 6).
    /// </summary>
    float conflictMeter = 50;
    float flickerTimer;
    float flickerTime = 0.25f;

    void Update()
    {
        if(gameController.paused)
        {
            HideUI();
        }
        else
        {
            // Shocks switch on cumulatively: from 50 only index 0 shows, from 65 index 1 joins,
            // and from 80 indexes 2 and 3 join. Below 50 all are hidden. All four animators get
            // the tier's speed trigger every frame, so shockEffects needs at least four entries.
            if (conflictMeter >= 80)
            {
                shockEffects[2].gameObject.SetActive(true);
                shockEffects[3].gameObject.SetActive(true);

                for (int i = 0; i < 4; i++)
                {
                    shockEffects[i].SetTrigger("Faster");
                }
            }
            else if (conflictMeter >= 65)
            {
                shockEffects[2].gameObject.SetActive(false);
                shockEffects[3].gameObject.SetActive(false);
                shockEffects[1].gameObject.SetActive(true);

                for (int i = 0; i < 4; i++)
                {
                    shockEffects[i].SetTrigger("Fast");
                }
            }
            else if (conflictMeter >= 50)
            {
                shockEffects[2].gameObject.SetActive(false);
                shockEffects[3].gameObject.SetActive(false);
                shockEffects[1].gameObject.SetActive(false);
                shockEffects[0].gameObject.SetActive(true);

                for (int i = 0; i < 4; i++)
                {
                    shockEffects[i].SetTrigger("Slow");
                }
            }
            else if (conflictMeter >= 0)
            {
                shockEffects[2].gameObject.SetActive(false);
                shockEffects[3].gameObject.SetActive(false);
                shockEffects[1].gameObject.SetActive(false);
                shockEffects[0].gameObject.SetActive(false);
            }


            // Win and lose are each latched once. After either flag is set, the drain branch no
            // longer runs, so the meter and bar freeze.
            if (conflictMeter <= 7 && !gameController.loseGame)
            {
                gameController.loseGame = true;
                tankBoom.Play();
                explosion.SetActive(true);
            }
            else if (conflictMeter >= 100 && !gameController.winGame)
            {
                gameController.winGame = true;
            }
            else if (!gameController.loseGame && !gameController.winGame)
            {
                conflictMeter -= Time.deltaTime * 6;
                // Bar width scales from 0 to 260 with the meter, so a meter of 50 gives 130.
                hulkBusterMeter.sizeDelta = new Vector2(260 * (conflictMeter / 100), 257);

                if (!superTap.activeSelf)
                {
                    conflictDisplay.SetActive(true);
                    superPrompt.SetActive(true);
                    superPrompt2.SetActive(true);
                }

                // While the tap target is hidden, the glow stays off. After flickerTime (0.25 s)
                // both come back.
                if (!superTap.activeSelf)
                {
                    glowEffect.SetActive(false);
                    if (flickerTimer < flickerTime)
                    {
                        flickerTimer += Time.deltaTime;
                    }
                    else
                    {
                        superTap.SetActive(true);
                        glowEffect.SetActive(true);

                        flickerTimer = 0f;
                    }
                }
            }
        }
    }

    public void HideUI()
    {
        superTap.SetActive(false);
        superPrompt.SetActive(false);
        superPrompt2.SetActive(false);
        conflictDisplay.SetActive(false);
    }

    /// <summary>
    /// The shock sound starts again only after its previous play has ended.
    /// </summary>
    public void SuperTap()
    {
        conflictMeter++;

        if (!shockSound.isPlaying)
        {
            shockSound.Play();
        }
    }
}
