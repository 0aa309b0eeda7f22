/*
 * Captures the rendered screen to JPEG files in persistent storage and hands them to native
 * sharing, in two flows. ShareIOSScreen hides the buttons and navigation menu, waits for
 * SaveScreenshot to write a fixed file, shares it, then restores the UI. The photo-op flow
 * (TakeAScreenshot, then takeAScreenshot) captures into screenshotTexture, shows it in
 * imagePreview, and writes a timestamped file. Its name and path are kept in fields that
 * shareScreenShot later reads, so sharing only refers to the latest capture.
 * ToggleUIForToTakeScreenshot and ClearTheImage switch between photo-op mode and the navigation
 * menu.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;

public class CaptureImage : MonoBehaviour
{

  public GameObject navigationMenu;
  public GameObject imagePreview;
  public GameObject[] uiButtons;
  public GameObject bottomBar;
  public GameObject cameraButton;

  private Texture2D screenshotTexture;
  private String photoOpFileName=string.Empty;
  private String photoOpDataPath=string.Empty;


  public void TakeScreenShot ()
  {
    StartCoroutine (ShareIOSScreen ());
  }

  public void CaptureIOSScreen ()
  {
    Metrics.Event("Suit Up Photo Taken");
    navigationMenu.SetActive (true);
  }

  //Handles UI toggle before and after screenshot. Also opens up sharing tray.
  public IEnumerator ShareIOSScreen ()
  {
    foreach (var _go in uiButtons) {
      Debug.Log ("TOGGLE UI OFF");
      _go.SetActive (false);
    }
    navigationMenu.SetActive (false);
    // Yielding on the nested coroutine waits for the whole save, so ShareMode only runs after the
    // file has been written.
    yield return StartCoroutine (SaveScreenshot ("/SuitUpImage.jpg"));
    ShareMode ("/SuitUpImage.jpg");
    navigationMenu.SetActive (true);
  }

  //Saves a screenshot of the game to the Application.persistentDataPath directory
  IEnumerator SaveScreenshot (String  filename)
  {
    Debug.Log ("Creating Screenshot");
    // Pixels are read after WaitForEndOfFrame so the capture holds the fully rendered frame, which
    // no longer shows the UI hidden just before.
    yield return new WaitForEndOfFrame ();
    var width = Screen.width;
    var height = Screen.height;
    var tex = new Texture2D (width, height, TextureFormat.RGB24, false);
    tex.ReadPixels (new Rect (0, 0, width, height), 0, 0);
    tex.Apply ();
    yield return tex;

    Debug.Log ("Saving Screenshot");

    // The filename already begins with a slash, so "/SuitUpImage.jpg" is appended directly to the
    // data path.
    File.WriteAllBytes (Application.persistentDataPath + filename, tex.EncodeToJPG ());
    Destroy (tex);
    yield return null;
  }

  public void ShareMode (String filename)
  {
    String shareFilePath = Application.persistentDataPath + "/"+filename;
    EtceteraAndroid.saveImageToGallery(Application.persistentDataPath,filename);
    NativeSharing.Instance.Share_Picture_WithCaption_AndTitle (shareFilePath, LocalizationManager.Instance.GetStringForShare ("emailSubject"),LocalizationManager.Instance.GetStringForShare ("suitUp"));
    // The buttons hidden in ShareIOSScreen are shown again here, once the share request has been
    // issued.
    if (uiButtons.Length > 0)
      foreach (var _go in uiButtons) {
        _go.SetActive (true);
      }
  }


  private void photoInit ()
  {
    
  }

  #region PHOTO OP FUNCTIONALITES
  internal void TakeAScreenshot ()
  {
    foreach (var _go in uiButtons) {
      Debug.Log ("TOGGLE UI OFF");
      _go.SetActive (false);
    }
    bottomBar.SetActive (false);
    navigationMenu.SetActive (false);
    cameraButton.SetActive (false);
    // The coroutine later restores the buttons and bottom bar, but leaves cameraButton hidden
    // while the preview is up.
    StartCoroutine (takeAScreenshot ());
    }

  //Toggles the UI visible for taking screenshot, also on click for back button
  internal void ToggleUIForToTakeScreenshot (bool _toACTIVATE)
  {
    // Both branches hide the preview. False shows only the navigation menu, with the buttons and
    // capture controls hidden; true shows the bottom bar and camera button and hides the menu.
    switch (_toACTIVATE)
    {
      case false:
        bottomBar.SetActive (false);
        cameraButton.SetActive (false);
        navigationMenu.SetActive (true);
        imagePreview.SetActive (false);
        foreach (var _go in uiButtons) {
          _go.SetActive (false);
        }

        break;

      case true:
        bottomBar.SetActive (true);
        cameraButton.SetActive (true);
        navigationMenu.SetActive (false);
        imagePreview.SetActive (false);
        break;

    }
   
  }

  IEnumerator takeAScreenshot ()
  {

    yield return new WaitForEndOfFrame ();
    var width = Screen.width;
    var height = Screen.height;
    // The previous photo's texture is replaced in the preview below, so it is released here.
    Destroy (screenshotTexture);
    screenshotTexture = new Texture2D (width, height, TextureFormat.RGB24, false);
    // Adding the current tick count gives each capture its own name, for example Superheros plus a
    // long tick number plus .jpg. These two fields are what shareScreenShot reads later.
    photoOpFileName = "Superheros" + DateTime.Now.Ticks + ".jpg";
    photoOpDataPath = Application.persistentDataPath + "/" + photoOpFileName;
    screenshotTexture.ReadPixels (new Rect (0, 0, width, height), 0, 0);
    screenshotTexture.Apply ();
    imagePreview.SetActive (true);
    imagePreview.GetComponent<UnityEngine.UI.RawImage> ().texture = screenshotTexture;
    yield return screenshotTexture;
    Debug.Log ("Saving Screenshot");

    // Add metrics for screenshot
    Metrics.Event("Photo Op Taken");
    // The JPEG is written after the preview is already showing, so the user sees the photo before
    // the file exists.
    File.WriteAllBytes (photoOpDataPath, screenshotTexture.EncodeToJPG ());
    yield return null;
    foreach (var _go in uiButtons) {
      _go.SetActive (true);
    }
    bottomBar.SetActive (true);
    cameraButton.SetActive (false);
  }

  public void ShareTheScreenshot ()
  {
    StartCoroutine(shareScreenShot ());   
  }

  IEnumerator shareScreenShot ()
  {
    Metrics.Event("Photo Op Shared");
    Debug.Log ("photoOpDataPath: " + photoOpDataPath);
    // The gallery copy and the share both use the name and path stored by the most recent
    // takeAScreenshot run.
    EtceteraAndroid.saveImageToGallery(Application.persistentDataPath,photoOpFileName);
    NativeSharing.Instance.Share_Picture_WithCaption_AndTitle (photoOpDataPath, LocalizationManager.Instance.GetStringForShare ("photoOpp"), LocalizationManager.Instance.GetStringForShare ("emailSubject"));
    yield return null;
  }

  internal void ClearTheImage ()
  {
    // Returns to the navigation menu, hiding the preview and the capture controls.
    ToggleUIForToTakeScreenshot (false);
  }
  #endregion PHOTO OP FUNCTIONALITES

}
