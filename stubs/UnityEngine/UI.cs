// Stand-in for the engine's UI and event system (namespaces UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems): plain components that keep state; a Toggle's isOn calls onValueChanged
// and ExecuteEvents.Execute with pointerClickHandler clicks a Button's onClick. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) => listeners.Add(call);
		public void RemoveListener(UnityAction call) => listeners.Remove(call);
		public void RemoveAllListeners() => listeners.Clear();
		public int ListenerCount => listeners.Count;
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => listeners.Add(call);
		public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
		public void RemoveAllListeners() => listeners.Clear();
		public void Invoke(T0 arg) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg); }
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		static EventSystem explicitCurrent;
		/// <summary>The scene's event system; null when the scene has none.</summary>
		public static EventSystem current
		{
			get => explicitCurrent != null ? explicitCurrent : FindObjectOfType<EventSystem>();
			set => explicitCurrent = value;
		}
		public GameObject currentSelectedGameObject { get; private set; }
		/// <summary>
		/// This only stores the object in this stub, unlike Unity, which also sends deselect and
		/// select events to the old and new objects.
		/// </summary>
		public void SetSelectedGameObject(GameObject go) => currentSelectedGameObject = go;
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
		public bool used { get; private set; }
		public void Use() => used = true;
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public int clickCount { get; set; } = 1;
		public float clickTime { get; set; }
		public int pointerId { get; set; }
		public InputButton button { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public GameObject pointerEnter { get; set; }
		public bool dragging { get; set; }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
		public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick(d as PointerEventData);
		public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown(d as PointerEventData);
		public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, d) => h.OnPointerUp(d as PointerEventData);
		public static EventFunction<IBeginDragHandler> beginDragHandler => (h, d) => h.OnBeginDrag(d as PointerEventData);
		public static EventFunction<IDragHandler> dragHandler => (h, d) => h.OnDrag(d as PointerEventData);
		public static EventFunction<IEndDragHandler> endDragHandler => (h, d) => h.OnEndDrag(d as PointerEventData);

		/// <summary>Calls the handler on every active, enabled component of the target that implements it.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy) return false;
			var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
			foreach (T h in handlers)
			{
				try { functor(h, eventData); }
				catch (Exception ex) { EngineHost.Report(ex); }
			}
			return handlers.Count > 0;
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public Material material { get; set; }
		public RectTransform rectTransform => transform as RectTransform;
		/// <summary>
		/// This stays empty for Image too in this stub, unlike Unity, where an Image resizes its
		/// RectTransform to its sprite's pixel size.
		/// </summary>
		public void SetNativeSize() { }
		/// <summary>
		/// The alpha is written into color at once in this stub, unlike Unity, which fades the
		/// canvas renderer's alpha over the duration and leaves color as it is.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => color = new Color(color.r, color.g, color.b, alpha);
		public void SetAllDirty() { }
	}
	public class MaskableGraphic : Graphic { }

	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool resizeTextForBestFit { get; set; }
		public bool supportRichText { get; set; } = true;
		public float lineSpacing { get; set; } = 1f;
		/// <summary>
		/// These sizes are estimates, unlike Unity, which measures the font. For example, fontSize
		/// 14 with text "ab\ncd" gives a height of 14 * 1 * 2 = 28 and a width of 14 * 0.5 * 5 =
		/// 35.
		/// </summary>
		public float preferredHeight => fontSize * lineSpacing * (1 + (text ?? "").Count(c => c == '\n'));
		public float preferredWidth => fontSize * 0.5f * (text ?? "").Length;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
		public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
		public Sprite sprite { get; set; }
		/// <summary>
		/// Setting overrideSprite replaces sprite in this stub, unlike Unity, which keeps the
		/// override separate and falls back to sprite when it is null.
		/// </summary>
		public Sprite overrideSprite { get => sprite; set => sprite = value; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		public float fillAmount { get; set; } = 1f;
		public bool preserveAspect { get; set; }
		public Texture mainTexture => sprite?.texture;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
		public Texture mainTexture => texture;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public Graphic targetGraphic { get; set; }
		public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		/// <summary>
		/// The pointer button is not checked in this stub, unlike Unity, where only a left click
		/// counts (the same holds for Toggle).
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
	}

	public class ToggleGroup : UIBehaviour
	{
		/// <summary>
		/// allowSwitchOff is never read in this stub, unlike Unity, where a false value keeps one
		/// toggle of the group on.
		/// </summary>
		public bool allowSwitchOff { get; set; }
		internal readonly List<Toggle> toggles = new List<Toggle>();
		public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
		public void SetAllTogglesOff() { foreach (Toggle t in toggles.ToArray()) t.isOn = false; }
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		bool on;
		ToggleGroup grp;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public Graphic graphic { get; set; }
		public ToggleGroup group
		{
			get => grp;
			set { grp?.toggles.Remove(this); grp = value; grp?.toggles.Add(this); }
		}
		/// <summary>Setting a new value calls onValueChanged, and switches off the others of its group.</summary>
		public bool isOn
		{
			get => on;
			set
			{
				if (on == value) return;
				on = value;
				if (value && grp != null) foreach (Toggle t in grp.toggles.ToArray()) if (t != this) t.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
		public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) isOn = !isOn; }
	}

	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
		public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
		Vector2 normalized;
		public RectTransform content { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public bool inertia { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public float scrollSensitivity { get; set; } = 1f;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public Vector2 velocity { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		/// <summary>
		/// Setting this only stores the value and raises onValueChanged in this stub, unlike Unity,
		/// which moves the content to the matching scroll position.
		/// </summary>
		public Vector2 normalizedPosition { get => normalized; set { normalized = value; onValueChanged.Invoke(value); } }
		public float horizontalNormalizedPosition { get => normalized.x; set => normalizedPosition = new Vector2(value, normalized.y); }
		public float verticalNormalizedPosition { get => normalized.y; set => normalizedPosition = new Vector2(normalized.x, value); }
		public void StopMovement() => velocity = Vector2.zero;
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (content != null) content.anchoredPosition += new Vector2(horizontal ? eventData.delta.x : 0, vertical ? eventData.delta.y : 0);
		}
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}

	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1;
		public float minHeight { get; set; } = -1;
		public float preferredWidth { get; set; } = -1;
		public float preferredHeight { get; set; } = -1;
		public float flexibleWidth { get; set; } = -1;
		public float flexibleHeight { get; set; } = -1;
	}

	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }
	}
	public class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
	}
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class GridLayoutGroup : LayoutGroup { public Vector2 cellSize { get; set; } = new Vector2(100, 100); public Vector2 spacing { get; set; } }
	public class ContentSizeFitter : UIBehaviour { }
	public class Mask : UIBehaviour { }
	public class CanvasScaler : UIBehaviour { }
	public class GraphicRaycaster : UIBehaviour { }
}
