/*
 * Loads the MainMenu scene once localization finishes, and unsubscribes from that event when
 * destroyed.
 */
using UnityEngine;

public class LaunchLoader : MonoBehaviour {
	void Start() {
		LocalizationManager.LocalizationDidFinish += HandleLocalizationDidFinish;
	}

	void OnDestroy() {
		LocalizationManager.LocalizationDidFinish -= HandleLocalizationDidFinish;
	}

	void HandleLocalizationDidFinish() {
		Application.LoadLevel("MainMenu");
	}
}
