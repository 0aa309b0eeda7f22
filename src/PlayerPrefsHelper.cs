/*
 * Reads a PlayerPrefs string and splits it on a separator, dropping empty pieces. A missing key
 * gives an empty array.
 */
using UnityEngine;

public static class PlayerPrefsHelper {

	public static string[] GetStringArray (string key, string separator) {
		string str = PlayerPrefs.GetString (key, string.Empty);
		string[] strArray = str.Split (new string[] { separator }, System.StringSplitOptions.RemoveEmptyEntries);
		return(strArray);
	}

}
