/*
 * Drives the Hulk through a level. He moves from startPosition to endPosition over totalTime,
 * stops to attack obstacles he collides with, and at the end of each leg either shifts the grid in
 * exitDirection or, on the final tile, turns onto a redirect path. Update runs every frame and
 * chooses Attack or Move from the moveHulk, hulkAttack and finalTile flags. The collision handler,
 * AvengerHit, NextObstacle and Redirect set those flags. SetObstaclePath must run before
 * NextObstacle, because NextObstacle indexes the array it fills.
 */
using UnityEngine;
using UnityEngine.UI;

public class Hulk : MonoBehaviour
{
    /// <summary>
    /// Waypoints for the current run. obstacleNumber indexes the next one to head for, so it runs
    /// from 1 after SetObstaclePath up to the array length.
    /// </summary>
    private Transform[] obstacleTransitions;
    private int numberOfObstacles;
    public bool moveHulk;
    public bool hulkAttack;
    /// <summary>
    /// Seconds counted since the last strike. Attack strikes once this passes hulkAttackTime, so a
    /// strike lands roughly every 0.75 s.
    /// </summary>
    public float hulkAttackTimer;
    public float hulkAttackTime = 0.75f;
    public Vector2 startPosition;
    public Vector2 endPosition;
    public Vector2 redirectPosition;
    /// <summary>
    /// Move uses moveTimer / totalTime as the lerp fraction. For example, moveTimer 1.25 with
    /// totalTime 2.5 puts the Hulk half way. NextObstacle sets totalTime to 5 for the last leg, and
    /// Redirect sets it back to 2.5.
    /// </summary>
    public float moveTimer;
    public float totalTime = 2.5f;
    public int obstacleNumber;
    public GridManager gridManager;
    public GameController gameController;
    public Obstacle currentObstacle;
    //Directions
    public string redirectDirection = "Up";
    /// <summary>
    /// Compared only against the literals Up, Down, Left and Right. Once exitDirection equals
    /// redirectDirection, obstacle collisions are ignored and a Second avenger hit no longer
    /// redirects.
    /// </summary>
    public string exitDirection = "Left";
    /// <summary>
    /// Hits left before a First avenger can stop the Hulk. It starts at 4 and is reset to 5 each
    /// time the grid shifts. At 0 the Hulk is stopped and can be redirected by a Second avenger.
    /// </summary>
    private int hulkHealth = 4;
    /// <summary>
    /// Start fills this and endHolder with copies of the start and end positions set in the
    /// inspector.
    /// </summary>
    public Vector2 startHolder;
    public Vector2 endHolder;
    public InputManager inputManager;
    //sound effects
    public AudioSource tankerExplosion;
    public AudioSource smallExplosion;
    public AudioSource ironmanHit;
    public AudioSource blackwidowHit;
    public AudioSource captainHit;
    public AudioSource thorHit;
    public AudioSource hawkeyeHit;
    public AudioSource hulkHit;
    public AudioSource hulkRun;
    /// <summary>
    /// Written into inputManager.numberOfInputs when NextObstacle reaches the final leg.
    /// </summary>
    public int maxNumberInputs = 1;

    //sprites
    public SpriteRenderer hulkRenderer;
    public Sprite hulkFront;
    public Sprite hulkBack;
    public Animator hulkAnimator;
    public RuntimeAnimatorController hulkFrontAnim;
    public RuntimeAnimatorController hulkBackAnim;
    //boom
    public GameObject hulkBoom;
    public GameObject boomGraphic;
    public GameObject avenger1Boom;
    public GameObject avenger2Boom;
    public AudioSource yeahSound;

    private void Start()
    {
        startHolder = startPosition;
        endHolder = endPosition;

    }

    /// <summary>
    /// Time.timeScale is global and outlives this object, so destroying it while paused would
    /// otherwise leave the game frozen at 0.
    /// </summary>
    private void OnDestroy()
    {
        Time.timeScale = 1;
    }



    // Update is called once per frame
    void Update()
    {
        // Pausing sets timeScale to 0, which also zeroes Time.deltaTime and so halts every timer
        // here. The unpaused branch puts it back to 1 in case a pause left it at 0.
        if (gameController.paused == false)
        {
            if (Time.timeScale != 1)
            {
                Time.timeScale = 1;
            }
            // Attack takes priority over Move. While both flags are false the Hulk stands still.
            if (!finalTile)
            {
                if (hulkAttack)
                {
                    Attack();
                }
                else if (moveHulk)
                {
                    Move();
                    if (!hulkRun.isPlaying)
                    {
                        hulkRun.Play();
                    }
                }
            }
            else
            {
                // On the final tile the attack flag is cleared and Run is re-triggered every
                // frame, so only movement continues.
                hulkAnimator.SetTrigger("Run");
                hulkAttack = false;
                if (moveHulk)
                {
                    Move();
                    if (!hulkRun.isPlaying)
                    {
                        hulkRun.Play();
                    }
                }

            }

        }
        else
        {
            Time.timeScale = 0f;
        }
    }

    /// <summary>
    /// Targets the first waypoint and leaves obstacleNumber at 1, so the next NextObstacle heads
    /// for the second. startPosition is not set here, so the first leg starts from whatever it
    /// already holds. An empty array throws on the index.
    /// </summary>
    public void SetObstaclePath(Transform[] obstaclePath)
    {
        obstacleNumber = 0;
        obstacleTransitions = obstaclePath;
        endPosition = obstacleTransitions[obstacleNumber].position;
        moveHulk = true;
        numberOfObstacles = obstacleTransitions.Length;

        obstacleNumber++;
    }
    //hulk will take a hit
    public void AvengerHit(Avenger avenger)
    {
        // A single shared test projectile is launched from the avenger toward the Hulk, but only
        // when it is inactive. The hit below is counted either way.
        if (!gridManager.testProjectile.gameObject.activeSelf)
        {
            gridManager.testProjectile.gameObject.transform.position = avenger.transform.position;
            gridManager.testProjectile.startingPosition = new Vector2(avenger.transform.position.x, avenger.transform.position.y);
            gridManager.testProjectile.endPositions = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
            gridManager.testProjectile.gameObject.SetActive(true);
        }




        // A First hit counts only while moveTimer is in [1.25, 1.75), which is 50% to 70% of a 2.5
        // s leg, and each counted hit steps the lerp back by 0.1 s. From health 4, three such hits
        // reach 1, and the next First hit stops the Hulk at health 0 whatever the timing.
        if (avenger.avengerType == "First" && hulkHealth > 1 && moveTimer >= 1.25f && moveTimer < 1.75f)
        {
            hulkHealth--;
            moveTimer -= 0.1f;
        }
        else if (avenger.avengerType == "First" && hulkHealth == 1)
        {
            moveHulk = false;
            hulkHealth--;
        }
        else if (avenger.avengerType == "Second" && hulkHealth == 0)
        {
            //redirect special
            if (exitDirection != redirectDirection)
            {
                // Only a Second hit on a stopped Hulk (health 0) redirects him. It starts a fresh
                // leg from where he stands toward redirectPosition.
                startPosition = new Vector2(transform.localPosition.x, transform.localPosition.y);
                endPosition = redirectPosition;
                exitDirection = redirectDirection;
                moveTimer = 0;
                moveHulk = true;
            }
        }

    }

    /// <summary>
    /// Movement freezes while the animator's base layer is in the HulkHit state. Otherwise
    /// moveTimer advances and localPosition is lerped, with z set to 0 from the Vector2 endpoints.
    /// Once moveTimer passes totalTime the leg is over and the branches below decide what happens
    /// next.
    /// </summary>
    void Move()
    {
        if (!hulkAnimator.GetCurrentAnimatorStateInfo(0).IsName("HulkHit"))
        {
            if (moveTimer <= totalTime)
            {
                moveTimer += Time.deltaTime;
                transform.localPosition = Vector3.Lerp(startPosition, endPosition, moveTimer / totalTime);
            }
            else
            {
                // Redirect resets moveTimer and picks a new target before the grid check below
                // runs.
                if (finalTile)
                {
                    Redirect();
                }
                // While the grid is not on its last tile, finishing a leg shifts the grid toward
                // exitDirection, resets health to 5 and stops movement. Queued inputs are cleared
                // first so none fire across the shift.
                if (!gridManager.FinalTile())
                {
                    inputManager.inputsToFire.Clear();
                    if (exitDirection == "Right")
                    {
                        gridManager.ShiftGridRight();
                        hulkHealth = 5;
                    }
                    else if (exitDirection == "Left")
                    {
                        gridManager.ShiftGridLeft();
                        hulkHealth = 5;
                    }
                    else if (exitDirection == "Up")
                    {
                        gridManager.ShiftGridUp();
                        hulkHealth = 5;
                    }
                    else if (exitDirection == "Down")
                    {
                        gridManager.ShiftGridDown();
                        hulkHealth = 5;
                    }
                    moveHulk = false;
                }
                else
                {

                    // This uses the Animator on this GameObject rather than the hulkAnimator
                    // field.
                    GetComponent<Animator>().SetTrigger("Idle");

                    moveHulk = false;
                }

            }
        }
    }

    //attack what is in front of him
    void Attack()
    {
        // Each strike waits until hulkAttackTimer exceeds hulkAttackTime. The collision handler
        // sets the obstacle's health to 2, so the first two strikes show the small damage popup.
        // The third strike, at health 0, shows the larger popup, explodes the obstacle and calls
        // NextObstacle, which takes about 2.25 s in all.
        if (hulkAttackTimer <= hulkAttackTime)
        {
            hulkAttackTimer += Time.deltaTime;
        }
        else
        {
            if (currentObstacle.health > 0)
            {
                // Integer Random.Range excludes its upper bound, so combo is 0, 1 or 2, picking
                // one of three explosion animations with equal odds.
                int combo = UnityEngine.Random.Range(0, 3);
                if (combo == 0)
                {
                    boomGraphic.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = boomGraphic.GetComponent<Explosion>().boomController;
                }
                else if (combo == 1)
                {
                    boomGraphic.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = boomGraphic.GetComponent<Explosion>().boom2Controller;
                }
                else
                {
                    boomGraphic.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = boomGraphic.GetComponent<Explosion>().crashController;
                }
                boomGraphic.transform.position = currentObstacle.transform.position;
                // The popup's anchored position is taken straight from the obstacle's world
                // position.
                damageTwo.GetComponent<RectTransform>().anchoredPosition = currentObstacle.transform.position;
                damageTwo.GetComponent<Damage>().startPos = currentObstacle.transform.position;
                damageTwo.GetComponent<Damage>().endPos = new Vector3(currentObstacle.transform.position.x, currentObstacle.transform.position.y);
                damageTwo.SetActive(true);
                boomGraphic.SetActive(true);
                smallExplosion.Play();
                currentObstacle.health -= 1;
                hulkAttackTimer = 0;
            }
            else
            {
                int combo = UnityEngine.Random.Range(0, 3);
                if (combo == 0)
                {
                    boomGraphic.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = boomGraphic.GetComponent<Explosion>().boomController;
                }
                else if (combo == 1)
                {
                    boomGraphic.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = boomGraphic.GetComponent<Explosion>().boom2Controller;
                }
                else
                {
                    boomGraphic.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = boomGraphic.GetComponent<Explosion>().crashController;
                }
                boomGraphic.transform.position = currentObstacle.transform.position;
                damageFive.GetComponent<RectTransform>().anchoredPosition = currentObstacle.transform.position;
                damageFive.GetComponent<Damage>().startPos = currentObstacle.transform.position;
                damageFive.GetComponent<Damage>().endPos = new Vector3(currentObstacle.transform.position.x, currentObstacle.transform.position.y);
                damageFive.SetActive(true);
                boomGraphic.SetActive(true);
                hulkAnimator.SetTrigger("Run");
                smallExplosion.Play();
                // SendMessage calls any method named Explosion on the obstacle's GameObject.
                currentObstacle.GetComponent<Obstacle>().SendMessage("Explosion");
                NextObstacle();
            }

        }
    }

    /// <summary>
    /// Turns the Hulk onto redirectDirection. The direction being left picks the target point, and
    /// the new direction picks the animator controller and facing, where a negative x scale mirrors
    /// the sprite. Off the final tile it also resets the leg time to 2.5 s, plays the cheer and
    /// shows an encouragement.
    /// </summary>
    public void Redirect()
    {

        if (!finalTile)
        {
            totalTime = 2.5f;
            //yeah sound
            yeahSound.Play();
            // Integer Range(0, 4) yields 0 to 3, so encouragements needs at least four entries.
            int encourage = Random.Range(0, 4);
            encouragements[encourage].SetActive(true);
            inputManager.ClearPrompts();
        }

       

        // holder keeps the direction being left, because exitDirection is overwritten next and the
        // target depends on both.
        string holder = exitDirection;
        exitDirection = redirectDirection;

        // If the previous direction matches neither case in the chosen branch, redirectPosition
        // keeps its earlier value and becomes the target anyway.
        if (exitDirection == "Right")
        {
            //sprite
            hulkAnimator.runtimeAnimatorController = hulkFrontAnim;
            transform.localScale = new Vector3(-35, 35, 1);
            if (holder == "Up")
            {
                redirectPosition = new Vector2(-280f, -100f);
            }
            //below
            else if (holder == "Down")
            {
                redirectPosition = new Vector2(-240f, -205f);
            }
        }

        //left
        else if (exitDirection == "Left")
        {
            //sprite
            hulkAnimator.runtimeAnimatorController = hulkBackAnim;
            transform.localScale = new Vector3(-35, 35, 1);
            //above
            if (holder == "Up")
            {
                redirectPosition = new Vector2(125f, 240f);
            }
            //below
            else if (holder == "Down")
            {
                redirectPosition = new Vector2(270f, 190f);
            }
        }

        //above
        else if (exitDirection == "Up")
        {
            //sprite
            hulkAnimator.runtimeAnimatorController = hulkBackAnim;
            transform.localScale = new Vector3(35, 35, 1);
            if (holder == "Right")
            {
                redirectPosition = new Vector2(-275f, 120f);
            }
            else if (holder == "Left")
            {
                redirectPosition = new Vector2(-245f, 220f);
            }
        }

        //below
        else if (exitDirection == "Down")
        {
            //sprite
            hulkAnimator.runtimeAnimatorController = hulkFrontAnim;
            transform.localScale = new Vector3(35, 35, 1);
            if (holder == "Right")
            {
                redirectPosition = new Vector2(180f, -220f);
            }
            else if (holder == "Left")
            {
                redirectPosition = new Vector2(265f, -210f);
            }
        }

        // The new leg starts at the current world position, with the lerp restarted at 0 toward
        // redirectPosition.
        startPosition = gameObject.transform.position;
        moveTimer = 0;
        endPosition = redirectPosition;
        moveHulk = true;
        inputManager.ClearPrompts();
    }

    /// <summary>
    /// Starts a leg from the current world position toward waypoint obstacleNumber, then advances
    /// the index, so obstacleNumber must be below the length on entry. With three waypoints,
    /// SetObstaclePath leaves the index at 1. The first call targets [1] and leaves 2, giving a 2.5
    /// s leg. The second call targets [2] and leaves 3, which equals the length, so it becomes the
    /// final 5 s leg.
    /// </summary>
    public void NextObstacle()
    {

        inputManager.ClearPrompts();
        startPosition = transform.position;
        endPosition = obstacleTransitions[obstacleNumber].position;
        moveHulk = true;
        hulkAttack = false;
        moveTimer = 0;
        hulkAttackTimer = 0;
        obstacleNumber++;

        if (obstacleNumber == obstacleTransitions.Length)
        {
            // On the final leg the input manager gets maxNumberInputs inputs and the Third
            // pattern, and the last waypoint's Obstacle becomes currentObstacle.
            inputManager.numberOfInputs = maxNumberInputs;
            inputManager.CreatePattern("Third");
            currentObstacle = obstacleTransitions[obstacleNumber - 1].gameObject.GetComponent<Obstacle>();
            totalTime = 5;
        }
        else
        {
            totalTime = 2.5f;
        }
    }

    /// <summary>
    /// Type First uses avenger1Boom; every other type string uses avenger2Boom.
    /// </summary>
    void PositionBoom(Vector3 avengerPosition, string type)
    {
        if (type == "First")
        {
            int combo = UnityEngine.Random.Range(0, 3);
            if (combo == 0)
            {
                avenger1Boom.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = avenger1Boom.GetComponent<Explosion>().boomController;
            }
            else if (combo == 1)
            {
                avenger1Boom.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = avenger1Boom.GetComponent<Explosion>().boom2Controller;
            }
            else
            {
                avenger1Boom.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = avenger1Boom.GetComponent<Explosion>().crashController;
            }
            avenger1Boom.transform.position = avengerPosition;
            avenger1Boom.SetActive(true);
        }
        else
        {
            int combo = UnityEngine.Random.Range(0, 3);
            if (combo == 0)
            {
                avenger2Boom.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = avenger2Boom.GetComponent<Explosion>().boomController;
            }
            else if (combo == 1)
            {
                avenger2Boom.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = avenger2Boom.GetComponent<Explosion>().boom2Controller;
            }
            else
            {
                avenger2Boom.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = avenger2Boom.GetComponent<Explosion>().crashController;
            }
            avenger2Boom.transform.position = avengerPosition;
            avenger2Boom.SetActive(true);
        }
    }

    /// <summary>
    /// Colliders are matched by GameObject name, so renaming a scene object changes which branch
    /// runs. Each named avenger plays its own hit sound, gets the Hit trigger and an explosion at
    /// its position, and queued inputs and prompts are cleared.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.name == "CaptainAmerica")
        {
            captainHit.Play();
            other.GetComponent<Animator>().SetTrigger("Hit");
            string type = other.GetComponent<Avenger>().avengerType;
            PositionBoom(other.transform.position, type);
            inputManager.inputsToFire.Clear();
            inputManager.ClearPrompts();
        }
        if (other.name == "IronMan")
        {
            ironmanHit.Play();
            other.GetComponent<Animator>().SetTrigger("Hit");
            string type = other.GetComponent<Avenger>().avengerType;
            PositionBoom(other.transform.position, type);
            inputManager.inputsToFire.Clear();
            inputManager.ClearPrompts();
        }
        if (other.name == "BlackWidow")
        {
            blackwidowHit.Play();
            other.GetComponent<Animator>().SetTrigger("Hit");
            string type = other.GetComponent<Avenger>().avengerType;
            PositionBoom(other.transform.position, type);
            inputManager.inputsToFire.Clear();
            inputManager.ClearPrompts();
        }
        if (other.name == "Thor")
        {
            thorHit.Play();
            other.GetComponent<Animator>().SetTrigger("Hit");
            string type = other.GetComponent<Avenger>().avengerType;
            PositionBoom(other.transform.position, type);
            inputManager.inputsToFire.Clear();
            inputManager.ClearPrompts();
        }
        if (other.name == "Hawkeye")
        {
            hawkeyeHit.Play();
            other.GetComponent<Animator>().SetTrigger("Hit");
            string type = other.GetComponent<Avenger>().avengerType;
            PositionBoom(other.transform.position, type);
            inputManager.inputsToFire.Clear();
            inputManager.ClearPrompts();
        }


        if (other.name == "HulkBuster")
        {

            busterBoom.transform.position = new Vector3(0, 0, 0);
            busterBoom.SetActive(true);
            // If the buster faces left (negative x scale), the combined object is mirrored by
            // negating its current x scale.
            if (other.transform.localScale.x < 0)
            {
                hulkAndBuster.transform.localScale = new Vector3(-hulkAndBuster.transform.localScale.x, hulkAndBuster.transform.localScale.y, hulkAndBuster.transform.localScale.z);
            }
            smallExplosion.Play();
            hulkHit.Play();
            hulkAndBuster.SetActive(true);
            // Deactivating this object stops its Update, so control passes to hulkAndBuster.
            this.gameObject.SetActive(false);
            other.gameObject.SetActive(false);
        }

        if (other.name == "ExplosiveObstacle")
        {
            int combo = UnityEngine.Random.Range(0, 3);
            if (combo == 0)
            {
                boomGraphic.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = boomGraphic.GetComponent<Explosion>().boomController;
            }
            else if (combo == 1)
            {
                boomGraphic.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = boomGraphic.GetComponent<Explosion>().boom2Controller;
            }
            else
            {
                boomGraphic.GetComponent<Explosion>().effectAnimator.runtimeAnimatorController = boomGraphic.GetComponent<Explosion>().crashController;
            }
            boomGraphic.transform.position = other.transform.position;
            // The damage popup is placed at currentObstacle, not at the collider, so
            // currentObstacle must already be assigned.
            damageTen.GetComponent<RectTransform>().anchoredPosition = currentObstacle.transform.position;
            damageTen.GetComponent<Damage>().startPos = currentObstacle.transform.position;
            damageTen.GetComponent<Damage>().endPos = new Vector3(currentObstacle.transform.position.x, currentObstacle.transform.position.y);
            damageTen.SetActive(true);
            boomGraphic.SetActive(true);
            other.SendMessage("Explosion");
            tankerExplosion.Play();
        }
        // Obstacles are ignored after a redirect and on the final tile. Otherwise the Hulk stops
        // and starts attacking, and the obstacle's health is forced to 2, which fixes the
        // three-strike count in Attack.
        if (other.name == "Obstacle" && exitDirection != redirectDirection)
        {
            if (!finalTile)
            {
                hulkAnimator.SetTrigger("First");

                hulkAttack = true;
                currentObstacle = other.gameObject.GetComponent<Obstacle>();

                currentObstacle.health = 2;
                moveHulk = false;
                inputManager.CreatePattern(currentObstacle.avengerLane);
            }
            
        }
    }

    /// <summary>
    /// When true, Update never attacks, and Move calls Redirect at the end of each leg.
    /// </summary>
    public bool finalTile = false;
    /// <summary>
    /// Redirect activates one of these at random.
    /// </summary>
    public GameObject[] encouragements;
    //damage
    public GameObject damageTwo;
    /// <summary>
    /// damageTwo pops up for each non-final strike, damageFive when an obstacle is destroyed, and
    /// damageTen for an explosive obstacle.
    /// </summary>
    public GameObject damageFive;
    public GameObject damageTen;
    ///finisher
    public GameObject busterBoom;
    /// <summary>
    /// Enabled in place of the Hulk when he collides with HulkBuster.
    /// </summary>
    public GameObject hulkAndBuster;
}
