/*
 * Shows and hides AR photo-op characters as their trackers report them. Most characters are
 * GameObjects switched on or off. Ultron and Hulkbuster are found by name in the scene, cached,
 * and driven by a coroutine that chains Animation clips with matching sounds. Setting
 * CharacterForTracking stores a character and hides it, and ToggleThisCharacter then shows or
 * hides it, sending the two animated characters through ToggleAnimation. One shared flag,
 * isANIMATIONBEINGPLAYED, gates every clip and sound, and deactivation clears it so a running loop
 * winds down.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Vuforia;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class PhotoOpTargets : MonoBehaviour {
	//ImageTarget variables
	[SerializeField]
	internal GameObject BlackWidow;
	[SerializeField]
	internal GameObject CaptainAmerica;
	[SerializeField]
	internal GameObject Hawkeye;
	[SerializeField]
	internal GameObject Hulk;
	[SerializeField]
	internal GameObject IronMan;
	[SerializeField]
	internal GameObject Thor;
	[SerializeField]
	internal GameObject Vision;

	//MultiTrackers
	private Animation UltronAnimation;
	private Animation HulkbusterAnimation;
	/// <summary>
	/// These are filled by cacheUltronAndHulkbuster: index 1 holds the left thruster and index 0
	/// the right.
	/// </summary>
	private GameObject[] HulkbusterParticleEffects = new GameObject[2];
	private GameObject HulkbusterTaserParticleEffect;

	/// <summary>
	/// Both animated characters share this flag. Every play call and sound checks it, and
	/// deactivating either character clears it for both.
	/// </summary>
	private bool isANIMATIONBEINGPLAYED;
	/// <summary>
	/// Holds only the coroutine started by ToggleAnimation. Loops started from the debug key in
	/// Update are not stored here.
	/// </summary>
	private Coroutine animationLoop;
	/// <summary>
	/// Set on first activation so that each entrance sequence plays once per component. Nothing in
	/// this class resets it.
	/// </summary>
	private bool hasULTRONSTARTED;
	private bool hasHULKBUSTERSTARTED;
	private GalleniaCharacters currentCharacter;
	private AudioSource thisAudioSource;

	//AudioClips
	[SerializeField]
	internal AudioClip HulkbusterEntrance;
	[SerializeField]
	internal AudioClip HulkbusterStandingSwitch;
	[SerializeField]
	internal AudioClip HulkbusterStandingUp;
	[SerializeField]
	internal AudioClip HulkbusterTaser;
	[SerializeField]
	internal AudioClip UltronEntrance;
	[SerializeField]
	internal AudioClip UltronSwitch;
	[SerializeField]
	internal AudioClip UltronAction;

	//DEFINERS
	internal GalleniaCharacters CharacterForTracking{
		// None is ignored and leaves the previous character in place. Any other value is stored
		// and hidden at once, so showing it needs a later ToggleThisCharacter(true).
		set { 
			Debug.Log("SET CHAR TO " + value);
			if(value == GalleniaCharacters.None) 
				return;
			currentCharacter = value;
			ToggleThisCharacter(false);
		}
		get { return currentCharacter; }
	}
	internal bool isHULKANDULTRONCACHED{
		get {
			// True only after cacheUltronAndHulkbuster has found both Animation components.
			if(UltronAnimation == null || HulkbusterAnimation == null) {
				return false;
			}
			return true;
		}
	}
	//MONOB	
	void Start () {
		isANIMATIONBEINGPLAYED = true;
	}
	void OnEnable() {
		// RequireComponent guarantees the AudioSource exists, so this lookup succeeds once and is
		// then reused.
		if(thisAudioSource == null) {
			thisAudioSource = GetComponent<AudioSource>();
		}
	}
	//TRACKER BOUND METHODS
	internal void ToggleThisCharacter(bool _toACTIVATE) {
		// Acts on whichever character was last set through CharacterForTracking.
		ToggleThisCharacter(_toACTIVATE, currentCharacter);
	}
	internal void ToggleThisCharacter(bool _toACTIVATE, GalleniaCharacters _char) {
		// None and any unlisted value fall to default and change nothing.
		switch(_char) {
		case GalleniaCharacters.BlackWidow:
			BlackWidow.SetActive(_toACTIVATE);
			break;	
		case GalleniaCharacters.CaptainAmerica:
			CaptainAmerica.SetActive(_toACTIVATE);
			break;
		case GalleniaCharacters.Hawkeye:
			Hawkeye.SetActive(_toACTIVATE);
			break;	
		case GalleniaCharacters.Hulk:
			Hulk.SetActive(_toACTIVATE);
			break;
		case GalleniaCharacters.HulkBuster:
			ToggleAnimation(_toACTIVATE, _char);
			break;
		case GalleniaCharacters.Thor:
			Thor.SetActive(_toACTIVATE);
			break;
		case GalleniaCharacters.Ultron:
			ToggleAnimation(_toACTIVATE, _char);
			break;
		case GalleniaCharacters.Vision:
			Vision.SetActive(_toACTIVATE);
			break;
		case GalleniaCharacters.Ironman:
			IronMan.SetActive(_toACTIVATE);
			break;
		default:
			break;
		}
	}
	internal void ToggleAnimation(bool _toACTIVATE) {
		ToggleAnimation(_toACTIVATE, currentCharacter);
	}
	private void ToggleAnimation(bool _toACTIVATE, GalleniaCharacters _char) {
		// Only these two characters have looping sequences. Any other character returns without
		// touching state.
		if(_char != GalleniaCharacters.Ultron && _char != GalleniaCharacters.HulkBuster) { return; }
		// If either component is missing, both are looked up again. That lookup also hides both
		// objects, and the play coroutine turns the chosen one back on.
		if(HulkbusterAnimation == null || UltronAnimation == null) {
			Debug.Log("ANIMATION IS NULL");
			cacheUltronAndHulkbuster();
		}
		else{
			Debug.Log("ANIMATION IS NOT NULL");
		}

		// Deactivation does not stop animationLoop. It clears the shared flag, so the loop skips
		// its remaining play calls and leaves at its next flag check.
		if(_toACTIVATE == false) {
			deactivateThisAnimation (_char);
		}
		else if(_toACTIVATE == true) {
			// Each activation stops the earlier loop before starting a new one, so a second
			// activation while a loop is still running leaves one coroutine driving the Animation.
			if(animationLoop != null) {
				StopCoroutine(animationLoop);
			}
			animationLoop = StartCoroutine(playAnimationForThisCharacter(_char));
		}
	}

	void Update() {
		//DEBUG
		if(Input.GetKeyDown(KeyCode.T)) {
			// Debug key T starts a HulkBuster loop that is not stored in animationLoop, so
			// ToggleAnimation cannot stop it.
			StartCoroutine(playAnimationForThisCharacter(GalleniaCharacters.HulkBuster));
		}
		if(Input.GetKeyDown(KeyCode.Y)) {
			cacheUltronAndHulkbuster();
		}
	}
	//ANIMATIONS
	private IEnumerator playAnimationForThisCharacter(GalleniaCharacters _char) {
		if(_char != GalleniaCharacters.Ultron && _char != GalleniaCharacters.HulkBuster) {
			yield break;
		}
		Debug.LogWarning("<color=green>Animation should  </color> start now!!!");
		switch (_char) {
		case GalleniaCharacters.Ultron:
			isANIMATIONBEINGPLAYED = true;
			UltronAnimation.gameObject.SetActive(true);

			//Ultron next animation code
			if(!hasULTRONSTARTED) {
				hasULTRONSTARTED = true;
				playThisUltronAnimation("Entrance");
				playThisAudioClip(UltronEntrance);
				while(UltronAnimation.isPlaying) {
					yield return null;
				}
			}
			while(isANIMATIONBEINGPLAYED) {
				if(isANIMATIONBEINGPLAYED == false) {
					yield break;
				}
				playThisUltronAnimation("Idle_R");
				while(UltronAnimation.isPlaying) {
					yield return null;
				}
				playThisUltronAnimation("Idle_R");
				while(UltronAnimation.isPlaying) {
					yield return null;
				}
				// Switch is played directly rather than through playThisUltronAnimation so its
				// speed can be set first. The flag check keeps the same gating.
				if(isANIMATIONBEINGPLAYED) {
					UltronAnimation ["Switch"].speed = 1f;
					UltronAnimation.Play("Switch");
					playThisAudioClip(UltronSwitch);
				}
				while(UltronAnimation.isPlaying) {
					yield return null;
				}
				playThisUltronAnimation("Idle_L");
				while(UltronAnimation.isPlaying) {
					yield return null;
				}
				playThisUltronAnimation("Idle_L");
				while(UltronAnimation.isPlaying) {
					yield return null;
				}
				playThisUltronAnimation("Action");
				playThisAudioClip(UltronAction);
				// The wait is skipped once the flag is cleared, so a stopped loop does not stall
				// here.
				if(isANIMATIONBEINGPLAYED) {
					yield return new WaitForSeconds(1.8f);
				}
				while(UltronAnimation.isPlaying) {
					yield return null;
				}
				playThisUltronAnimation("Idle_L");
				while(UltronAnimation.isPlaying) {
					yield return null;
				}
				if(isANIMATIONBEINGPLAYED) {
					// A speed of -1 with time set to the clip length plays Switch backwards from
					// its last frame. For a 2 s clip, it runs from 2 s down to 0, undoing the
					// forward Switch before the pass restarts at Idle_R.
					UltronAnimation ["Switch"].speed = -1f;
					UltronAnimation ["Switch"].time = UltronAnimation ["Switch"].length;
					UltronAnimation.Play("Switch");
					playThisAudioClip(UltronSwitch);
				}
				while(UltronAnimation.isPlaying) {
					yield return null;
				}
				// Yields one frame per pass, so a pass that plays nothing still hands control back
				// each frame.
				yield return null;
			}
			break;
		case GalleniaCharacters.HulkBuster:
			isANIMATIONBEINGPLAYED = true;
			Debug.Log("ENABLE MODEL");
			HulkbusterAnimation.gameObject.SetActive(true);
			
			if(!hasHULKBUSTERSTARTED) {
				hasHULKBUSTERSTARTED = true;
				// Element 0 is assigned after element 1 in cacheUltronAndHulkbuster, so a non-null
				// element 0 means both thrusters were found.
				if(HulkbusterParticleEffects[0] != null) {
					foreach(GameObject _go in HulkbusterParticleEffects) {
						_go.SetActive(true);
					}
				}
				playThisHulkBusterAnimation("Entrance");
				playThisAudioClip(HulkbusterEntrance);
				
				// The thrusters show for the first second of the entrance and are hidden while the
				// clip finishes.
				yield return new WaitForSeconds(1f);
				if(HulkbusterParticleEffects[0] != null) {
					foreach(GameObject _go in HulkbusterParticleEffects) {
						_go.SetActive(false);
					}
				}
				while(HulkbusterAnimation.isPlaying) {
					yield return null;
				}
				
				playThisHulkBusterAnimation("Taser");

				playThisAudioClip(HulkbusterTaser);

				// Without the taser effect, the 1.6 s and 3.2 s waits are skipped. With it, the
				// effect shows 1.6 s into Taser and stops 4.8 s in.
				if(HulkbusterTaserParticleEffect != null) {
					yield return new WaitForSeconds(1.6f);
					HulkbusterTaserParticleEffect.SetActive(true);
					HulkbusterTaserParticleEffect.GetComponent<ParticleSystem>().Play();
					yield return new WaitForSeconds(3.2f);
					HulkbusterTaserParticleEffect.GetComponent<ParticleSystem>().Stop();
					HulkbusterTaserParticleEffect.SetActive(false);
				}
				while(HulkbusterAnimation.isPlaying) {
					yield return null;
				}
			}
			// Each pass plays Standing_Up, Standing_R_Idle, Standing_Switch forward,
			// Standing_L_Idle, Standing_Switch reversed, Standing_R_Idle, and Standing_Up
			// reversed.
			while(isANIMATIONBEINGPLAYED) {
				if(isANIMATIONBEINGPLAYED == false) {
					yield break;
				}
				// Waits out the reversed Standing_Up left running by the previous pass. On the
				// first pass, it waits out the entrance clip.
				while(HulkbusterAnimation.isPlaying) {
					yield return null;
				}
				if(isANIMATIONBEINGPLAYED) {
					HulkbusterAnimation["Standing_Up"].speed = 1f;
					HulkbusterAnimation.Play("Standing_Up");
					playThisAudioClip(HulkbusterStandingUp);
				}

				while(HulkbusterAnimation.isPlaying) {
					yield return null;
				}

				playThisHulkBusterAnimation("Standing_R_Idle");
				while(HulkbusterAnimation.isPlaying) {
					yield return null;
				}
				
				if(isANIMATIONBEINGPLAYED) {
					HulkbusterAnimation["Standing_Switch"].speed = 1f;
					HulkbusterAnimation.Play("Standing_Switch");
					playThisAudioClip(HulkbusterStandingSwitch);
				}

				while(HulkbusterAnimation.isPlaying) {
					yield return null;
				}

				playThisHulkBusterAnimation("Standing_L_Idle");
				while(HulkbusterAnimation.isPlaying) {
					yield return null;
				}
				
				if(isANIMATIONBEINGPLAYED) {
					HulkbusterAnimation ["Standing_Switch"].speed = -1f;
					HulkbusterAnimation ["Standing_Switch"].time = HulkbusterAnimation ["Standing_Switch"].length;
					HulkbusterAnimation.Play("Standing_Switch");
					playThisAudioClip(HulkbusterStandingSwitch);
				}

				while(HulkbusterAnimation.isPlaying) {
					yield return null;
				}
				playThisHulkBusterAnimation("Standing_R_Idle");
				while(HulkbusterAnimation.isPlaying) {
					yield return null;
				}
				
				if(isANIMATIONBEINGPLAYED) {
					HulkbusterAnimation ["Standing_Up"].speed = -1f;
					HulkbusterAnimation ["Standing_Up"].time = HulkbusterAnimation ["Standing_Up"].length;
					HulkbusterAnimation.Play("Standing_Up");
					playThisAudioClip(HulkbusterStandingUp);
				}
				yield return null;
			}
			Debug.LogWarning("<color=red> Animation is complete </color> ");
			break;
		default:
			break;
		}
		yield return null;
	}
	/// <summary>
	/// The clip plays only while the shared flag is set, so a deactivated loop passes through its
	/// steps without restarting clips.
	/// </summary>
	private void playThisUltronAnimation(string _animation) {
		if(isANIMATIONBEINGPLAYED) {
			UltronAnimation.Play(_animation);
		}
	}
	private void playThisHulkBusterAnimation(string _animation) {
		if(isANIMATIONBEINGPLAYED) {
			HulkbusterAnimation.Play(_animation);
		}
	}
	private void playThisAudioClip(AudioClip _clip) {
		// Any playing sound is stopped first, so clips never overlap. When the flag is clear, the
		// source is left silent.
		if(thisAudioSource.isPlaying) {
			thisAudioSource.Stop();
			thisAudioSource.clip = null;
		}
		if(isANIMATIONBEINGPLAYED) {
			thisAudioSource.clip = _clip;
			thisAudioSource.Play();
		}
	}
	private void deactivateThisAnimation(GalleniaCharacters _char) {
		if(_char != GalleniaCharacters.Ultron && _char != GalleniaCharacters.HulkBuster) {
			return;
		}
		switch (_char) {
		case GalleniaCharacters.Ultron:
			if(UltronAnimation == null) {
				return;
			}
			if(UltronAnimation.isPlaying) {
				UltronAnimation.Stop();
			}
			// This also mutes the other animated character's play calls, because both read this
			// flag.
			isANIMATIONBEINGPLAYED = false;

			if(thisAudioSource.isPlaying) {
				thisAudioSource.Stop();
			}

			// The object is hidden, not just stopped. playAnimationForThisCharacter turns it back
			// on at the next activation.
			UltronAnimation.gameObject.SetActive(false);
			break;
		case GalleniaCharacters.HulkBuster:
			if(HulkbusterAnimation == null) {
				return;
			}
			if(HulkbusterAnimation.isPlaying) {
				HulkbusterAnimation.Stop();
			}
			isANIMATIONBEINGPLAYED = false;
			
			if(thisAudioSource.isPlaying) {
				thisAudioSource.Stop();
			}
			HulkbusterAnimation.gameObject.SetActive(false);
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// GameObject.Find returns only active objects, and this method ends by hiding what it found.
	/// So each object can be found only while still active, and later calls look up only references
	/// still missing.
	/// </summary>
	private void cacheUltronAndHulkbuster() {
		if(HulkbusterAnimation == null) {
			GameObject _theHulkbuster = GameObject.Find("HulkbusterPhotoOp");
			if(_theHulkbuster != null) {
				HulkbusterAnimation = _theHulkbuster.GetComponent<Animation>();
			}
		}
		if(HulkbusterAnimation != null) {
			// A missing thruster makes the .gameObject access on null throw. The catch keeps
			// whatever was assigned before the throw.
			try {
				HulkbusterParticleEffects[1] = GameObject.Find("LeftThrusterParticleEffect").gameObject;
				HulkbusterParticleEffects[0] = GameObject.Find("RightThrusterParticleEffect").gameObject;
				foreach(GameObject _go in HulkbusterParticleEffects) {
					_go.SetActive(false);
				}
			}
			catch(NullReferenceException){}
			
			// The same applies to the taser effect: if it is not found, the field stays null and
			// the taser waits are skipped.
			try {
				HulkbusterTaserParticleEffect = GameObject.Find("TaserParticleEffect").gameObject;
				HulkbusterTaserParticleEffect.SetActive(false);
			}
			catch(NullReferenceException){}
		}
		if(UltronAnimation == null) {
			GameObject _theUltron = GameObject.Find("UltronPhotoOp");
			if(_theUltron != null) {
				UltronAnimation = _theUltron.GetComponent<Animation>();
			}
		}
		if(HulkbusterAnimation != null) {
			HulkbusterAnimation.gameObject.SetActive(false);
		}
		if(UltronAnimation != null) {
			UltronAnimation.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Hides every enum value in turn, including None, which falls through to the default case.
	/// </summary>
	internal void TurnAllOff() {
		// The Ultron and HulkBuster values run deactivation, which clears the shared flag and may
		// trigger the name lookup.
		foreach(GalleniaCharacters _char in Enum.GetValues(typeof(GalleniaCharacters))) {
			ToggleThisCharacter(false, _char);
		}
	}
}
