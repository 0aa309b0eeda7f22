/*
 * Holds an inspector-set destination object and a recursive flag, which is on by default.
 */
using UnityEngine;

public class MaterialRepair : MonoBehaviour {

  public GameObject destination;
  public bool recursive = true;
}
