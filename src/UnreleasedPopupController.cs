/*
 * Waits until the popup body text is filled in, then one more frame, then replaces ## with the day
 * of the character's release date.
 */
using UnityEngine;
using System.Collections;
using System;

public class UnreleasedPopupController : PopupController {
	
	public void SetReleaseDate(CharacterNavManager.CHARACTER character) {
		StartCoroutine(_SetReleaseDate(character));
	}
	
	IEnumerator _SetReleaseDate(CharacterNavManager.CHARACTER character) {
		DateTime date = LockedContentManager.GetMexicoReleaseDate(character);
		while (string.IsNullOrEmpty(body.text)) {
			yield return null;
		}
		yield return null;
		string final = body.text.Replace("##", date.Day.ToString());
		body.text = final;
	}
}
