/*
 * Inspector-set data for one avenger: type, name, animator and hand transform.
 */
using UnityEngine;

public class Avenger : MonoBehaviour {

    public string avengerType;
    public string avengerName;
    public Animator avengerAnimator;
    public Transform handPosition;
}
