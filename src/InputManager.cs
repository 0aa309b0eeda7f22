/*
 * Drives a prompt-and-respond combat loop. CreatePattern fills a stack with random input prompts
 * for one or both heroes. Update shows the top prompt while the Hulk attacks or nears an explosive
 * obstacle, and the public Avenger* methods record the player's latest input in currentInput. When
 * that input matches the top prompt, Update fires the matching hero's projectile through
 * fireProjectile, pops the prompt and counts numberOfInputs down. At zero, Update clears every
 * prompt, triggers the Hulk's hit reaction and either redirects it or moves to the next obstacle,
 * then restores the count from hulk.maxNumberInputs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InputManager : MonoBehaviour 
{
	/// <summary>
	/// Values alternate between the two heroes: every even value (Tap1 = 0, Swipe1 = 2, DoubleTap1
	/// = 4, TripleTap1 = 6) belongs to the first hero and every odd one to the second. Update
	/// relies on that parity, and the integer value also indexes tapImages and tapTrackers, so a
	/// queued DoubleTap2 reads entry 5.
	/// </summary>
	public enum InputTypes {Tap1, Tap2, Swipe1, Swipe2, DoubleTap1, DoubleTap2, TripleTap1, TripleTap2, NoAction};

	public Hulk hulk;

	/// <summary>
	/// Prompts still to be answered in the current pattern. Update ends the pattern when this
	/// reaches zero, not when the stack empties, and then resets it from hulk.maxNumberInputs.
	/// </summary>
	public int numberOfInputs;

	/// <summary>
	/// Filled by CreatePattern and consumed from the top, so the last prompt generated is the first
	/// one shown.
	/// </summary>
	public Stack<InputTypes> inputsToFire = new Stack<InputTypes>(); 

    /// <summary>
    /// Latest input recorded by the Avenger* methods. It stays set until a matching prompt consumes
    /// it, so a non-matching input does nothing until it is overwritten.
    /// </summary>
    private InputTypes currentInput = InputTypes.NoAction;

	/// <summary>
	/// Cleared once the sound for the top prompt has played, so the sound plays once per prompt
	/// rather than every frame; it is set again on each pop.
	/// </summary>
	private bool playPrompt = true;

	public GridManager gridManager;

    public int avengeNum;

    /// <summary>
    /// Hero whose side fires the closing shot when an attack pattern finishes; set by CreatePattern
    /// and RandomInput.
    /// </summary>
    public Avenger currentAvenger;

    public Projectiles projectile1;
    public Projectiles projectile2;

    public GameObject ironBeam;

    //0 = Tap 1
    //1 = Tap 2
    //2 = Swipe 1
    //3 = Swipe 2
    public GameObject[] tapImages;
    /// <summary>
    /// Parallel to tapImages and indexed the same way, by the enum's integer value.
    /// </summary>
    public GameObject[] tapTrackers;

    public AudioSource hawkeye;
    public AudioSource ironman;
    public AudioSource blackwidow;
    public AudioSource thor;
    public AudioSource captain;

    public AudioSource tapSound;
    public AudioSource swipeSound;

    public Sprite[] captainShield;
    public Sprite ironmanBeam;
    public Sprite[] thorHammer;
    public Sprite[] blackwidowBullets;
    public Sprite[] hawkeyeArrows; 

    /// <summary>
    /// Sets how many input kinds RandomInput can draw; the worked ranges are in RandomInput.
    /// </summary>
    public int maxRandom;

    /// <summary>
    /// Pushes numberOfInputs prompts for the slot "First", "Second" or "Third" (both heroes)
    /// without clearing the stack first; ClearPrompts does that. For "Third", RandomInput
    /// overwrites currentAvenger on each draw, so it ends on the hero of the last prompt pushed,
    /// which is also the top of the stack. Any other slot name pushes NoAction entries.
    /// </summary>
    public void CreatePattern(string avengerType)
    {
        currentAvenger = gridManager.GetAvenger(avengerType);

        for (int i = 0; i < numberOfInputs; i++)
        {
            inputsToFire.Push(RandomInput(avengerType));
        }
    }

    /// <summary>
    /// Plays the sound for the hero matched by avengerName; an unrecognised name plays nothing.
    /// </summary>
    public void PlayAvengerAttack(Avenger avenger)
    {
        if (avenger.avengerName == "Hawkeye")
        {
            hawkeye.Play();
        }
        else if (avenger.avengerName == "IronMan")
        {
            ironman.Play();
        }
        else if (avenger.avengerName == "BlackWidow")
        {
            blackwidow.Play();
        }
        else if (avenger.avengerName == "Thor")
        {
            thor.Play();
        }
        else if (avenger.avengerName == "CaptainAmerica")
        {
            captain.Play();
        }
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so this draw runs from 0 to maxRandom
    /// - 2. With maxRandom = 3 the value is 0 or 1, and the "First" and "Second" cases only yield a
    /// Tap or a Swipe.
    /// </summary>
    private InputTypes RandomInput(string curAvenger)
    {
        int value = Random.Range(0, maxRandom - 1);

        if (curAvenger == "First")
        {
            currentAvenger = gridManager.GetAvenger("First");

            if (value == 0)
            {
                return InputTypes.Tap1;
            }
            else if (value == 1)
            {
                return InputTypes.Swipe1;
            }
            else if (value == 2)
            {
                return InputTypes.DoubleTap1;
            }
            else
            {
                return InputTypes.TripleTap1;
            }
        }
        else if (curAvenger == "Second")
        {
            currentAvenger = gridManager.GetAvenger("Second");

            if (value == 0)
            {
                return InputTypes.Tap2;
            }
            else if (value == 1)
            {
                return InputTypes.Swipe2;
            }
            else if (value == 2)
            {
                return InputTypes.DoubleTap2;
            }
            else
            {
                return InputTypes.TripleTap2;
            }
        }
        else if (curAvenger == "Third")
        {
            // Both heroes share one draw from 0 to 2 * maxRandom - 2, and each value picks both a
            // prompt and the hero it belongs to. With maxRandom = 3 the draw is 0 to 4, giving
            // Tap1, Tap2, Swipe1, Swipe2 or DoubleTap1.
            value = Random.Range(0, maxRandom * 2 - 1);

            if (value == 0)
            {
                currentAvenger = gridManager.GetAvenger("First");
                return InputTypes.Tap1;
            }
            else if (value == 1)
            {
                currentAvenger = gridManager.GetAvenger("Second");
                return InputTypes.Tap2;
            }
            else if (value == 2)
            {
                currentAvenger = gridManager.GetAvenger("First");
                return InputTypes.Swipe1;
            }
            else if (value == 3)
            {
                currentAvenger = gridManager.GetAvenger("Second");
                return InputTypes.Swipe2;
            }
            else if (value == 4)
            {
                currentAvenger = gridManager.GetAvenger("First");
                return InputTypes.DoubleTap1;
            }
            else if (value == 5)
            {
                currentAvenger = gridManager.GetAvenger("Second");
                return InputTypes.DoubleTap2;
            }
            else if (value == 6)
            {
                currentAvenger = gridManager.GetAvenger("First");
                return InputTypes.TripleTap1;
            }
            else
            {
                currentAvenger = gridManager.GetAvenger("Second");
                return InputTypes.TripleTap2;
            }
        }

        // Reached only when curAvenger is none of the three slot names.
        return InputTypes.NoAction;
    }

	/// <summary>
	/// Runs at most one branch per frame. Order matters: the first branch also needs numberOfInputs
	/// &gt; 0 and a non-explosive obstacle, so an explosive obstacle is handled only by the
	/// movement branch.
	/// </summary>
	void Update () 
	{
        // Once the final tile is reached, every frame only clears the prompts.
        if (!gridManager.FinalTile())
        {
            // Attack phase: prompts are answered while the Hulk attacks a normal obstacle.
            if (hulk.hulkAttack && numberOfInputs > 0 && hulk.currentObstacle.name != "ExplosiveObstacle")
            {
                // The stack can be empty here, for example after a pattern ends and before
                // CreatePattern refills it; nothing is shown then.
                if (inputsToFire.Count > 0)
                {
                    InputTypes currentProjectile = inputsToFire.Peek();

                    // Re-enabled every frame while this prompt is on top; its PromptLerp slides it
                    // in.
                    tapImages[(int)currentProjectile].SetActive(true);
                    tapTrackers[(int)currentProjectile].SetActive(true);

                    if (playPrompt)
                    {
                        // Only plain taps use tapSound here; swipes and double or triple taps all
                        // use swipeSound.
                        if (currentProjectile == InputTypes.Tap1 || currentProjectile == InputTypes.Tap2)
                        {
                            tapSound.Play();
                        }
                        else
                        {
                            swipeSound.Play();
                        }
                        playPrompt = false;
                        
                    }
                    
                    // Matching is checked every frame, so an input recorded before this prompt
                    // appeared fires it as soon as it reaches the top.
                    if (currentInput == currentProjectile)
                    {
                            // The firing hero comes from the prompt type: even types belong to the
                            // first hero.
                            if ((int)currentProjectile % 2 == 0)
                            {
                                fireProjectile(projectile1, gridManager.GetAvenger("First"));
                            }
                            else
                            {
                                fireProjectile(projectile2, gridManager.GetAvenger("Second"));
                            }
                            // The count drops, then the prompt is hidden and its slide restarted
                            // for next time. The pop comes after, so the next Update shows the
                            // following prompt.
                            numberOfInputs--;
                            tapImages[(int)currentProjectile].SetActive(false);
                            tapImages[(int)currentProjectile].GetComponent<PromptLerp>().ResetPosition();
                            tapTrackers[(int)currentProjectile].SetActive(false);
                            inputsToFire.Pop();
                            playPrompt = true;
                             
                            currentInput = InputTypes.NoAction;                   
                    }
                }
            }
            else if (hulk.moveHulk && hulk.moveTimer >= 0.5f && numberOfInputs > 0 && hulk.currentObstacle != null)
            {
                // Movement phase: prompts apply only to an explosive obstacle, and only once
                // hulk.moveTimer reaches 0.5.
                if (inputsToFire.Count > 0)
                {
                    if (hulk.currentObstacle.name.Equals("ExplosiveObstacle"))
                    {
                        InputTypes currentProjectile = inputsToFire.Peek();

                        tapImages[(int)currentProjectile].SetActive(true);
                        tapTrackers[(int)currentProjectile].SetActive(true);

                        if (playPrompt)
                        {
                            // Here every tap kind, including double and triple taps, uses
                            // tapSound; only swipes use swipeSound.
                            if (currentProjectile == InputTypes.Tap1 || currentProjectile == InputTypes.Tap2 || currentProjectile == InputTypes.DoubleTap1 || currentProjectile == InputTypes.DoubleTap2 || currentProjectile == InputTypes.TripleTap1 || currentProjectile == InputTypes.TripleTap2)
                            {
                                tapSound.Play();
                            }
                            else
                            {
                                swipeSound.Play();
                            }

                            playPrompt = false;

                        }

                        if (currentInput == currentProjectile)
                        {
                            // Lists exactly the even enum values, so it picks the same hero as the
                            // parity test in the attack branch.
                            if (currentProjectile == InputTypes.Tap1 || currentProjectile == InputTypes.Swipe1 || currentProjectile == InputTypes.DoubleTap1 || currentProjectile == InputTypes.TripleTap1)
                            {
                                fireProjectile(projectile1, gridManager.GetAvenger("First"));
                            }
                            else
                            {
                                fireProjectile(projectile2, gridManager.GetAvenger("Second"));
                            }
                            numberOfInputs--;
                            tapImages[(int)currentProjectile].SetActive(false);
                            tapImages[(int)currentProjectile].GetComponent<PromptLerp>().ResetPosition();
                            tapTrackers[(int)currentProjectile].SetActive(false);
                            inputsToFire.Pop();
                            playPrompt = true;

                            currentInput = InputTypes.NoAction; 
                        }
                    }
                }
            }
            else if (hulk.moveHulk && numberOfInputs == 0)
            {
                // Pattern finished while moving: both Hulk flags stop, the hit reaction plays and
                // the Hulk is redirected, then the count is restored for the next pattern.
                ClearPrompts();
                hulk.moveHulk = false;
                hulk.hulkAttack = false;
                hulk.hulkAnimator.SetTrigger("Hit");
                hulk.Redirect();
                numberOfInputs = hulk.maxNumberInputs;
            }
            else if (hulk.hulkAttack && numberOfInputs == 0)
            {
                // Pattern finished while attacking: one closing shot fires from currentAvenger's
                // side before the hit reaction and the move to the next obstacle. currentAvenger
                // must already be set by CreatePattern, since its avengerType is read here.
                ClearPrompts();
                if (currentAvenger.avengerType.Equals("First"))
                {
                    fireProjectile(projectile1, gridManager.GetAvenger("First"));
                }
                else
                {
                    fireProjectile(projectile2, gridManager.GetAvenger("Second"));
                }
                hulk.hulkAnimator.SetTrigger("Hit");
                hulk.NextObstacle();
                numberOfInputs = hulk.maxNumberInputs;
            }
        }
        else
        {
            ClearPrompts();
        }
	}

    /// <summary>
    /// Arms a projectile to fly from the avenger's position to the Hulk's, then picks the sprite
    /// and mirrors it by hulk.exitDirection; the sign of the x scale of 20 flips the image.
    /// forwardMove and ironman are reset here because the same Projectiles object is reused for
    /// every shot of its side.
    /// </summary>
    private void fireProjectile(Projectiles projectile, Avenger avenger)
    {
        projectile.startingPosition = avenger.transform.position;
        projectile.endPositions = hulk.transform.position;
        projectile.forwardMove = true;
        projectile.ironman = false;
        // Identity rotation, clearing any rotation left from an earlier shot.
        projectile.gameObject.transform.rotation = new Quaternion(0, 0, 0, 1);
        projectile.gameObject.GetComponent<SpriteRenderer>().enabled = true;

        avenger.avengerAnimator.SetTrigger("Attack");

        switch (avenger.avengerName)
        {
            case "Hawkeye":
                {
                    // Hawkeye and Black Widow shots vanish on hit, while Thor and Captain America
                    // set returnWeapon so the weapon flies back.
                    projectile.returnWeapon = false;

                    if (hulk.exitDirection == "Right")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = hawkeyeArrows[1];
                        projectile.transform.localScale = new Vector3(-20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Left")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = hawkeyeArrows[0];
                        projectile.transform.localScale = new Vector3(20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Up")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = hawkeyeArrows[0];
                        projectile.transform.localScale = new Vector3(-20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Down")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = hawkeyeArrows[1];
                        projectile.transform.localScale = new Vector3(20, 20, 1);
                    }

                    break;
                }
            case "IronMan":
                {
                    // Iron Man's shot is drawn by the beam, so the projectile's sprite is hidden
                    // while the object still travels to the Hulk; the beam's end is set to the
                    // avenger's hand.
                    projectile.gameObject.GetComponent<SpriteRenderer>().enabled = false;

                    ironBeam.GetComponent<BeamRenderer>().objectA = avenger.handPosition;
                    ironBeam.GetComponent<BeamAnimator>().test = true;

                    break;
                }
            case "BlackWidow":
                {
                    projectile.returnWeapon = false;

                    if (hulk.exitDirection == "Right")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = blackwidowBullets[0];
                        projectile.transform.localScale = new Vector3(20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Down")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = blackwidowBullets[0];
                        projectile.transform.localScale = new Vector3(-20, 20, 1);
                    }
                    break;
                }
            case "Thor":
                {
                    projectile.returnWeapon = true;

                    if (hulk.exitDirection == "Right")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = thorHammer[0];
                        projectile.transform.localScale = new Vector3(20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Left")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = thorHammer[1];
                        projectile.transform.localScale = new Vector3(20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Up")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = thorHammer[1];
                        projectile.transform.localScale = new Vector3(-20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Down")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = thorHammer[0];
                        projectile.transform.localScale = new Vector3(-20, 20, 1);
                    }
                    break;
                }
            case "CaptainAmerica":
                {
                    projectile.returnWeapon = true;

                    if (hulk.exitDirection == "Right")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = captainShield[0];
                        projectile.transform.localScale = new Vector3(20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Left")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = captainShield[1];
                        projectile.transform.localScale = new Vector3(20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Up")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = captainShield[1];
                        projectile.transform.localScale = new Vector3(-20, 20, 1);
                    }
                    else if (hulk.exitDirection == "Down")
                    {
                        projectile.gameObject.GetComponent<SpriteRenderer>().sprite = captainShield[0];
                        projectile.transform.localScale = new Vector3(-20, 20, 1);
                    }
                    break;
                }
        }

        // Activated last, after every field is set, so Projectiles.Update starts from this shot's
        // values.
        projectile.gameObject.SetActive(true);
        PlayAvengerAttack(avenger);
    }

    /// <summary>
    /// Empties the stack and hides every prompt and tracker, resetting each prompt's slide so it
    /// starts from its start position when shown again. numberOfInputs is restored separately by
    /// Update.
    /// </summary>
    public void ClearPrompts()
    {
        inputsToFire.Clear();
        foreach (GameObject g in tapImages)
        {
            g.GetComponent<PromptLerp>().ResetPosition();
            g.SetActive(false);
        }
        foreach (GameObject t in tapTrackers)
        {
            t.SetActive(false);
        }
    }

	/// <summary>
	/// One entry point per enum value except NoAction. Each only records the input, and Update
	/// decides whether it fires.
	/// </summary>
	public void AvengerOneTap()
	{
		currentInput = InputTypes.Tap1;
	}

	public void AvengerOneSwipe()
	{
		currentInput = InputTypes.Swipe1;
	}

	public void AvengerTwoTap()
	{
		currentInput = InputTypes.Tap2;
	}

	public void AvengerTwoSwipe()
	{
		currentInput = InputTypes.Swipe2;
	}

    public void AvengerOneDouble()
    {
        currentInput = InputTypes.DoubleTap1;
    }

    public void AvengerTwoDouble()
    {
        currentInput = InputTypes.DoubleTap2;
    }

    public void AvengerOneTriple()
    {
        currentInput = InputTypes.TripleTap1;
    }

    public void AvengerTwoTriple()
    {
        currentInput = InputTypes.TripleTap2;
    }
}
