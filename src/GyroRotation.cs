using UnityEngine;
using System.Collections;

/// <summary>
/// Turns its camera with the device's attitude each frame and shakes it along a direction for a
/// time: the offset swings at the given frequency, fades over the duration and ends at rest.
/// </summary>
public class GyroRotation : MonoBehaviour {

	#region Enums
	internal enum DirectionOfShake {
		Forward,
		Up,
		Right
	}
	#endregion

	#region Setup
	private Vector3 restPosition;
	private Coroutine activeShake;
	#endregion

	#region Standard Unity-Callbacks
	void Awake(){
		restPosition = transform.localPosition;
		Input.gyro.enabled = true;
	}

	void Update(){
		transform.localRotation = Input.gyro.attitude;
	}
	#endregion

	#region Interface Methods
	/// <summary>
	/// Waits _delay seconds, then shakes along _direction (world space) for _duration seconds.
	/// </summary>
	internal IEnumerator DelayShakeOnCameraBasedOn(float _delay, bool _toLOOP, Vector3 _direction, float _magnitude, float _frequency, float _duration){
		yield return new WaitForSeconds(_delay);
		StartShake(_toLOOP, _direction, _magnitude, _frequency, _duration);
	}

	internal void ShakeCameraBasedOn(bool _toLOOP, DirectionOfShake _direction, float _magnitude, float _frequency, float _duration){
		Vector3 _axis = _direction == DirectionOfShake.Forward ? transform.forward : _direction == DirectionOfShake.Up ? transform.up : transform.right;
		StartShake(_toLOOP, _axis, _magnitude, _frequency, _duration);
	}
	#endregion

	#region Support Methods
	private void StartShake(bool _toLOOP, Vector3 _direction, float _magnitude, float _frequency, float _duration){
		if( activeShake != null ){
			StopCoroutine(activeShake);
			transform.localPosition = restPosition;
		}
		activeShake = StartCoroutine(shake(_toLOOP, _direction.normalized, _magnitude, _frequency, _duration));
	}

	/// <summary>
	/// A looping shake starts over at full strength each time its duration runs out.
	/// </summary>
	private IEnumerator shake(bool _toLOOP, Vector3 _direction, float _magnitude, float _frequency, float _duration){
		Vector3 _localDirection = transform.parent != null ? transform.parent.InverseTransformDirection(_direction) : _direction;
		do {
			float _elapsed = 0f;
			while( _elapsed < _duration ){
				float _fade = 1f - _elapsed / _duration;
				transform.localPosition = restPosition + _localDirection * Mathf.Sin(_elapsed * _frequency * 2f * Mathf.PI) * _magnitude * _fade;
				_elapsed += Time.deltaTime;
				yield return null;
			}
		} while( _toLOOP );
		transform.localPosition = restPosition;
		activeShake = null;
	}
	#endregion
}
