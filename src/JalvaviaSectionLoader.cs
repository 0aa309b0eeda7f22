/*
 * Shows the store section for the app's locale when the scene starts. For US, the US object is
 * switched on. For each of the other four listed locales, that locale's own object is switched on
 * and the US one is hidden.
 */
using UnityEngine;

public class JalvaviaSectionLoader : MonoBehaviour 
{
    public GameObject us;
    public GameObject can_en;
    public GameObject can_fr;
    public GameObject mex;
    public GameObject aus;

    void Start()
    {
        // A locale missing from this switch leaves every object as the scene set it.
        switch (LocalizationManager.Instance.appLocale)
        {

            case LocalizationManager.LOCALE.US:
                us.SetActive(true);
                break;
            case LocalizationManager.LOCALE.CAN_EN:
                can_en.SetActive(true);
                us.SetActive(false);
                break;
            case LocalizationManager.LOCALE.CAN_FR:
                can_fr.SetActive(true);
                us.SetActive(false);
                break;
            case LocalizationManager.LOCALE.MEX:
                mex.SetActive(true);
                us.SetActive(false);
                break;
            case LocalizationManager.LOCALE.AUS:
                aus.SetActive(true);
                us.SetActive(false);
                break;
        }
    }
}
