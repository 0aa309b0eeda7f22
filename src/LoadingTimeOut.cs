using UnityEngine;

public class LoadingTimeOut : MonoBehaviour {

	private float timer;
	// Use this for initialization
	void OnEnable () {
		timer = Time.time;
	}

	// Update is called once per frame
	void Update () {
		if ((Time.time-timer) > 15.0f)
		{
			gameObject.SetActive (false);
		}

	}
}
