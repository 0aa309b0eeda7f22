/*
 * Animates beams as short segments that slide from a start point to an end point, and hands each
 * frame's segments to the BeamRenderer on the same object. ShootBeam queues a beam. Update then
 * advances every queued beam through UpdateBeams, which drops finished beams and rewrites the
 * renderer's beam array. Start must have found the renderer before UpdateBeams runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BeamAnimator : MonoBehaviour {

	private class AnimatedBeam
	{
		public Vector3 start;
		public Vector3 end;

		/// <summary>
		/// Fraction of the start-to-end path where the segment's tail sits; it begins at minus
		/// length, so the segment slides in from the start point.
		/// </summary>
		public float position;

		public float length;
		public float speed;
	}

	private BeamRenderer beamRenderer;

	public bool test = false;

	private List<AnimatedBeam> beams = new List<AnimatedBeam>();

	public float defaultLength = 10.0f;
	public float defaultSpeed = 10.0f;
	 
	public void ShootBeam(Vector3 start, Vector3 end, float world_length, float world_speed)
	{
		// Coincident points leave no path to run along, so no beam is shot.
		if(start == end)
			return;

		// Example: points 20 apart with length 10 and speed 10 give 0.05, so length and speed both
		// become 0.5. Speed is added once per call, so the segment covers 0 to 0.5, then 0.5 to 1,
		// then collapses at 1 and is removed on the next call.
		float screenlength = 1.0f / (start - end).magnitude;
		AnimatedBeam newBeam = new AnimatedBeam();
		newBeam.start = start;
		newBeam.end = end;

		newBeam.length = world_length * screenlength;
		newBeam.speed = world_speed * screenlength;

		newBeam.position = -newBeam.length;

		beams.Add(newBeam);
	}

	public void ShootBeam(Vector3 start, Vector3 end)
	{
		ShootBeam(start, end, defaultLength, defaultSpeed);
	}

	public void UpdateBeams()
	{
		beams.RemoveAll(item => item.position >= 1.0f);

		if(beamRenderer.beams.Length != beams.Count)
			beamRenderer.beams = new BeamRenderer.Beam[beams.Count];

		int i = 0;
		// Beam is a struct, so each assignment into the array copies it and this one value can be
		// reused for every entry.
		BeamRenderer.Beam newBeam = new BeamRenderer.Beam();

		newBeam.startColor = new Color32(255,255,255,255);
		newBeam.endColor = new Color32(255,255,255,255);

		foreach(AnimatedBeam beam in beams)
		{
			beam.position += beam.speed;
			newBeam.start = Vector3.Lerp(beam.start, beam.end, Mathf.Clamp01(beam.position));
			newBeam.end = Vector3.Lerp(beam.start, beam.end, Mathf.Clamp01(beam.position + beam.length));
			beamRenderer.beams[i] = newBeam;
			++i;
		}
	}

	// Use this for initialization
	void Start () {
		beamRenderer = this.GetComponent<BeamRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
		if(test == true && beamRenderer != null && beamRenderer.objectA != null && beamRenderer.objectB != null)
		{
			ShootBeam(beamRenderer.objectA.position, beamRenderer.objectB.position);			
			test = false;
		}
		UpdateBeams();
	}
}
