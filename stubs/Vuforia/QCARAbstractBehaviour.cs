// A plain stand-in for the AR SDK's main behaviour, only its licence call. The licence check stays in
// force: SetAppLicenseKey records the key it is given and logs that it was not accepted; no key is made
// here and none is ever accepted (LicenseAccepted is always false). Runs reach the AR content by
// changing a trackable's status (TrackableBehaviour.SetStatus), not through a licence.
using UnityEngine;

namespace Vuforia
{
    public class QCARAbstractBehaviour : MonoBehaviour
    {
        /// <summary>The last key given to SetAppLicenseKey (null if none).</summary>
        public string AppLicenseKey { get; private set; }

        /// <summary>Always false: this stand-in accepts no licence key.</summary>
        public bool LicenseAccepted
        {
            get { return false; }
        }

        public void SetAppLicenseKey(string licenseKey)
        {
            AppLicenseKey = licenseKey;
            Debug.LogWarning("QCARAbstractBehaviour: licence key recorded but not accepted (the AR SDK stand-in accepts no key).");
        }
    }
}
