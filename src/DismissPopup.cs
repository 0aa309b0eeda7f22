using UnityEngine;

// Super simple script to handle destroying popup
public class DismissPopup : MonoBehaviour {

	/// <summary>
	/// Destroys the whole popup object this is attached to.
	/// </summary>
	public void Dismiss() {
		Destroy(gameObject);
	}

}
