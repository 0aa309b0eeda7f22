/*
 * Button handler that records the current scene in GalleniaCache.lastLevel, then loads sceneToLoad
 * behind the loading splash; asking for Discover once everything is unlocked spawns
 * nothingToUnlockPrefab instead.
 */
using UnityEngine;

public class LoadSceneButton : MonoBehaviour {

    public string sceneToLoad;
    public GameObject nothingToUnlockPrefab;
    
    public void LoadScene()
    {
        // Scenes outside this list are recorded as MainMenu.
        if (Application.loadedLevelName == "MainMenu" || Application.loadedLevelName == "Characters" || Application.loadedLevelName == "Avengers" || Application.loadedLevelName == "360VR-Menu" || Application.loadedLevelName == "Comic")
        {
            GalleniaCache.lastLevel = Application.loadedLevelName;
        }
        else
        {
            GalleniaCache.lastLevel = "MainMenu";
        }

        // The scene is recorded even when no scene loads.
        if (sceneToLoad == "Discover" && LockedContentManager.DidUnlockAll())
        {
            Instantiate(nothingToUnlockPrefab);
        }
        else
        {
            // Enable splash screen if loading a scene that IS NOT Initialization
            if(sceneToLoad != "Initialization" && Application.loadedLevelName != "Comic" && Application.loadedLevelName != "DigitalDressUp")
                LoadingSplashScreen.StartSplashScreen();

            Application.LoadLevel(sceneToLoad);
        }
    }
}
