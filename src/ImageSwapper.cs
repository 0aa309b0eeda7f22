/*
 * Flips its Image between OnTexture and OffTexture on each ToggleImage call; any other current
 * sprite switches to OnTexture.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageSwapper : MonoBehaviour {

    [SerializeField]
    internal Sprite OnTexture;
    [SerializeField]
    internal Sprite OffTexture;

    
    Image myImage;

	/// <summary>
	/// ToggleImage relies on this cache, filled on first enable.
	/// </summary>
	void OnEnable () 
    {
        if (myImage == null)
        {
            myImage = this.GetComponent<Image>();
        }
	}

    public void ToggleImage()
    {
        if (myImage.sprite == OnTexture)
        {
            myImage.sprite = OffTexture;
        }
        else
        {
            myImage.sprite = OnTexture;
        }
    }
}
