/*
 * Builds one mesh that holds a stretched nine-slice quad for every entry of beams, turned to face
 * Camera.main. If objectA and objectB are both set, Start seeds the first beam from them, then
 * moves the object to the origin and prepares the material, mesh and sprite UVs through SetupMesh.
 * Each LateUpdate, ResizeBuffers fits the vertex and index arrays to the beam count. UpdateMesh
 * then fills them with 16 vertices and 54 indices per beam and uploads them to the mesh.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class BeamRenderer : MonoBehaviour {

	public struct Beam
	{
		public Vector3 start;
		public Color32 startColor;

		public Vector3 end;
		public Color32 endColor;
	}

	private struct CameraVectors
	{
		public Vector3 front;
		public Vector3 up;
		public Vector3 right;
	}

	/// <summary>
	/// Offsets from a beam endpoint: innerUpVector reaches the edge of the middle band,
	/// outerUpVector adds the remaining height beyond it, and outerRightVector sets how far the
	/// caps extend past the endpoints.
	/// </summary>
	private struct ExpandVectors
	{
		public Vector3 innerUpVector;
		public Vector3 outerUpVector;
		public Vector3 outerRightVector;
	}

	public Sprite sprite;
	private Material material;
	
	public Transform objectA;
	public Transform objectB;

	private MeshRenderer meshRenderer;
	private MeshFilter meshFilter;
	private Mesh mesh;

	/// <summary>
	/// Vertex rows sit at plus and minus (innerHeight + outerHeight) and at plus and minus
	/// innerHeight from the beam line, so the defaults give a quad 3 units tall with a middle band
	/// 1 unit tall.
	/// </summary>
	public float innerHeight = 0.5f;
	public float outerHeight = 1.0f;
	public float outerWidth = 1.0f;

	private Vector3[] vPositions;
	private Color32[] vColors;
	private Vector2[] vUVs;
	private int[] vIndices;

	private Vector2[] nineSlideUVs = new Vector2[16];

	public Beam[] beams = new Beam[0];

	/// <summary>
	/// When false, quads use the camera's right axis for their long side; when true, the long side
	/// follows the beam's direction as the camera sees it.
	/// </summary>
	public bool rotated = false;

	/// <summary>
	/// Triangle indices for one beam's 4 by 4 vertex grid, numbered row by row: each of the 3 row
	/// bands gives 3 quads of 2 triangles, for 54 indices.
	/// </summary>
	readonly int[] idx = new int[]
	{
		0, 4, 1,
		1, 4, 5,
		1, 5, 2,
		2, 5, 6,
		2, 6, 3,
		3, 6, 7,

		4, 8, 5,
		5, 8, 9,
		5, 9, 6,
		6, 9, 10,
		6, 10, 7,
		7, 10, 11,

		8, 12, 9,
		9, 12, 13,
		9, 13, 10,
		10, 13, 14,
		10, 14, 11,
		11, 14, 15,
	};

	public string startingSortingLayerName = "Foreground";

	private ExpandVectors CalculateRotatedVectorsFromCamera(Vector3 normal, CameraVectors cam)
	{
		ExpandVectors result = new ExpandVectors();

		// rx and ry are the beam direction's components in the camera's screen plane, and the up
		// vectors use that direction turned by 90 degrees. Example: a beam along camera up gives
		// (0,1), so the right vector becomes cam.up and the up vectors become minus cam.right.
		float rx = Vector3.Dot(cam.right, normal);
		float ry = Vector3.Dot(cam.up, normal);
		
		Vector2 rotation = new Vector2(rx, ry).normalized;

		result.outerRightVector = (cam.right * rotation.x + cam.up * rotation.y) * this.outerWidth;
		result.outerUpVector = (cam.right * -rotation.y + cam.up * rotation.x) * this.outerHeight;
		result.innerUpVector = (cam.right * -rotation.y + cam.up * rotation.x) * this.innerHeight;

		return result;
	}

	private void ResizeBuffers()
	{
		if(beams == null)
			beams = new Beam[0];

		int verticesPerBeam = 16; //(3 X 3) + 7
		
		// Arrays are reallocated only when the beam count changes, so their lengths stay at 16
		// vertices and 54 indices per beam, which UpdateMesh relies on when it writes by index.
		if(vPositions == null || vPositions.Length != beams.Length * verticesPerBeam)
		{
			Vector3[] newVPositions = new Vector3[beams.Length * verticesPerBeam];
			vPositions = newVPositions;
		}
		
		if(vColors == null || vColors.Length != beams.Length * verticesPerBeam)
		{
			Color32[] newVColors = new Color32[beams.Length * verticesPerBeam];
			vColors = newVColors;
		}
		
		if(vUVs == null || vUVs.Length != beams.Length * verticesPerBeam)
		{
			Vector2[] newVUVs = new Vector2[beams.Length * verticesPerBeam];
			vUVs = newVUVs;
		}
		
		if(vIndices == null || vIndices.Length != beams.Length * 6 * 9)
		{
			int[] newVIndices= new int[beams.Length * 6 * 9];

			int indicesToAdd = 0;
			int i=0;
			// i walks idx and wraps after entry 53, and each wrap adds 16 so the next beam's
			// triangles point at its own vertices; the second beam's first triangle becomes 16,
			// 20, 17.
			for(int j=0; j<newVIndices.Length; ++j, i++)
			{
				newVIndices[j] = idx[i] + indicesToAdd;

				if(i == 54-1)
				{
					i = -1;
					indicesToAdd += verticesPerBeam;
				}

			}

			vIndices = newVIndices;
		}
		
	}

	private void CalculateUVsFromSprite()
	{
		// one converts texels to 0..1 coordinates. Example: a 256-wide texture with a 64-wide rect
		// at x 0 and 16-texel left and right borders gives x values 0, 0.0625, 0.1875 and 0.25.
		Vector2 one = new Vector2(1.0f / sprite.texture.width, 1.0f / sprite.texture.height);
		Vector2 texSize = sprite.rect.size;
		int i = 0;

		float x0, x1, x2, x3;
		float y0, y1, y2, y3;

		x0 = (sprite.rect.x) * one.x; 
		x1 = (sprite.rect.x + sprite.border.x) * one.x;
		x2 = (sprite.rect.x + texSize.x - sprite.border.z) * one.x;
		x3 = (sprite.rect.x + texSize.x) * one.x;

		y0 = (sprite.rect.y) * one.y; 
		nineSlideUVs[i++] = new Vector2(x0, y0);
		nineSlideUVs[i++] = new Vector2(x1, y0);
		nineSlideUVs[i++] = new Vector2(x2, y0);
		nineSlideUVs[i++] = new Vector2(x3, y0);

		y1 = (sprite.rect.y + sprite.border.y) * one.y;
		nineSlideUVs[i++] = new Vector2(x0, y1);
		nineSlideUVs[i++] = new Vector2(x1, y1);
		nineSlideUVs[i++] = new Vector2(x2, y1);
		nineSlideUVs[i++] = new Vector2(x3, y1);
		
		y2 = (sprite.rect.y + texSize.y - sprite.border.w) * one.y;
		nineSlideUVs[i++] = new Vector2(x0, y2);
		nineSlideUVs[i++] = new Vector2(x1, y2);
		nineSlideUVs[i++] = new Vector2(x2, y2);
		nineSlideUVs[i++] = new Vector2(x3, y2);

		y3 = (sprite.rect.y + texSize.y) * one.y;
		nineSlideUVs[i++] = new Vector2(x0, y3);
		nineSlideUVs[i++] = new Vector2(x1, y3);
		nineSlideUVs[i++] = new Vector2(x2, y3);
		nineSlideUVs[i++] = new Vector2(x3, y3);
	}

	private ExpandVectors CalculateVectorsFromCamera()
	{
		ExpandVectors result = new ExpandVectors();

		Camera camera = Camera.main;
		result.outerRightVector = camera.transform.right * this.outerWidth;
		result.outerUpVector = camera.transform.up * this.outerHeight;
		result.innerUpVector = camera.transform.up * this.innerHeight;

		return result;
	}

	private CameraVectors GetCameraVectors()
	{
		Camera camera = Camera.main;

		CameraVectors result = new CameraVectors
		{
			front = camera.transform.forward,
			right = camera.transform.right,
			up = camera.transform.up,
		};

		return result;
	}

	private void SetupMesh()
	{		
		this.meshRenderer = GetComponent<MeshRenderer>();
		this.meshFilter = GetComponent<MeshFilter>();

		if(this.material == null)
		{
			// Copies the renderer's material, so setting the sprite texture below changes only
			// this copy and not the material it was made from.
			this.material = new Material(meshRenderer.sharedMaterial);
		}

		if(sprite != null)
			this.material.mainTexture = sprite.texture;
			
		if(this.mesh == null)
			this.mesh = new Mesh();
		
		this.meshFilter.sharedMesh = this.mesh;
		this.meshRenderer.sharedMaterial = this.material;

		if(sprite != null)
			CalculateUVsFromSprite();
	}
		
	private void UpdateMesh()
	{
		CameraVectors cameraVectors = this.GetCameraVectors();
		// Offsets from an endpoint for the 16 vertices, top row first; the columns are the left
		// cap edge, two centre columns, then the right cap edge. In unrotated mode these are
		// computed once and shared by all beams.
		Vector3[] vertices = new Vector3[16];

		if(this.rotated == false)
		{
			ExpandVectors vectors = CalculateVectorsFromCamera();

			int i=0;
			Vector3 outerRightLeftVector = -vectors.outerRightVector;
			Vector3 outerRightRightVector = vectors.outerRightVector;
			Vector3 outerCenterUpVector = (vectors.outerUpVector + vectors.innerUpVector);
			vertices[i++] = outerRightLeftVector + outerCenterUpVector;
			vertices[i++] = outerCenterUpVector;
			vertices[i++] = outerCenterUpVector;
			vertices[i++] = outerRightRightVector + outerCenterUpVector;
			
			Vector3 innerCenterUpVector = vectors.innerUpVector;
			vertices[i++] = outerRightLeftVector + innerCenterUpVector;
			vertices[i++] = innerCenterUpVector;
			vertices[i++] = innerCenterUpVector;
			vertices[i++] = outerRightRightVector + innerCenterUpVector;
			
			Vector3 innerCenterDownVector = -vectors.innerUpVector;
			vertices[i++] = outerRightLeftVector + innerCenterDownVector;
			vertices[i++] = innerCenterDownVector;
			vertices[i++] = innerCenterDownVector;
			vertices[i++] = outerRightRightVector + innerCenterDownVector;
			
			Vector3 outerCenterDownVector = -vectors.outerUpVector - vectors.innerUpVector;
			vertices[i++] = outerRightLeftVector + outerCenterDownVector;
			vertices[i++] = outerCenterDownVector;
			vertices[i++] = outerCenterDownVector;
			vertices[i++] = outerRightRightVector + outerCenterDownVector;
		}

		int beamIndex = 0;
		int beamCount = beams.Length;
		int verticesIndex = 0;
		while(beamCount-- > 0)
		{
			Vector3 end = beams[beamIndex].end;
			Vector3 start = beams[beamIndex].start;
			Vector3 normal = (end - start).normalized;

			Color32 endColor = beams[beamIndex].endColor;
			Color32 startColor = beams[beamIndex].startColor;

			if(this.rotated == true)
			{
				ExpandVectors vectors = CalculateRotatedVectorsFromCamera(normal, cameraVectors);
			
				int i=0;
				Vector3 outerRightLeftVector = -vectors.outerRightVector;
				Vector3 outerRightRightVector = vectors.outerRightVector;
				Vector3 outerCenterUpVector = (vectors.outerUpVector + vectors.innerUpVector);
				vertices[i++] = outerRightLeftVector + outerCenterUpVector;
				vertices[i++] = outerCenterUpVector;
				vertices[i++] = outerCenterUpVector;
				vertices[i++] = outerRightRightVector + outerCenterUpVector;
				
				Vector3 innerCenterUpVector = vectors.innerUpVector;
				vertices[i++] = outerRightLeftVector + innerCenterUpVector;
				vertices[i++] = innerCenterUpVector;
				vertices[i++] = innerCenterUpVector;
				vertices[i++] = outerRightRightVector + innerCenterUpVector;
				
				Vector3 innerCenterDownVector = -vectors.innerUpVector;
				vertices[i++] = outerRightLeftVector + innerCenterDownVector;
				vertices[i++] = innerCenterDownVector;
				vertices[i++] = innerCenterDownVector;
				vertices[i++] = outerRightRightVector + innerCenterDownVector;
				
				Vector3 outerCenterDownVector = -vectors.outerUpVector - vectors.innerUpVector;
				vertices[i++] = outerRightLeftVector + outerCenterDownVector;
				vertices[i++] = outerCenterDownVector;
				vertices[i++] = outerCenterDownVector;
				vertices[i++] = outerRightRightVector + outerCenterDownVector;
			}
			else
			{
				ExpandVectors vectors = this.CalculateVectorsFromCamera();				

				// Swaps the endpoints when the beam points against camera right, so start is on
				// the left of the screen and the left cap grows out of it instead of overlapping
				// the middle.
				if(Vector3.Dot(vectors.outerRightVector, beams[beamIndex].end - beams[beamIndex].start) < 0.0f)
				{
					Vector3 temp;
					temp = end;
					end = start;
					start = temp;
				}
			}
	
			for (int additionalVertex = 0; additionalVertex < 16; ++additionalVertex, ++verticesIndex)
			{
				// Bit 1 of the grid index is set only for columns 2 and 3, which are anchored at
				// end, while columns 0 and 1 are anchored at start, so the middle quads stretch
				// along the whole beam.
				this.vPositions[verticesIndex] = vertices[additionalVertex] + ( (additionalVertex & 0x02) != 0 ? end : start);
				this.vUVs[verticesIndex] = nineSlideUVs[additionalVertex];
				this.vColors[verticesIndex] = ( (additionalVertex & 0x02) != 0 ? endColor : startColor);
			}

			++beamIndex;
		}

		// Clearing first drops last frame's triangles, so assigning a vertex array of a different
		// size does not clash with old indices.
		this.mesh.Clear();
		this.mesh.vertices = this.vPositions;
		this.mesh.colors32 = this.vColors;
		this.mesh.uv = this.vUVs;
		this.mesh.triangles = this.vIndices;

	}
	
	// Use this for initialization
	void Start () {
		
		if(objectA != null  && objectB != null)
		{
			if(beams == null || beams.Length < 1)
			{
				beams = new Beam[1];
			}
			
			beams[0].start = objectA.transform.position;
			beams[0].end = objectB.transform.position;
			
			beams[0].startColor = new Color32(255, 255, 255, 255);
			beams[0].endColor = new Color32(255, 255, 255, 255);
		}
		
		// Vertex positions are written as world coordinates, so placing the object at the origin
		// keeps the mesh over the beams.
		this.transform.position = new Vector3(0.0f, 0.0f, 0.0f);

		this.SetupMesh();

		this.meshRenderer.sortingLayerName = startingSortingLayerName;
	}

	// Called after all `Update` functions have been called.
	void LateUpdate () {
		// The arrays must match the beam count before UpdateMesh fills them. Running after Update
		// lets BeamAnimator's changes from the same frame show.
		ResizeBuffers();
		UpdateMesh();
	}
}
