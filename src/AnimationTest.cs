/*
 * Plays the clip named by AnimationClipName once at start, if a name is set, using the Animation
 * component this object must carry.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimationTest : MonoBehaviour {

	private Animation myAnimation = null;

	[SerializeField]
	internal string AnimationClipName = string.Empty;

	private void OnEnable()
	{
		if(myAnimation==null)
		{
			myAnimation = this.GetComponent<Animation>();
		}
	}

	void Start () {
	
		if(AnimationClipName!=string.Empty)
		{
			myAnimation.Play(AnimationClipName);
		}

	}

}
