/*
 * Plays or stops one group of effects chosen by ThisParticleEffect. Accuracy and Durability switch
 * every ParticleSystem in MyParticleEffect, while Maneuverability toggles emission on
 * ThrustEmitters. At start, the VR manager calls PlayTheEffectInAccordance(false) on each muzzle
 * shot.
 */
using UnityEngine;
using System;

public class IndividualParticleSystemComponent : MonoBehaviour {

	#region Enums

	[SerializeField]
	internal enum TypeOfParticleSystem {
		Accuracy,
		Durability,
		Maneuverability
	}
	#endregion 

	#region Unity-GameInspector vars
	[SerializeField]
	internal TypeOfParticleSystem ThisParticleEffect;
	[SerializeField]
	internal ParticleSystem[] MyParticleEffect;
	[SerializeField]
	internal ParticleEmitter[] ThrustEmitters = new ParticleEmitter[2];


	#endregion

	void OnEnable(){
		switch (ThisParticleEffect) {
			case TypeOfParticleSystem.Accuracy :

				break;
			case TypeOfParticleSystem.Durability :
				
				break;
			case TypeOfParticleSystem.Maneuverability: 
				
				break;
		}
	}

	#region Support Methods
	internal void PlayTheEffectInAccordance(bool _toPLAY){
		switch (ThisParticleEffect) {
			case TypeOfParticleSystem.Accuracy :
				// An empty array is skipped; the Durability branch below does exactly the same.
				if( MyParticleEffect.Length > 0 ){
					foreach( ParticleSystem _individualParticleSystem in MyParticleEffect){
						if( _toPLAY ){
							_individualParticleSystem.Play();
						}else{
							_individualParticleSystem.Stop();
						}
					}
				}
				
				break;
			case TypeOfParticleSystem.Durability :
				if( MyParticleEffect.Length > 0 ){
					foreach( ParticleSystem _individualParticleSystem in MyParticleEffect){
						if( _toPLAY ){
							_individualParticleSystem.Play();
						}else{
							_individualParticleSystem.Stop();
						}
					}
				}
				break;
			case TypeOfParticleSystem.Maneuverability: 
				try{
					// An exception, such as one from an unassigned slot, ends the loop, so
					// emitters after it keep their old setting. The exception is logged with the
					// object's name and position instead of propagating.
					foreach( ParticleEmitter _individualParticleEmitter in ThrustEmitters ){
						_individualParticleEmitter.emit = _toPLAY;
					}
				}catch(Exception e){
					Debug.LogWarning("Exception = " + e.Message );
					Debug.LogWarning("Name = " + transform.name + " | Position = " + transform.position );
				}finally{

				}

				break;
		}
	}
	#endregion

	#region Template
	void template(){
		switch (ThisParticleEffect) {
			case TypeOfParticleSystem.Accuracy :
				
				break;
			case TypeOfParticleSystem.Durability :
				
				break;
			case TypeOfParticleSystem.Maneuverability: 
				
				break;
		}
	}
	#endregion
}
