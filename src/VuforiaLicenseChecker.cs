/*
 * Sets the Vuforia app license key once GalleniaCache reports that it has finished initialising
 * and is online. It also records that check in PlayerPrefs; when offline, nothing is set.
 */
using UnityEngine;

public class VuforiaLicenseChecker : Vuforia.QCARAbstractBehaviour 
{
    void Start()
    {
        GalleniaCache.CacheDoneInitializing += HandleCacheDoneInitializing;
    }

    void OnDestroy()
    {
        GalleniaCache.CacheDoneInitializing -= HandleCacheDoneInitializing;
    }

    void HandleCacheDoneInitializing()
    {
        if (GalleniaCache.cacheStatus == GalleniaCache.STATUS.ONLINE)
        {
            this.SetAppLicenseKey("YOUR_VUFORIA_LICENSE_KEY");
            PlayerPrefs.SetInt("VuforiaLicenseChecked", 1);
            PlayerPrefs.Save();

            Debug.Log("CHECKED VUFORIA LICENSE");
        }
    }

    void Update()
    {
        
    }
}
