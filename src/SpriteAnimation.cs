/*
 * Steps an Image through AnimationTextures one sprite per frame while isANIMATING holds, then
 * hides the Image.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SpriteAnimation : MonoBehaviour {
	private bool isANIMATING;
	private bool toREPEAT;

	private Image myTexture;

	[SerializeField]
	internal Sprite[] AnimationTextures = new Sprite[30];

	void OnEnable() {
		if(myTexture == null) {
			myTexture = GetComponent<Image>();
		}
	}
	void OnDisable() {
		this.isANIMATING = false;
	}
	internal void ToggleSpriteAnimation(bool _toSTART) {
		if(_toSTART == false) {
			isANIMATING = false;
			myTexture.enabled = false;
		}
		else if(_toSTART == true) {
			isANIMATING = true;
			myTexture.enabled = true;
			StartCoroutine(animateSprite());

		}
	}
	private IEnumerator animateSprite() {
		int _lastIndex = AnimationTextures.Length - 1;
		int _currentIndex = 0;
		int _step = 1;

		while(isANIMATING) {
			// Past the last sprite, the index wraps to 0. Unless toREPEAT is set, the flag clears,
			// so sprite 0 shows once more and the loop exits. With 30 sprites, frames show 0 to
			// 29, then 0, then stop.
			if(_currentIndex > _lastIndex) {
				_currentIndex = 0;
				if(toREPEAT == false) {
					isANIMATING = false;
				}					
			}
			myTexture.sprite = AnimationTextures[_currentIndex];
			_currentIndex+= _step;
			yield return null;
		}
		yield return null;
		ToggleSpriteAnimation(false);
	}
}
