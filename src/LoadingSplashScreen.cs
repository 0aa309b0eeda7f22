/*
 * Shows a splash canvas at start and hides it two seconds after each level load, through a static
 * instance set in Awake.
 */
using UnityEngine;
using System.Collections;

public class LoadingSplashScreen : MonoBehaviour {

	public Canvas canvas;

	static LoadingSplashScreen _instance;

	void Awake() {
		_instance = this;
	}

	void Start() {
		StartSplashScreen();
	}

	public static void StartSplashScreen() {
		_instance.canvas.enabled = true;
	}

	IEnumerator OnLevelWasLoaded(int level) {
		yield return new WaitForSeconds(2.0f);
		_instance.canvas.enabled = false;
	}
}
