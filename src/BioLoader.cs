using UnityEngine;

/*
 * Handles some programmatic text notice not involving the selector, what is considered static
 * in the URL ecosystem compartmentalization as bio text
*/
public class BioLoader : MonoBehaviour 
{
	public LocalizedText heroBio;
	
	void Start ()
	{
	}
	
	public void SetBio()
	{
		// Fills heroBio's text from the current localization data.
		heroBio.SetLocalizedText ();
		
	}
}
