using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives one round: pregame lock check, a 3-second countdown, the timed run, the hulk's exit, and
/// the sliding win or lose panels. Update branches on several flags, so their order matters.
/// </summary>
public class GameController : MonoBehaviour {

	public float gameTimer;
	public bool gameSuccess = false;
	public bool gameOver = false;
	public float cityDamage = 0;
	public GameObject restartButton;
	public Hulk hulk;
	public Text damagePercent;
	public Text timeRemaining;

	public float maxTime = 120f;

	public bool gameCountdown; //the boolean if the countdown is running
	private float countdownTimer = 3f; //how many seconds the game countdown should last
	public Text countdownText;

	public bool winComic = false; //if the win comic is playing
	public bool loseComic = false; //if the lose comic is playing

	public bool readingComic = true; //if the comic reading text is going
	public GameObject winPanels;
	public GameObject losePanels;
	public RectTransform comicPanels;

	public bool paused = false; //check if the game is paused
	public GameObject pauseScreen;

	public GameObject endResult;
	public GameObject winResult;
	public GameObject loseResult;

	public GameObject comicReader;

	private float maxDamage = 100f; //100% damage on the city
	private float panelLerpTime = 1.5f; //the speed to reveal the end result panels
	private float panelLerpTimer = 0f; //local variable keeping track of panel timer

	public GameObject lossPanel, winPanel;
	private float startLerpPosition = 2048f; //the local start position of the panel
	private float endLerpPosition = 0f; //the local end position of the panel

	public bool gameLocked = false; //checks to see if the game has unlocked yet or not
	public bool gameStart = false; //checks if the game button has been pressed or not
	public GameObject lockedPregame;
	public GameObject unlockedPregame;

	//sound effect fields
	public AudioSource gameBeep;
	public AudioSource gameBeepDone;
	public AudioSource gameAlarm;
	public AudioSource music1, music2, music3;
	public AudioSource hulkbusterLand;
	private bool soundBeep1 = false;
	private bool soundBeep2 = false;
	private bool soundBeep3 = false;
	private bool soundBeepDone = false;

	public GridManager gridManager;

	private float hulkBusterTimer = 0f;
	private float hulkBusterTime = 3f;

	public GameObject hulkBuster;
	public Vector3 startPosition, endPosition;

	public InputManager inputManager;

	public bool winGame = false; //when game is won
	public bool loseGame = false; //when game is lost

	public int aliveAvengers = 6;

	public GameObject superTap;

	public GameObject carousel;

	private float cameraLerpTimer = 0; //the amount of time the camera has been lerping
	private float cameraLerpTime = 3.15f; //the time that the camera should take lerp

	private float cameraLerp2Timer = 0;
	private float cameraLerp2Time = 1f;

	private bool fadeOnce = true;

	private bool finalSpot = false;

	public FadeBlack fadeToBlack;

	public Transform pauseButton;

	// Use this for initialization
	void Start () {

		pauseButton.SetAsLastSibling ();

		SetMusic (0);

		//initialize local timer positions
		startLerpPosition = 2048f;
		endLerpPosition = 0f;

		//initialize the core game fields
		gameTimer = 0f;
		cityDamage = 0;
		gameCountdown = true;

		endResult.SetActive (false); //hide the result screen at game start

		//false/reset all beep prompts
		soundBeep1 = false;
		soundBeep2 = false;
		soundBeep3 = false;
		soundBeepDone = false;

		//stop hulk from moving
		hulk.moveHulk = false;

		//get last comic panel status
		string comicStatus = PlayerPrefs.GetString("Comic");
		
		// Update Comic lock status based on player prefs
		int level2Locked = PlayerPrefs.GetInt ("COMIC");

		// Values other than 0 or 1 leave gameLocked at its inspector value. A missing key reads as
		// 0, which locks the game.
		if(level2Locked == 0) {
			// Lock game
			gameLocked = true;
		}
		else if(level2Locked == 1) {
			// Unlock game
			gameLocked = false;
		}

		//check to see if the comic panels are done
		if(!comicStatus.Equals("Restart")) {
			// Any saved status except "Restart", including an empty or missing one, shows the
			// intro comic again. A restart skips the comic.
			readingComic = true;
			comicReader.SetActive(true);
			hulk.moveHulk = false;
			paused = false;
		}
		else {
			readingComic = false;
			comicReader.SetActive(false);
			hulk.moveHulk = false;
		}
	}
	
	private void HideUI() {
		damagePercent.gameObject.SetActive(false);
		timeRemaining.gameObject.SetActive(false);
		carousel.SetActive(false);
	}

	/// <summary>
	/// Only one music layer is audible at a time. Values outside 0 to 2 leave the volumes as they
	/// are.
	/// </summary>
	public void SetMusic(int intensity) {
		switch(intensity) {
		case 0:
			music1.volume = 1f;
			music2.volume = 0f;
			music3.volume = 0f;
			break;
		case 1:
			music1.volume = 0f;
			music2.volume = 1f;
			music3.volume = 0f;
			break;
		case 2:
			music1.volume = 0f;
			music2.volume = 0f;
			music3.volume = 1f;
			break;
		}
	}

	public void RestartGame() {
		// Resets timeScale before the scene load so a paused or slowed scale does not carry into
		// the next scene.
		Time.timeScale = 1f;
		// Tells the next Start to skip the intro comic.
		PlayerPrefs.SetString("Comic","Restart");
		Application.LoadLevel("Comic");
	}

	public void QuitGame() {
		Time.timeScale = 1f;
		PlayerPrefs.SetString("Comic","NewGame");
		Application.LoadLevel("MainMenu");
	}

	public void UnlockNow() {
		PlayerPrefs.SetString("Comic","NewGame");
		Application.LoadLevel("Discover_US");
	}

	public void PlayGame() {
		gameStart = true;
		paused = false;
		unlockedPregame.SetActive(false);
	}

	public void PauseGame() {
		paused = !paused;
		if(paused) {
			hulk.moveHulk = false;
			pauseScreen.SetActive(true);
		}
		else {
			// Before the play button and during an attack the hulk stays still.
			hulk.moveHulk = gameStart && !hulk.hulkAttack;
			pauseScreen.SetActive(false);
		}
	}

	//parse and display the time remaining
	private void TimeRemaining() {
		int minutes = (int)(maxTime - gameTimer)/60;
		// Seconds are what is left after whole minutes. For example, 130 left gives minutes 2 and
		// seconds 10, and 65.4 left gives 1:05.
		int seconds = (int)((maxTime - (minutes * 60)) - gameTimer);

		// The first two branches cover every integer, so the last branch never runs. Only the
		// seconds>=10 branch resets the colour, so after 110s the red set in Update stays.
		if(seconds >= 10) {
			timeRemaining.color = Color.white;
			timeRemaining.text = (minutes.ToString() + ":" + seconds.ToString()).ToString();
		}
		else if(seconds < 10) {
			timeRemaining.text = (minutes.ToString() + ":0" + seconds.ToString()).ToString();
		}
		else {
			timeRemaining.text = (minutes.ToString() + ":" + seconds.ToString() + "0").ToString();
		}
	}

	// Scoring display
	private void CityPercentage(){
		// At 80 or more damage the music switches to the top intensity and the alarm loops.
		// isPlaying stops the alarm restarting every frame.
		if(cityDamage >= 80) {
			SetMusic(2);
			if(!gameAlarm.isPlaying)
				gameAlarm.Play();
			damagePercent.color = Color.red;
		}
		else {
			damagePercent.color = Color.white;
		}
		// Shows the raw damage number, e.g. 42.5 becomes "42.5%", with no rounding.
		damagePercent.text = (cityDamage * 1 + "%").ToString();
	}
	
	// Update is called once per frame
	void Update () {
		// Difficulty ramps by elapsed time. Values set in an earlier band stay until a later band
		// changes them, so maxRandom stays 4 after 60s.
		if(gameTimer < 20f) {
			hulk.maxNumberInputs = 1;
			inputManager.maxRandom = 2;
		}
		else if(gameTimer < 40f) {
			inputManager.maxRandom = 3;
		}
		else if(gameTimer < 60f) {
			hulk.maxNumberInputs = 2;
			inputManager.maxRandom = 4;
		}
		else if(gameTimer < 120f) {
			hulk.maxNumberInputs = 2;
		}

		if(gameTimer > 110f) {
			SetMusic(2);
			timeRemaining.color = Color.red;
		}

		if (readingComic) {
			hulk.moveHulk = false;
			// Reading ends once the panel strip has scrolled about five reader-widths left, less
			// 1000 units.
			if(comicPanels.localPosition.x <= -comicReader.GetComponent<RectTransform>().sizeDelta.x*5 + 1000f) {
				readingComic = false;
			}
		}

		// The locked screen wins over everything else. While it is locked, neither the countdown
		// nor the timer advances.
		if (gameLocked) {
			lockedPregame.SetActive(true);
		}
		else if(!gameLocked && !gameStart) {
			unlockedPregame.SetActive(true);
		}
		else {
			//if the game is running, start the timer
			if(!paused) {
				if(gameCountdown) {
					//other fields for countdown
					hulk.moveHulk = false;
					countdownTimer -= Time.deltaTime;

					//The countdown timer for countdown to game start
					if(countdownTimer >= 2f) {
						countdownText.text = "3";
						if(!soundBeep1) {
							gameBeep.Play();
							soundBeep1 = true;
						}
					}
					else if(countdownTimer >= 1f) {
						countdownText.text = "2";

						//play sound
						if(!soundBeep2) {
							gameBeep.Play();
							soundBeep2 = true;
						}
					}
					else if(countdownTimer >= 0f) {
						countdownText.text = "1";

						//play sound
						if(!soundBeep3) {
							gameBeep.Play();
							soundBeep3 = true;
						}
					}
					else if(countdownTimer >= -0.5f) {
						//play sound

						if(!soundBeepDone) {
							gameBeepDone.Play();
							soundBeepDone = true;
						}

						countdownText.text = "GO";

						//get rid of the intro comic
						comicReader.SetActive(false);
						
						SetMusic(1);
					}
					else {
						//turn off the countdown UI
						countdownText.enabled = false;

						//stop countdown and start timer
						gameCountdown = false;

						//start hulk movements
						hulk.moveHulk = true;
					}
				}
				else {
					//default hulk-out game over screen
					if(cityDamage >= maxDamage) {
						//end game by hulk-ing out
						if(gameAlarm.isPlaying)
							gameAlarm.Stop();

						hulk.moveHulk = false;
						gameOver = true;
						losePanels.SetActive(true);
					}
					//standard game play
					else if(gameTimer < maxTime && !gameOver) {
						gameTimer += Time.deltaTime;
						TimeRemaining();
						CityPercentage();
					}
					//game over
					else {
						inputManager.ClearPrompts();

						//fade in the effects of hulk
						if(fadeOnce) {
							fadeToBlack.transform.SetAsLastSibling();
							fadeToBlack.fadeToBlack = true;

							fadeToBlack.arrival.transform.SetAsLastSibling();
							fadeToBlack.arrival.SetActive(true);
							fadeOnce = false;

						}

						if(gameAlarm.isPlaying)
							gameAlarm.Stop();

						//while hulk is moving horizontal, get him back up

						if(hulk.exitDirection == "Right" || hulk.exitDirection == "Left") {
							// finalTile guards this so the redirect is set up only once. Its
							// travel time scales with the hulk's distance from the origin relative
							// to startPosition. For example, a distance half of startPosition's
							// magnitude gives 1.25s.
							if(!hulk.finalTile) {
								hulk.redirectDirection = "Up";
								hulk.finalTile = true;
								hulk.moveHulk = true;

								startPosition = new Vector3(-275f,225f,0f);

								float mag1 = startPosition.magnitude;

								float mag2 = hulk.transform.position.magnitude;

								float percentTime = mag2 / mag1;

								if(hulk.moveTimer > 2f && hulk.currentObstacle.name == "ExplosiveObstacle") {
									hulk.Redirect();
								}
								else{
									hulk.totalTime = 2.5f * percentTime;
									hulk.moveTimer = 0f;
									hulk.startPosition = hulk.transform.position;
									hulk.endPosition = new Vector3(0f,0f,0f);
								}
							}
						}

						//while hulk is vertical, get him up and to his destination
						if(hulk.exitDirection == "Up" || hulk.exitDirection == "Down") {
							if(!hulk.finalTile) {
								hulk.redirectDirection = "Left";
								hulk.finalTile = true;
								hulk.moveHulk = true;
								
								startPosition = new Vector3(215f,200f,0f);
								// Mirrors the hulkbuster so it faces the other way when it enters
								// from the right-hand start position.
								hulkBuster.transform.localScale = new Vector3(-hulkBuster.transform.localScale.x, hulkBuster.transform.localScale.y, hulkBuster.transform.localScale.z);

								float mag1 = startPosition.magnitude;
								
								float mag2 = hulk.transform.position.magnitude;
								
								float percentTime = mag2 / mag1;

								if(hulk.moveTimer > 2f && hulk.currentObstacle.name == "ExplosiveObstacle") {
									hulk.Redirect();
								}
								else{
									hulk.totalTime = 2.5f * percentTime;
									hulk.moveTimer = 0f;
									hulk.startPosition = hulk.transform.position;
									hulk.endPosition = new Vector3(0f,0f,0f);
								}
							}
						}

						//after hulk is out, display hulkbuster and arrival
						gridManager.GenerateFinalTiles();

						//once the final tile is reached, bring in the hulkbuster
						if(gridManager.FinalTile()) {
							fadeToBlack.transform.SetAsLastSibling();
							fadeToBlack.fadeToBlack = false;

							pauseButton.SetAsLastSibling();
							
							HideUI();

							//camera zoom-out effects
							if(cameraLerpTimer < cameraLerpTime) {
								cameraLerpTimer += Time.deltaTime;
								Camera.main.orthographicSize = Mathf.Lerp(200f,75f,cameraLerpTimer/cameraLerpTime);
							}
							else if(cameraLerp2Timer < cameraLerp2Time) {
								cameraLerp2Timer += Time.deltaTime;
								Camera.main.orthographicSize = Mathf.Lerp(75f,150f,cameraLerp2Timer/cameraLerp2Time);
							}

							//move the regular hulkbuster icon
							if(hulkBusterTimer < hulkBusterTime) {
								hulkBusterTimer += Time.deltaTime;
								hulkBuster.transform.position = Vector3.Lerp(startPosition, endPosition, hulkBusterTimer / hulkBusterTime);

								//play sound
								if(!hulkbusterLand.isPlaying) {
									hulkbusterLand.Play();
								}
							}
							//if he is done, display end result screen
							else {
								if(winGame) {
									gameSuccess = true;

									winPanels.SetActive(true);
									hulk.moveHulk = false;

									superTap.GetComponent<EndConflict>().HideUI();
									superTap.SetActive(false);
								}
								else if(loseGame) {
									gameOver = true;

									losePanels.SetActive(true);
									hulk.moveHulk = false;

									superTap.GetComponent<EndConflict>().HideUI();
								}
								else {
									superTap.SetActive(true);
								}
							}
						}
					}
				}
			}
		}

		//the windows to actually display the result to the scene
		if(gameOver) {
			hulk.moveHulk = false;
			hulk.hulkAttack = false;
			hulk.hulkAnimator.SetTrigger("Idle");

			// The panel slides in from x=2048 to 0 over 1.5s. panelLerpTimer is shared with the
			// win branch and finalSpot is set only once.
			panelLerpTimer += Time.deltaTime;

			if(panelLerpTimer < panelLerpTime) {
				lossPanel.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(Mathf.Lerp(startLerpPosition, endLerpPosition, panelLerpTimer/panelLerpTime), lossPanel.GetComponent<RectTransform>().anchoredPosition3D.y, 0f);
			}
			else {
				// The first frame past the lerp snaps the panel to 0 and arms the zoom. Later
				// frames show the result controls. If x is already 0, the controls appear on the
				// first frame.
				if(lossPanel.GetComponent<RectTransform>().anchoredPosition3D.x != 0 && !finalSpot) {
					lossPanel.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(endLerpPosition, 0f, 0f);
					finalSpot = true;
					lossPanel.GetComponent<SnapDrag>().readyForZoom = true;
				}
				else {
					lossPanel.GetComponent<SnapDrag>().comicSwipe.SetActive(true);

					superTap.SetActive(false);
					restartButton.SetActive(true);
					endResult.SetActive(true);
					loseResult.SetActive(true);
				}
			}
		}

		if(gameSuccess) {
			hulk.moveHulk = false;
			hulk.hulkAttack = false;
			hulk.hulkAnimator.SetTrigger("Idle");
			
			panelLerpTimer += Time.deltaTime;
			
			if(panelLerpTimer < panelLerpTime) {
				winPanel.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(Mathf.Lerp(startLerpPosition, endLerpPosition, panelLerpTimer/panelLerpTime), winPanel.GetComponent<RectTransform>().anchoredPosition3D.y, 0f);
			}
			else {

				if(winPanel.GetComponent<RectTransform>().anchoredPosition3D.x != 0 && !finalSpot) {
					winPanel.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(endLerpPosition, 0f, 0f);
					finalSpot = true;
					winPanel.GetComponent<SnapDrag>().readyForZoom = true;
				}
				else {
					winPanel.GetComponent<SnapDrag>().comicSwipe.SetActive(true);

					restartButton.SetActive(true);
					endResult.SetActive(true);
					winResult.SetActive(true);
				}
			}
		}
	}
}
