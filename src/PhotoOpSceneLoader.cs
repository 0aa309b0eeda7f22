/*
 * Loads the photo-op scene for the app's locale additively on Start. US, MEX and AUS each have
 * their own scene, both Canadian locales share one, and any other locale loads nothing.
 */
using UnityEngine;

public class PhotoOpSceneLoader : MonoBehaviour
{

	#region UNITY
    void Start() { 
        LoadLocalizedScene();
    }
	#endregion UNITY

	#region PRIVATE METHODS
    private void LoadLocalizedScene() { 
    
        LocalizationManager.LOCALE _LOCALIATION = LocalizationManager.Instance.appLocale;


        // Additive loading keeps the current scene's objects and adds the locale scene's objects
        // to them.
        switch (_LOCALIATION)
        {
            case LocalizationManager.LOCALE.US:
                // app running in US
                Application.LoadLevelAdditive("PhotoOp_US");

                break;
            case LocalizationManager.LOCALE.CAN_EN:
            case LocalizationManager.LOCALE.CAN_FR:
                // app running in Canada
                Application.LoadLevelAdditive("PhotoOp_CAN");
                break;
            case LocalizationManager.LOCALE.MEX:
                // app running in Mexico
                Application.LoadLevelAdditive("PhotoOp_MEX");
                break;
            case LocalizationManager.LOCALE.AUS:
                // app running in Australia
                Application.LoadLevelAdditive("PhotoOp_AUS");
                break;
            default:
                break;
       }
    }
	#endregion PRIVATE METHODS
}
