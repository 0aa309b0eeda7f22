using UnityEngine;

public class DeviceOrientation : MonoBehaviour {

  public ScreenOrientation screenOrientation;

	// Use this for initialization
	void Awake () {

    Screen.orientation = screenOrientation;

	}
	
}
