/*
 * Runs a dress-up screen with one prop palette per character, a set of placeable suitUpProps, and
 * an undo stack of props in the order they were turned on. CharacterProp switches the visible
 * palette and tints it and the panel with that character's color. PropSelected toggles one prop
 * and keeps undoList in step, while ClearImage and RestartProcess reset props, toggles and
 * buttons. DragHandler components write objectBeingDragged and selectedObject here. Start shows a
 * lock button for each locked character in enum order, skipping AVENGERS and VISION.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropManager : MonoBehaviour
{
	public GameObject unlockRequiredPrefab;

	/// <summary>
	/// These are the palettes that CloseProps deactivates.
	/// </summary>
	public List<GameObject> propList;
	public Transform activeCanvas;
	public GameObject hawkeyeProps, widowProps, hulkProps, ironmanProps, hulkbusterProps, captainProps, ultronProps, thorProps;
	/// <summary>
	/// CharacterProp reads fixed slots 0–7, so the list needs at least eight entries.
	/// </summary>
	public List<Transform> propPositions;

	public List<GameObject> suitUpProps;
	public UnityEngine.UI.Image panel;

	public Transform propStartingLocation;

	// Navigation
	public GameObject navMenu;
	public GameObject clearButton, undoButton, shareButton;

	public List<GameObject> lockButtons;

	public List<UnityEngine.UI.Toggle> navImages;

	public List<GameObject> menuButtons;

	public GameObject objectBeingDragged;
	public GameObject selectedObject;

	/// <summary>
	/// Props in the order they were activated; UndoButton removes the newest one first.
	/// </summary>
	public List<GameObject> undoList;

	void Start()
	{
		// Tints the panel with the HAWKEYE color, then hides the Hawkeye palette, so no palette
		// shows at start.
		CharacterProp("HAWKEYE");
		hawkeyeProps.SetActive(false);
		// Replaces any list set in the inspector with an empty one.
		undoList = new List<GameObject>();

		int i = 0;
		// i only advances for characters that are not skipped, so lockButtons[i] follows enum
		// order with AVENGERS and VISION left out.
		foreach (CharacterNavManager.CHARACTER c in System.Enum.GetValues(typeof(CharacterNavManager.CHARACTER)))
		{
			if (c == CharacterNavManager.CHARACTER.AVENGERS || c == CharacterNavManager.CHARACTER.VISION)
			{
				Debug.LogWarning("SKIPPING " + c);
				continue;
			}
			Debug.Log("CHAR " + c + " " + LockedContentManager.IsCharacterUnlocked(c));
			lockButtons[i].SetActive(!LockedContentManager.IsCharacterUnlocked(c));
			++i;
		}



	}

	public void CharacterLocked(string characterName)
	{
		// Spawns the locked-character popup and points it at the named character. Enum.Parse
		// throws on an unknown name.
		GameObject go = Instantiate(unlockRequiredPrefab) as GameObject;
		PopupController controller = go.GetComponent<PopupController>();
		controller.SetCharacter((CharacterNavManager.CHARACTER)System.Enum.Parse(typeof(CharacterNavManager.CHARACTER), characterName));
	}


	public void ToggleButton(GameObject button)
	{
		button.SetActive(!button.activeSelf);
	}

	public void CloseProps()
	{
		foreach (GameObject go in propList)
		{
			go.SetActive(false);
		}
	}

	public void RestartProcess()
	{
		clearButton.SetActive(false);
		undoButton.SetActive(false);
		shareButton.SetActive(false);
		navMenu.SetActive(false);
		ClearImage();
		foreach (GameObject go in menuButtons)
		{
			// Alpha 0.5 is the unselected state that SwapSelection toggles against.
			go.GetComponent<UnityEngine.UI.Image>().color = new Color(255f, 255f, 255f, 0.5f);
		}
	}


	public void ClearImage()
	{

		// Every prop returns to the start location at scale 1 and is hidden, the nav toggles are
		// unchecked, and all palettes close.
		foreach (GameObject go in suitUpProps)
		{
			go.SetActive(false);
			go.transform.position = propStartingLocation.position;
			go.transform.localScale = new Vector3(1, 1, 1);
		}

		foreach (UnityEngine.UI.Toggle toggle in navImages)
		{
			toggle.isOn = false;
		}

		CloseProps();
	}

	public void PropSelected(int propNumber)
	{
		GameObject temp = suitUpProps[propNumber];

		// Flips the prop's state and moves it to the top of the draw order either way.
		temp.SetActive(!temp.activeSelf);

		temp.transform.SetAsLastSibling();

		// Turning a prop off resets it and drops it from undo; turning it on pushes it. For
		// example, selecting 2, 5, then 2 again gives undo lists [2], [2,5], [5].
		if (!temp.activeSelf)
		{
			temp.transform.position = propStartingLocation.position;
			temp.transform.localScale = new Vector3(1, 1, 1);
			if (undoList.Contains(temp))
			{
				undoList.Remove(temp);
			}
		}
		else
		{
			undoList.Add(temp);
		}
	}

	public void SwapSelection(GameObject go)
	{
		// An alpha of exactly 1 means selected; any other alpha is treated as unselected and
		// switched to 1.
		if (go.GetComponent<UnityEngine.UI.Image>().color.a != 1)
		{
			go.GetComponent<UnityEngine.UI.Image>().color = new Color(255f, 255f, 255f, 1f);
		}
		else
		{
			go.GetComponent<UnityEngine.UI.Image>().color = new Color(255f, 255f, 255f, 0.5f);
		}
	}

	public void UndoButton()
	{
		int undoListCount = undoList.Count;

		if (undoListCount > 0)
		{
			// Undo only hides the newest prop; unlike PropSelected, it leaves its position and
			// scale as they are.
			undoList[undoListCount - 1].SetActive(false);
			undoList.RemoveAt(undoListCount - 1);
		}
	}

	public void CharacterProp(string characterName)
	{
		// A default Color is transparent black, which is what the panel gets if the name matches
		// no case.
		Color spriteColor = new Color();
		// Closes every palette first, so only the matching one ends up shown.
		CloseProps();

		switch (characterName)
		{
			case "HAWKEYE":
				hawkeyeProps.SetActive(true);
				spriteColor = CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.HAWKEYE);
				hawkeyeProps.GetComponent<UnityEngine.UI.Image>().color = spriteColor;
				// Each character has a fixed slot: BLACKWIDOW 0, HAWKEYE 1, THOR 2, CAPTAINAMERICA
				// 3, IRONMAN 4, HULK 5, HULKBUSTER 6, ULTRON 7.
				hawkeyeProps.transform.position = new Vector3(propPositions[1].position.x, propPositions[1].position.y, propPositions[1].position.z);

				break;
			case "BLACKWIDOW":
				widowProps.SetActive(true);
				spriteColor = CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.BLACKWIDOW);
				widowProps.GetComponent<UnityEngine.UI.Image>().color = spriteColor;
				widowProps.transform.position = new Vector3(propPositions[0].position.x, propPositions[0].position.y, propPositions[0].position.z);
				break;
			case "HULK":
				hulkProps.SetActive(true);
				spriteColor = CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.HULK);
				hulkProps.GetComponent<UnityEngine.UI.Image>().color = spriteColor;
				hulkProps.transform.position = new Vector3(propPositions[5].position.x, propPositions[5].position.y, propPositions[5].position.z);
				break;
			case "HULKBUSTER":
				hulkbusterProps.SetActive(true);
				spriteColor = CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.HULKBUSTER); ;
				hulkbusterProps.GetComponent<UnityEngine.UI.Image>().color = spriteColor;
				hulkbusterProps.transform.position = new Vector3(propPositions[6].position.x, propPositions[6].position.y, propPositions[6].position.z);
				break;
			case "CAPTAINAMERICA":
				captainProps.SetActive(true);
				spriteColor = CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.CAPTAINAMERICA);
				captainProps.GetComponent<UnityEngine.UI.Image>().color = spriteColor;
				captainProps.transform.position = new Vector3(propPositions[3].position.x, propPositions[3].position.y, propPositions[3].position.z);
				break;
			case "THOR":
				thorProps.SetActive(true);
				spriteColor = CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.THOR);
				thorProps.GetComponent<UnityEngine.UI.Image>().color = spriteColor;
				thorProps.transform.position = new Vector3(propPositions[2].position.x, propPositions[2].position.y, propPositions[2].position.z);
				break;
			case "ULTRON":
				ultronProps.SetActive(true);
				spriteColor = CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.ULTRON);
				ultronProps.GetComponent<UnityEngine.UI.Image>().color = spriteColor;
				ultronProps.transform.position = new Vector3(propPositions[7].position.x, propPositions[7].position.y, propPositions[7].position.z);
				break;
			case "IRONMAN":
				ironmanProps.SetActive(true);
				spriteColor = CharacterNavManager.GetCharacterColor(CharacterNavManager.CHARACTER.IRONMAN);
				ironmanProps.GetComponent<UnityEngine.UI.Image>().color = spriteColor;
				ironmanProps.transform.position = new Vector3(propPositions[4].position.x, propPositions[4].position.y, propPositions[4].position.z);
				break;
		}

		panel.color = spriteColor;
	}

}
