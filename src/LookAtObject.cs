/*
 * Each frame after all Update calls, turns this object toward a target and then adds an extra
 * Euler rotation.
 */
using UnityEngine;

public class LookAtObject : MonoBehaviour
{

  public Transform target;
  public Vector3 up = new Vector3(0, 1, 0);
  public Vector3 additionalRotation;

  // Use this for initialization
  void Start()
  {

  }

  void LateUpdate()
  {

    if (target != null)
    {
      transform.LookAt(target, up);
      transform.Rotate(additionalRotation);
    }
  }
}
