/*
 * Keeps an obstacle's sprite in step with its health each frame and shows explosion effects when
 * it is blown up.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour 
{
	public GameObject explosionSprite;
    public Sprite obstacleImage;
	public Sprite[] obstacleStates;
	
	public int health;
    private int maxHealth = 2;

	public string avengerLane;
	
	public GameObject groundMark;

    public void Explosion()
    {
        health = 0;
        explosionSprite.SetActive(true);
        groundMark.SetActive(true);
    }

	/// <summary>
	/// Health of 2 or more shows state 0, 1 shows state 1, and 0 shows state 2; a negative health
	/// keeps the last sprite.
	/// </summary>
	void Update () 
	{
		if(health >= maxHealth)
		{
			obstacleImage = obstacleStates[0];
		}
		else if (health == 1)
		{
			obstacleImage = obstacleStates[1];
		}
		else if (health == 0)
		{
			obstacleImage = obstacleStates[2];
		}

        GetComponent<SpriteRenderer>().sprite = obstacleImage;
	}
}
