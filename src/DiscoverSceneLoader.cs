/*
 * Adds a locale-specific Discover scene on top of the current one when this object starts, reading
 * the app locale from the localization singleton.
 */
using UnityEngine;
using System.Collections;

public class DiscoverSceneLoader : MonoBehaviour
{
	private void Start()
	{
		StartCoroutine(LoadLocalizedScene());
	}

	private IEnumerator LoadLocalizedScene()
	{
		LocalizationManager.LOCALE locale = LocalizationManager.Instance.appLocale;
			
		switch (locale)
		{
		case LocalizationManager.LOCALE.US:
			Application.LoadLevelAdditiveAsync("Discover_US");
			break;
		case LocalizationManager.LOCALE.CAN_EN:
		// Both Canadian locales share one scene, and any locale not listed loads nothing.
		case LocalizationManager.LOCALE.CAN_FR:
			Application.LoadLevelAdditiveAsync("Discover_CAN");
			break;
		case LocalizationManager.LOCALE.MEX:
			Application.LoadLevelAdditiveAsync("Discover_MEX");
			break;
		case LocalizationManager.LOCALE.AUS:
			Application.LoadLevelAdditiveAsync("Discover_AUS");
			break;
		default:
			break;
		}

		yield return null;
	}
}
