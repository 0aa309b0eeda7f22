/*
 * Shows a live device camera in a RawImage and lets the user switch cameras and pause the feed.
 * Start sorts cameras into two name slots, back-facing in slot 0 and front-facing in slot 1, opens
 * slot 1 and mirrors the image horizontally. FlipCamera stops the texture, swaps slots and
 * restarts it, reusing the same WebCamTexture, while Update keeps this object's height scaled to
 * the feed's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraFeed : MonoBehaviour {

  public WebCamTexture webcamTexture;
	public RawImage cameraFeedTexture;
  string[] camNames;
  int currCam;
  int currentState;
  int currMirroredState = 1;

	// Use this for initialization
	void Start () {

    WebCamDevice [] devices = WebCamTexture.devices;

    camNames = new string[2];

    currCam = 1 ; // The back facing camera is used at the start

    if (devices.Length > 1)
    {
      // With several cameras, the last back-facing and the last front-facing device in the list
      // each win their slot; with a single camera, both slots name it.
      for (int i=0; i < devices.Length; i++) {

        Debug.Log (devices [i].name);
        if (!devices [i].isFrontFacing) {
          camNames [0] = devices [i].name;
        } else if (devices [i].isFrontFacing) {
          camNames [1] = devices [i].name;
        }

      }
    }
    else
    {
      camNames [0] = devices [0].name;
      camNames [1] = devices [0].name;
    }

    webcamTexture = new WebCamTexture(camNames[1],720,1280,30);
    webcamTexture.Play();

    // Replace the Rawimage's texture to show the webcam feed
    cameraFeedTexture.texture = webcamTexture;

    // First default mirored feed
    cameraFeedTexture.gameObject.GetComponent<RectTransform>().localScale =  new Vector3(-1, 1, 1);

	}

  public void Update ()
  {
    Vector3 newScale = gameObject.transform.localScale;
    // For example, a 1280x720 feed gives a y scale of 720 / 1280 = 0.5625, with x and z left as
    // they were.
    newScale.y = (float)webcamTexture.height / (float)webcamTexture.width;

    gameObject.transform.localScale = newScale;

  }

  public void FlipCamera ()
  {
    Debug.Log ("FlipCamera called");
    if (webcamTexture.isPlaying) {

      webcamTexture.Stop ();

      if (WebCamTexture.devices.Length > 1) {
        // With only one device, the index stays put and the same camera is simply restarted.
        currCam ^= 1; // Toggles the camera between 0 and 1
      }

      webcamTexture.deviceName = camNames [currCam];

      // Slot 1 gets the mirrored scale (x = -1), matching what Start applies; slot 0 keeps x
      // positive.
      if (currCam == 1) {
        cameraFeedTexture.gameObject.GetComponent<RectTransform>().localScale =  new Vector3(-1, 1, 1);
      }
      else {
       
        cameraFeedTexture.gameObject.GetComponent<RectTransform>().localScale =  new Vector3(1, 1, -1);
      }

      Debug.Log("currCam is: " + currCam);
      webcamTexture.Play ();

    }
  }

  public void ToggleFeed ()
  {
    if (webcamTexture.isPlaying)
     webcamTexture.Pause ();
   else
     webcamTexture.Play ();

  }

  void OnDestroy ()
  {
    Debug.Log ("OnDestroy fired!");
    webcamTexture.Pause ();
    webcamTexture.Stop ();
    webcamTexture = null;
    cameraFeedTexture = null;

  }

}
