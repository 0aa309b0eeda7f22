/*
 * Reloads the scene named in GalleniaCache.lastLevel, showing the loading splash first unless it
 * is MainMenu.
 */
using UnityEngine;

public class BackButton : MonoBehaviour {
	public void GoBack(){
		if(GalleniaCache.lastLevel != "MainMenu"){
			LoadingSplashScreen.StartSplashScreen();
		}
		Application.LoadLevel(GalleniaCache.lastLevel);
	}
}
