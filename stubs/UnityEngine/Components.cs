// Stand-in for the engine's plain components: they keep state and render or play nothing. Animation
// plays a clip for its length over its speed in simulated time; Camera casts rays from the screen;
// Physics.Raycast tests active BoxColliders under a layer mask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		float startedAt = -1f;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }
		/// <summary>True from Play until Stop, or until the clip's length passes when it does not loop.</summary>
		public bool isPlaying => startedAt >= 0 && (loop || clip == null || Time.time - startedAt < clip.length);
		public readonly List<AudioClip> PlayedOneShots = new List<AudioClip>();
		public void Play() { startedAt = Time.time; time = 0; }
		/// <summary>
		/// The delay is ignored in this stub and the clip starts at once; Unity delays the start.
		/// </summary>
		public void Play(ulong delay) => Play();
		public void PlayOneShot(AudioClip c) => PlayedOneShots.Add(c);
		/// <summary>
		/// Only records the clip in this stub: volumeScale is ignored and isPlaying is unaffected.
		/// </summary>
		public void PlayOneShot(AudioClip c, float volumeScale) => PlayedOneShots.Add(c);
		public void Stop() { startedAt = -1f; }
		/// <summary>
		/// Works like Stop in this stub, so a later Play starts from 0; Unity keeps the position
		/// for UnPause.
		/// </summary>
		public void Pause() { startedAt = -1f; }
	}

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal string stateName;
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public bool IsName(string name) => stateName == name || (stateName != null && stateName.EndsWith("." + name));
	}

	/// <summary>Plain animator: records triggers; the current state is the last trigger set (or what the host's part sets).</summary>
	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public readonly List<string> Triggers = new List<string>();
		public string CurrentState { get; set; } = "";
		public float speed { get; set; } = 1f;
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public void SetTrigger(string name) { Triggers.Add(name); CurrentState = name; }
		/// <summary>
		/// Empty in this stub; Unity clears a trigger that is still pending.
		/// </summary>
		public void ResetTrigger(string name) { }
		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
		public void SetFloat(string name, float value) => parameters[name] = value;
		public void SetInteger(string name, int value) => parameters[name] = value;
		public void Play(string stateName) => CurrentState = stateName;
		/// <summary>
		/// The layer is ignored in this stub, length is always 1 and normalizedTime always 0; Unity
		/// reports the running state of that layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { stateName = CurrentState, length = 1f };
	}

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationClip : Object
	{
		public float length { get; set; } = EngineHost.AnimationClipLength;
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		internal bool playing;
		float from, startedAt;
		float spd = 1f;
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float length => clip?.length ?? EngineHost.AnimationClipLength;
		public WrapMode wrapMode { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; } = 1f;
		public float speed { get => spd; set { float t = time; spd = value; Restart(t); } }
		public float time
		{
			get
			{
				if (!playing) return from;
				float t = from + (Time.time - startedAt) * spd;
				return Looping ? t : Mathf.Clamp(t, 0, length);
			}
			set => Restart(value);
		}
		public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
		bool Looping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || (wrapMode == WrapMode.Default && clip != null && (clip.wrapMode == WrapMode.Loop || clip.wrapMode == WrapMode.PingPong));
		void Restart(float t) { from = t; startedAt = Time.time; }
		internal bool IsPlaying
		{
			get
			{
				if (!playing) return false;
				if (Looping) return true;
				float t = from + (Time.time - startedAt) * spd;
				return spd > 0 ? t < length : spd < 0 ? t > 0 : true;
			}
		}
		internal void Play()
		{
			float t = time;
			if (spd > 0 && t >= length) t = 0;
			if (spd < 0 && t <= 0) t = length;
			playing = true; enabled = true;
			Restart(t);
		}
		internal void Stop() { playing = false; enabled = false; from = 0; }
	}

	/// <summary>Legacy animation: Play makes a clip play for its length over its speed (a clip's default length is a setting).</summary>
	public class Animation : Behaviour, System.Collections.IEnumerable
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState s))
					states[name] = s = new AnimationState { name = name, clip = new AnimationClip { name = name } };
				return s;
			}
		}
		public void AddClip(AnimationClip c, string name) { this[name].clip = c; }
		public int GetClipCount() => states.Count;
		public bool isPlaying => states.Values.Any(s => s.IsPlaying);
		public bool IsPlaying(string name) => states.TryGetValue(name, out AnimationState s) && s.IsPlaying;
		public bool Play() => clip != null && Play(clip.name);
		public bool Play(PlayMode mode) => Play();
		public bool Play(string name) => Play(name, PlayMode.StopSameLayer);
		/// <summary>
		/// The mode is ignored in this stub: any other playing state is stopped, whatever its
		/// layer.
		/// </summary>
		public bool Play(string name, PlayMode mode)
		{
			foreach (AnimationState s in states.Values) if (s.name != name) s.Stop();
			AnimationState st = this[name];
			if (st.wrapMode == WrapMode.Default) st.wrapMode = wrapMode;
			st.Play();
			return true;
		}
		public void CrossFade(string name) => Play(name);
		/// <summary>
		/// No fade in this stub: the clip is played at once and fadeLength is ignored; Unity blends
		/// the clips over fadeLength.
		/// </summary>
		public void CrossFade(string name, float fadeLength) => Play(name);
		public void Stop() { foreach (AnimationState s in states.Values) s.Stop(); }
		public void Stop(string name) { if (states.TryGetValue(name, out AnimationState s)) s.Stop(); }
		public void Rewind(string name) => this[name].time = 0;
		public System.Collections.IEnumerator GetEnumerator() => states.Values.ToList().GetEnumerator();
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool isStopped => !isPlaying;
		public bool isPaused { get; private set; }
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public bool enableEmission { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float emissionRate { get; set; } = 10f;
		public int particleCount { get; private set; }
		public void Play() => Play(true);
		public void Play(bool withChildren) { isPlaying = true; isPaused = false; if (withChildren) foreach (var c in Children()) c.Play(false); }
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) { isPlaying = false; if (withChildren) foreach (var c in Children()) c.Stop(false); }
		public void Pause() { isPaused = true; isPlaying = false; }
		public void Clear() => particleCount = 0;
		public void Clear(bool withChildren) => particleCount = 0;
		public void Emit(int count) => particleCount += count;
		/// <summary>
		/// Empty in this stub; Unity advances the particles by t seconds.
		/// </summary>
		public void Simulate(float t) { }
		IEnumerable<ParticleSystem> Children() => gameObject.GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this);
	}

	public class ParticleEmitter : Component
	{
		public bool emit { get; set; } = true;
		public bool enabled { get; set; } = true;
		public float minEmission { get; set; }
		public float maxEmission { get; set; }
		public void ClearParticles() { }
		public void Emit() { }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Always a new shader in this stub, even for a name that is not defined; Unity gives null
		/// there.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source?.shader; color = source?.color ?? Color.white; mainTexture = source?.mainTexture; name = source?.name; }
		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public int renderQueue { get; set; }
		public void SetColor(string prop, Color c) { props[prop] = c; if (prop == "_Color") color = c; }
		public Color GetColor(string prop) => props.TryGetValue(prop, out object v) ? (Color)v : prop == "_Color" ? color : Color.white;
		public void SetFloat(string prop, float v) => props[prop] = v;
		public float GetFloat(string prop) => props.TryGetValue(prop, out object v) ? (float)v : 0f;
		public void SetTexture(string prop, Texture t) { props[prop] = t; if (prop == "_MainTex") mainTexture = t; }
		public Texture GetTexture(string prop) => props.TryGetValue(prop, out object v) ? (Texture)v : prop == "_MainTex" ? mainTexture : null;
	}

	public class Renderer : Component
	{
		Material mat;
		public bool enabled { get; set; } = true;
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		public Material sharedMaterial { get => mat; set => mat = value; }
		public Material material { get => mat ?? (mat = new Material((Shader)null) { name = "Default-Material" }); set => mat = value; }
		/// <summary>
		/// Holds a single material in this stub: the getter returns one slot and the setter keeps
		/// only the first.
		/// </summary>
		public Material[] materials { get => new[] { material }; set => mat = value.FirstOrDefault(); }
		public Material[] sharedMaterials { get => new[] { mat }; set => mat = value.FirstOrDefault(); }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class ParticleRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	public class LineRenderer : Renderer
	{
		public Vector3[] Positions = new Vector3[2];
		public float StartWidth = 1f, EndWidth = 1f;
		public Color StartColor = Color.white, EndColor = Color.white;
		public bool useWorldSpace { get; set; } = true;
		public void SetPosition(int index, Vector3 p) { if (index >= Positions.Length) Array.Resize(ref Positions, index + 1); Positions[index] = p; }
		public Vector3 GetPosition(int index) => Positions[index];
		public void SetVertexCount(int count) => Array.Resize(ref Positions, count);
		public int positionCount { get => Positions.Length; set => Array.Resize(ref Positions, value); }
		public void SetWidth(float start, float end) { StartWidth = start; EndWidth = end; }
		public void SetColors(Color start, Color end) { StartColor = start; EndColor = end; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; colors32 = new Color32[0]; }
		/// <summary>
		/// RecalculateBounds and RecalculateNormals are empty in this stub, so bounds and normals
		/// stay as set; Unity computes them from the vertices.
		/// </summary>
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
		public void MarkDynamic() { }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get => sharedMesh ?? (sharedMesh = new Mesh()); set => sharedMesh = value; }
	}

	public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
	public class Font : Object { }

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
		public Font font { get; set; }
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }
	}

	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
	public class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public float planeDistance { get; set; } = 100f;
	}

	public class Camera : Behaviour
	{
		public static Camera main => EngineHost.SceneObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
			.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
		/// <summary>
		/// Always the main camera in this stub; Unity gives the camera that is rendering at that
		/// moment.
		/// </summary>
		public static Camera current => main;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public float aspect => (float)pixelWidth / pixelHeight;
		public int pixelWidth => Math.Max(1, (int)(Screen.width * rect.width));
		public int pixelHeight => Math.Max(1, (int)(Screen.height * rect.height));

		public Ray ScreenPointToRay(Vector3 p)
		{
			float nx = 2f * p.x / pixelWidth - 1f, ny = 2f * p.y / pixelHeight - 1f;
			Transform t = transform;
			if (orthographic)
				return new Ray(t.position + t.rotation * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0), t.forward);
			float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Ray(t.position, t.rotation * new Vector3(nx * tan * aspect, ny * tan, 1f));
		}
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Ray r = ScreenPointToRay(p);
			if (orthographic) return r.origin + r.direction * p.z;
			float along = Vector3.Dot(r.direction, transform.forward);
			return r.origin + r.direction * (along != 0 ? p.z / along : p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			if (orthographic)
				return new Vector3((local.x / (orthographicSize * aspect) + 1f) * 0.5f * pixelWidth, (local.y / orthographicSize + 1f) * 0.5f * pixelHeight, local.z);
			float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float z = local.z == 0 ? 1e-6f : local.z;
			return new Vector3((local.x / (z * tan * aspect) + 1f) * 0.5f * pixelWidth, (local.y / (z * tan) + 1f) * 0.5f * pixelHeight, local.z);
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		/// <summary>
		/// False in this stub for every collider except BoxCollider, so sphere and mesh colliders
		/// are never hit; Unity tests their shapes.
		/// </summary>
		internal virtual bool Raycast(Ray ray, float max, out RaycastHit hit) { hit = default; return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override bool Raycast(Ray ray, float max, out RaycastHit hit)
		{
			hit = default;
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin) - center;
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - center - o;
			Vector3 half = size * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < -half[i] || o[i] > half[i]) return false; continue; }
				float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			if (tmax < Math.Max(tmin, 0)) return false;
			float along = tmin >= 0 ? tmin : tmax;
			Vector3 point = ray.origin + ray.direction * along;
			float dist = (point - ray.origin).magnitude;
			if (dist > max) return false;
			// Normal is never set in this stub and stays zero; Unity gives the surface normal of
			// the hit.
			hit = new RaycastHit { point = point, distance = dist, collider = this };
			return true;
		}
	}
	public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; }
	public class MeshCollider : Collider { }

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
	}
	public class BoxCollider2D : Collider2D { public Vector2 size { get; set; } = Vector2.one; }
	public class CircleCollider2D : Collider2D { public float radius { get; set; } = 0.5f; }
	public class Rigidbody2D : Component { public bool isKinematic { get; set; } public Vector2 velocity { get; set; } public float gravityScale { get; set; } = 1f; }
	public class Rigidbody : Component { public bool isKinematic { get; set; } public bool useGravity { get; set; } = true; public Vector3 velocity { get; set; } }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider?.transform;
		public Rigidbody rigidbody => collider?.GetComponent<Rigidbody>();
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = -1;
		public static bool Raycast(Ray ray) => Raycast(ray, out _, Mathf.Infinity, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray, out _, maxDistance, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray, out _, maxDistance, layerMask);
		public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, Mathf.Infinity, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) => Raycast(new Ray(origin, direction), out hit, maxDistance, DefaultRaycastLayers);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
		/// <summary>The nearest hit among active, enabled BoxColliders whose layer is in the mask.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = default;
			bool any = false;
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Collider c in go.GetComponents<Collider>())
					if (c.enabled && c.Raycast(ray, maxDistance, out RaycastHit h) && (!any || h.distance < hit.distance)) { hit = h; any = true; }
			}
			return any;
		}
	}
}
