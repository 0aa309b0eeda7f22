/*
 * Moves a thrown weapon from startingPosition to endPositions, back again for returning weapons,
 * then deactivates and resets it. InputManager sets the fields and activates the object for each
 * shot.
 */
using UnityEngine;

public class Projectiles : MonoBehaviour 
{
    public Vector2 startingPosition;
    public Vector2 endPositions;
    public bool returnWeapon = false;
    public bool ironman = false;

    public bool forwardMove = true;
    /// <summary>
    /// Shared by both legs: it counts up to moveTime going out and back down to 0 on the return, so
    /// the return retraces the same path.
    /// </summary>
    private float moveTimer;
    private float moveTime = 0.2f;

    void Update()
    {
        if (!ironman)
        {
            if (forwardMove)
            {
                if (moveTimer < moveTime)
                {
                    moveTimer += Time.deltaTime;

                    // Vector2.Lerp clamps t to 0..1, so the frame that overshoots 0.2 lands
                    // exactly on the target.
                    transform.position = Vector2.Lerp(startingPosition, endPositions, moveTimer / moveTime);

                }
                else
                {
                    forwardMove = false;
                }
            }
            else if (returnWeapon)
            {
                if (moveTimer > 0)
                {
                    moveTimer -= Time.deltaTime;

                    transform.position = Vector2.Lerp(startingPosition, endPositions, moveTimer / moveTime);

                }
                else
                {
                    returnWeapon = false;
                }
            }
            else
            {
                ResetWeapon();
            }
        }
        else
        {
            // Iron Man mode: the object stays pinned at the start and widens by 50 in x each
            // frame.
            transform.position = startingPosition;
            transform.localScale = new Vector3(transform.localScale.x + 50, transform.localScale.y, transform.localScale.z);
        }
    }

    private void ResetWeapon()
    {
        gameObject.SetActive(false);
        moveTimer = 0;
        transform.position = startingPosition;
    }

    /// <summary>
    /// A hit on an object named Hulk plays the hit sound and places the boom effect on it. A
    /// one-way weapon resets at once, while a returning one turns back from wherever its timer
    /// stands.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.name == "Hulk")
        {
            if (!returnWeapon)
            {
                ResetWeapon();
                other.GetComponent<Hulk>().hulkHit.Play();
                other.GetComponent<Hulk>().hulkBoom.transform.position = other.transform.position;
                other.GetComponent<Hulk>().hulkBoom.SetActive(true);
            }
            else
            {
                forwardMove = false;
                other.GetComponent<Hulk>().hulkHit.Play();
                other.GetComponent<Hulk>().hulkBoom.transform.position = other.transform.position;
                other.GetComponent<Hulk>().hulkBoom.SetActive(true);
            }
            
        }
    }
}
