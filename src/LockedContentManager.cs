using UnityEngine;
using System.Collections.Generic;
using System;

/*
 * Helper class used for unlocking mechanics. The client asked late in the pipeline about
 * adding in the alternate gallery content for some countries. 
 * KEY REQ - MexicoReleaseDates must be kept in sync with the
 * DEMO_DATA > ALTERNATE sections on the server, which controls which art objects
 * are downloaded.
 */
public class LockedContentManager 
{
	//MEXICO REQ content server release controls
	private static Dictionary<CharacterNavManager.CHARACTER, DateTime> mexicoReleaseDates = new Dictionary<CharacterNavManager.CHARACTER, DateTime>()
	{
		{CharacterNavManager.CHARACTER.BLACKWIDOW, new DateTime(2015, 4, 9)},
		{CharacterNavManager.CHARACTER.HAWKEYE, new DateTime(2015, 4, 1)},
		{CharacterNavManager.CHARACTER.THOR, new DateTime(2015, 4, 16)},
		{CharacterNavManager.CHARACTER.CAPTAINAMERICA, new DateTime(2015, 4, 9)},
		{CharacterNavManager.CHARACTER.IRONMAN, new DateTime(2015, 4, 16)},
		{CharacterNavManager.CHARACTER.VISION, new DateTime(2015, 4, 1)},
		{CharacterNavManager.CHARACTER.HULK, new DateTime(2015, 4, 23)},
		{CharacterNavManager.CHARACTER.HULKBUSTER, new DateTime(2015, 4, 30)},
		{CharacterNavManager.CHARACTER.ULTRON, new DateTime(2015, 4, 30)}
	};
	
	//simple glue for mexico alternate content lock
	public static DateTime GetMexicoReleaseDate(CharacterNavManager.CHARACTER character)
	{
		// The indexer throws KeyNotFoundException for any character missing from the table,
		// AVENGERS among them.
		return mexicoReleaseDates[character];
	}
	
	/* Influences the UI populating with content */
	public static bool IsCharacterUnlocked(CharacterNavManager.CHARACTER character)
	{
		// The SecretReleaseEnable override comes before every other check, so it unlocks
		// everything.
		if (GalleniaCache.SecretReleaseEnable)
		{
			return true;
		}
		
		if (character == CharacterNavManager.CHARACTER.AVENGERS)
		{
			return true;
		}
		
		// A character counts as unlocked only when its PlayerPrefs key, the enum name, holds
		// exactly 1.
		return PlayerPrefs.GetInt(character.ToString(), 0) == 1 ? true : false;
	}

	/* Influences some ancillary content population */
	public static bool IsSectionUnlocked(DiscoverManager.ALT_UNLOCK section)
	{
		if (GalleniaCache.SecretReleaseEnable)
		{
			return true;
		}
		
		return PlayerPrefs.GetInt(section.ToString(), 0) == 1 ? true : false;
	}

	//only used for specific alternate gallery content
	public static bool IsCharacterReleased(CharacterNavManager.CHARACTER character)
	{
		if (GalleniaCache.SecretReleaseEnable)
		{
			return true;
		}
		
		if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.MEX)
		{
			// DateTime.Now is local device time, so content opens at local midnight of the release
			// day, and changing the device clock moves it.
			DateTime now = DateTime.Now;
			DateTime releaseDate = GetMexicoReleaseDate(character);
			
			if (now.CompareTo(releaseDate) >= 0)
			{
				return true;		
			} else {
				return false;
			}	
		}
		else
		{
			return true;
		}
	}

	/* Checks to see if the player has completed all the 
	 * AR scanning needed for market-specific requirements */
	public static bool DidUnlockAll()
	{
		bool didUnlockAll = true;
		
		// Checks the first nine CHARACTER values by number, so this relies on the enum order.
		for (int i = 0; i < 9; i++)
		{
			if (!IsCharacterUnlocked((CharacterNavManager.CHARACTER)i))
			{
				didUnlockAll = false;
				break;
			} 
		}
		
		if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.US)
		{
			//more restrictions on US
			for (int i = 0; i < 2; i++)
			{
				// Checks the first two ALT_UNLOCK values by number, so this relies on that enum's
				// order as well.
				if (!IsSectionUnlocked((DiscoverManager.ALT_UNLOCK)i))
				{
					didUnlockAll = false;
					break;
				}
			}
		}
		
		if (LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_EN
			|| LocalizationManager.Instance.appLocale == LocalizationManager.LOCALE.CAN_FR)
		{
			//more restrictions on Canada
			if (!IsSectionUnlocked(DiscoverManager.ALT_UNLOCK.COMIC))
			{
				didUnlockAll = false;
			}
		}

		return didUnlockAll;
		
	}
}
