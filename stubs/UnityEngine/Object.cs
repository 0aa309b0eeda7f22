// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and
// the attributes the scripts carry. Lifecycle messages are delivered by EngineHost (EngineHost.cs) in
// the engine's documented order; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		internal int instanceId = nextId++;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get => objectName; set => objectName = value; }
		public int GetInstanceID() => instanceId;
		public HideFlags hideFlags { get; set; }
		internal Object Copy() { var o = (Object)MemberwiseClone(); o.instanceId = nextId++; return o; }
		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static implicit operator bool(Object o) => !Dead(o);
		public static bool operator ==(Object a, Object b) => Dead(a) && Dead(b) || !Dead(a) && !Dead(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
		public override int GetHashCode() => instanceId;

		public static Object Instantiate(Object original) => EngineHost.Clone(original, null, false, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineHost.Clone(original, null, false, position, rotation);
		public static Object Instantiate(Object original, Transform parent) => EngineHost.Clone(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => EngineHost.Clone(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)EngineHost.Clone(original, null, false, position, rotation);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)EngineHost.Clone(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)EngineHost.Clone(original, parent, worldPositionStays, null, null);

		public static void Destroy(Object obj) => EngineHost.ScheduleDestroy(obj, 0f);
		public static void Destroy(Object obj, float t) => EngineHost.ScheduleDestroy(obj, t);
		public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
		/// <summary>
		/// allowDestroyingAssets is ignored and every object goes to DestroyNow alike. Unity
		/// refuses to destroy an asset unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineHost.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// A child object marks its root as kept. Unity honours DontDestroyOnLoad only for root
			// GameObjects and logs a warning for a child.
			if (go != null) go.transform.root.gameObject.keptOnLoad = true;
		}
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class Component : Object
	{
		internal GameObject owner;
		public GameObject gameObject => owner;
		public Transform transform => owner?.transform;
		public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
		public string tag { get => owner.tag; set => owner.tag = value; }
		/// <summary>
		/// Any string is compared here, while Unity logs an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string t) => owner.tag == t;
		public T GetComponent<T>() => owner.GetComponent<T>();
		public Component GetComponent(Type type) => owner.GetComponent(type);
		public Component GetComponent(string type) => owner.GetComponent(type);
		public T[] GetComponents<T>() => owner.GetComponents<T>();
		public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
		public void SendMessage(string methodName) => owner.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);
		public Renderer renderer => owner.renderer;
		public ParticleSystem particleSystem => owner.particleSystem;
		public Camera camera => owner.GetComponent<Camera>();
		public AudioSource audio => owner.GetComponent<AudioSource>();
		public Animation animation => owner.GetComponent<Animation>();
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value) return;
				bool wasLive = IsLive();
				isEnabled = value;
				if (this is MonoBehaviour mb && mb.awoken && owner != null && EngineHost.IsLive(owner))
				{
					if (!wasLive && value) EngineHost.Send(mb, "OnEnable");
					else if (wasLive && !value) EngineHost.Send(mb, "OnDisable");
				}
			}
		}
		internal bool IsLive() => isEnabled && owner != null && EngineHost.IsLive(owner);
		public bool isActiveAndEnabled => IsLive();
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		public bool useGUILayout { get; set; } = true;

		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = EngineHost.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, value == null ? Array.Empty<object>() : new[] { value });
			return EngineHost.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(IEnumerator routine) => EngineHost.StopCoroutines(this, c => c.routine == routine || c.Contains(routine));
		public void StopCoroutine(Coroutine routine) => EngineHost.StopCoroutines(this, c => c == routine);
		public void StopCoroutine(string methodName) => EngineHost.StopCoroutines(this, c => c.methodName == methodName);
		public void StopAllCoroutines() => EngineHost.StopCoroutines(this, c => true);
		public void Invoke(string methodName, float time) => StartCoroutine(EngineHost.InvokeLater(this, methodName, time, -1));
		public void InvokeRepeating(string methodName, float time, float repeatRate) => StartCoroutine(EngineHost.InvokeLater(this, methodName, time, repeatRate));
		public void CancelInvoke() => EngineHost.StopCoroutines(this, c => c.methodName == "\0invoke");
		public static void print(object message) => Debug.Log(message);
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool inScene = true;
		internal bool keptOnLoad;
		Transform tr;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] types) : this(name, false)
		{
			foreach (Type t in types) AddComponent(t);
		}
		internal GameObject(string name, bool rect)
		{
			this.name = name;
			tr = rect ? new RectTransform() : new Transform();
			tr.owner = this;
			components.Add(tr);
			inScene = !EngineHost.BuildingPrefab;
			EngineHost.Register(this);
		}

		public Transform transform => tr;
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted here, while Unity throws when a tag that is not defined is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31 and reports an error for
		/// others.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf => activeSelfFlag;
		public bool activeInHierarchy => !destroyed && activeSelfFlag && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
		public bool isStatic { get; set; }
		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			EngineHost.Change(this, () => activeSelfFlag = value);
		}

		internal void ReplaceTransform(Transform t) { components.Remove(tr); tr = t; t.owner = this; components.Insert(0, t); }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) || type.IsSubclassOf(typeof(Transform)))
			{
				if (!(tr is RectTransform) && type == typeof(RectTransform)) EngineHost.SwapToRect(this);
				return tr;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			// DisallowMultipleComponent is not checked, so a second instance of such a type is
			// added, while Unity refuses it.
			var c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			if (c is MonoBehaviour mb && EngineHost.IsLive(this)) EngineHost.AwakeAndEnable(mb);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t && !c.destroyed) return t;
			return default;
		}
		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list, true);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> list, bool self)
		{
			if (!self && !includeInactive && !go.activeInHierarchy) return;
			list.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, list, false);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = tr; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
				foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
					received |= EngineHost.SendWithValue(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// Each object is sent the message with DontRequireReceiver, and each child repeats
			// that, so RequireReceiver never logs here. Unity logs an error when nothing in the
			// hierarchy receives the message.
			SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in tr.children.ToArray()) child.gameObject.BroadcastMessage(methodName, value, options);
		}

		// The engine's old shortcut properties.
		public Renderer renderer => GetComponent<Renderer>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
		public Camera camera => GetComponent<Camera>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Animation animation => GetComponent<Animation>();
		public Collider collider => GetComponent<Collider>();

		// Active scene objects only, by name or by a path of names.
		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject root in EngineHost.SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
				{
					Transform t = root.transform;
					for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return EngineHost.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		/// <summary>
		/// An undefined tag gives null in this stub, while Unity throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => EngineHost.SceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
		public static GameObject[] FindGameObjectsWithTag(string tag) => EngineHost.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
	public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	/// <summary>
	/// These attribute constructors drop their arguments. Unity's attributes keep the header,
	/// tooltip, height and range values in public fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	// Coroutine plumbing: what a coroutine may yield.
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal int resumeFrame;
		internal bool endOfFrame, fixedStep, done;
		internal bool Contains(IEnumerator e) => stack.Contains(e);
	}
}
