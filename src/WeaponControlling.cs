/*
 * Draws a beam from a muzzle point to whatever the main camera is aimed at, while the left mouse
 * button is held. Each frame, Update first sets end_Point by raycast. On press it shows the splash
 * and the line and spawns a hit effect. While held it keeps the line's ends, texture and width
 * current, and on release it hides both. MAIN_COLOR is applied to the line, the splash and each
 * spawned particle system.
 */
using UnityEngine;

public class WeaponControlling : MonoBehaviour
{
	public float range = 500f;

	public GameObject lineRendererObj;

	public GameObject splashObj;

	public GameObject targetObj;

	public GameObject targetObjPerTime;

	public Transform start_point_obj;

	public Texture[] listTextures;

	public float STEP_TIME = 0.05f;

	public float WIDTH_REN_DEFAULT = 0.1f;

	public Color MAIN_COLOR = Color.white;

	private LineRenderer lineRenderer;

	private Vector3 end_Point;
	/// <summary>
	/// Time gathered toward the next texture step; it is cleared on release, but countIdx is not,
	/// so the next beam picks up the texture cycle where the last one stopped.
	/// </summary>
	private float countTime = 0;
	private int countIdx = 0;
	// Use this for initialization
	void Start ()
	{
		lineRenderer = lineRendererObj.GetComponent<LineRenderer>();
		lineRenderer.gameObject.SetActive(false);

		splashObj.transform.position = start_point_obj.transform.position;
		splashObj.transform.rotation = start_point_obj.transform.rotation;
		splashObj.SetActive(false);

		SetColor();
	}
	
	// Update is called once per frame
	void Update ()
	{
		RaycastHit hit;
		// Setting bit 8 and then inverting the mask makes the ray hit every layer except layer 8.
		int layerMask = 1 << 8;
		layerMask = ~layerMask;

		if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, range, layerMask))
		{
			end_Point = hit.point;
		}
		else
		{
			// On a miss the beam ends range units along the view direction, which is 500 ahead
			// with the default value.
			end_Point = Camera.main.transform.position + Camera.main.transform.forward.normalized * range;
		}
		if (Input.GetMouseButtonDown(0))
		{
			splashObj.SetActive(true);
			lineRenderer.gameObject.SetActive(true);
			SetColor();
			GameObject par = Instantiate(targetObj, end_Point, Quaternion.LookRotation(end_Point.normalized)) as GameObject;

			Destroy(par, 3);
			ChangeColorOfParticleChildren(par);
		}
		if (Input.GetMouseButton(0))
		{
			lineRenderer.SetPosition(0, start_point_obj.position);
			lineRenderer.SetPosition(1, end_Point);

			ChangeTexturePerTime();
			SetWidthOfLine();
		}
		if(Input.GetMouseButtonUp(0)){
			lineRenderer.gameObject.SetActive(false);
			splashObj.SetActive(false);
			countTime = 0;
		}
	}

	void ChangeTexturePerTime()
	{
		countTime += Time.deltaTime;
		// Each step shows the next texture and wraps countIdx to 0 after the last one, so
		// listTextures needs at least one entry. With STEP_TIME at 0.05 this runs about 20 times a
		// second, and each step also spawns an effect at end_Point that lasts 0.5 seconds.
		if(countTime > STEP_TIME){
			lineRenderer.material.mainTexture = listTextures[countIdx];
			countTime = 0;
			countIdx ++;
			if(countIdx >= listTextures.Length){
				countIdx = 0;
			}
			GameObject par = Instantiate(targetObjPerTime, end_Point, Quaternion.LookRotation(end_Point.normalized)) as GameObject;
			Destroy(par, 0.5f);
			ChangeColorOfParticleChildren(par);
		}
	}

	void ChangeColorOfParticleChildren(GameObject par)
	{
		ParticleSystem[] parChild = par.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem pp in parChild){
			pp.startColor = MAIN_COLOR;
		}
		par.particleSystem.startColor = MAIN_COLOR;
	}

	void SetWidthOfLine()
	{
		float dis = Vector3.Distance(start_point_obj.position, end_Point);

		// With a width of 0.1, a distance of 1.5 gives 0.075 and a distance of 0.5 gives 0.0125. A
		// distance of exactly 1, or of 2 or more, uses the full default width.
		if (dis < 2 && dis > 1) {
			float final_width = dis * WIDTH_REN_DEFAULT/2;
			lineRenderer.SetWidth (final_width, final_width);
		}else if(dis < 1){
			float final_width = dis * WIDTH_REN_DEFAULT/4;
			lineRenderer.SetWidth (final_width, final_width);
		}		

		else {
			lineRenderer.SetWidth (WIDTH_REN_DEFAULT, WIDTH_REN_DEFAULT);
		}
	}

	void SetColor()
	{
		lineRenderer.SetColors(MAIN_COLOR, MAIN_COLOR);
		splashObj.renderer.material.color = MAIN_COLOR;
		splashObj.particleSystem.startColor = MAIN_COLOR;
		ParticleSystem[] parLe = splashObj.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem pp in parLe) {
			pp.startColor = MAIN_COLOR;
		}
	}
}
