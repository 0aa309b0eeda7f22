/*
 * Runs a horizontal comic reader. Each frame it sizes the panels to the reader's width, and after
 * a drag it eases the content to a panel boundary one step in the drag direction. A double tap
 * toggles a 2x zoom that suspends the layout group and scroll view; while zoomed, drags pan the
 * reader inside clamped bounds instead of scrolling.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class SnapDrag : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public ScrollRect contentScroll;
    public RectTransform comicPanels;

    public bool doneDragging;
	private float currentPosition;
	private float endPosition;
	private float panelSize;
    private int currentPanel = -1;

	private float startLerpPosition;
	private float endLerpPosition;
	private float lerpTimer;

    public bool zoomed = false;

    public HorizontalLayoutGroup panelGroup;

    private Vector3 startZoomOffset;
    private Vector3 startPosition;

    public RectTransform comicReader;
    public LayoutElement[] comicLayouts;

    public GameObject backgroundPanel;

    private float lerpTime = 0.5f;

    private float panelWidth;
    private float panelHeight = 768;

    public bool readyForZoom;

    public GameObject comicSwipe;

    void Start()
    {
        
    }

    void Update()
    {
        GetComponent<RectTransform>().sizeDelta = new Vector2(comicReader.sizeDelta.x, GetComponent<RectTransform>().sizeDelta.y);
        // panelSize is the negated reader width because scrolling left makes the content's x
        // negative, so panel n sits at n * panelSize. The content is the reader width times
        // (panels + 1): 3 panels at 1024 wide give 4096.
        panelSize = -comicReader.sizeDelta.x;
        panelWidth = -panelSize;
        comicPanels.sizeDelta = new Vector2(panelSize * (-comicLayouts.Length - 1), comicPanels.sizeDelta.y);
        contentScroll.inertia = false;

        foreach(LayoutElement l in comicLayouts)
        {
            l.preferredWidth = comicReader.sizeDelta.x; 
        }

        // currentPanel starts at -1, so the swipe hint hides once a drag has chosen a panel.
        if (currentPanel > -1)
        {
            comicSwipe.SetActive(false);
        }

		// Snap started by OnEndDrag: x eases from startLerpPosition to endLerpPosition over 0.5
		// seconds while y is kept.
		if(doneDragging)
		{	
			if (lerpTimer < lerpTime)
			{
				lerpTimer += Time.deltaTime; 
				comicPanels.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(Mathf.Lerp(startLerpPosition, endLerpPosition, lerpTimer / lerpTime), comicPanels.GetComponent<RectTransform>().anchoredPosition3D.y, 0);
			}
			else
			{
				doneDragging = false;
				lerpTimer = 0;
			}
		}
    }

    public void OnBeginDrag(PointerEventData data)
    {
        if (zoomed)
        {
            Debug.Log("Doesn't matter...");
            // Offset between the reader's position and the pointer, which OnDrag adds back while
            // panning.
            startZoomOffset = new Vector3(gameObject.GetComponent<RectTransform>().anchoredPosition3D.x - Input.mousePosition.x, gameObject.GetComponent<RectTransform>().anchoredPosition3D.y - Input.mousePosition.y, 0);
        }
        else
        {
            // While a snap is still running, the drag keeps the earlier starting x.
            if (!doneDragging)
            {
                currentPosition = comicPanels.GetComponent<RectTransform>().anchoredPosition3D.x;
            }
        }
    }

    /// <summary>
    /// Min bounds are inclusive and max bounds exclusive; the Vector3 overloads ignore z.
    /// </summary>
    public static bool IsInside2D(Vector2 point, Vector2 min_inclusive, Vector2 max_exclusive)
    {
        return ((point.x - min_inclusive.x) >= 0)
               && ((point.y - min_inclusive.y) >= 0)
               && ((point.x - max_exclusive.x) < 0)
               && ((point.y - max_exclusive.y) < 0);
    }

    public static bool IsInside2D(Vector2 point, Vector2 max_exclusive)
    {
        return ((point.x - max_exclusive.x) < 0)
               && ((point.y - max_exclusive.y) < 0);
    }

    public static bool IsInside2D(Vector3 point, Vector3 min_inclusive, Vector3 max_exclusive)
    {
        return ((point.x - min_inclusive.x) >= 0)
               && ((point.y - min_inclusive.y) >= 0)
               && ((point.x - max_exclusive.x) < 0)
               && ((point.y - max_exclusive.y) < 0);
    }

    public static bool IsInside2D(Vector3 point, Vector3 max_exclusive)
    {
        return ((point.x - max_exclusive.x) < 0)
               && ((point.y - max_exclusive.y) < 0);
    }

    public static Vector3 Clamp(Vector3 point, Vector3 min, Vector3 max)
    {
        // Clamps each component separately; with the bounds used in this class, z is forced to 0.
        return Vector3.Max(Vector3.Min(point, max), min);
    }

    public void OnDrag(PointerEventData data)
    {
        if (zoomed)
        {
            gameObject.GetComponent<RectTransform>().anchoredPosition3D = Clamp(Input.mousePosition + startZoomOffset, new Vector3(-panelWidth, -768), new Vector3(0, panelHeight));

            // Recomputed from the clamped position, so any overshoot past an edge is dropped and
            // moving back responds at once.
            startZoomOffset = gameObject.GetComponent<RectTransform>().anchoredPosition3D - Input.mousePosition;
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (!zoomed)
        {
            doneDragging = true;
            endPosition = comicPanels.GetComponent<RectTransform>().anchoredPosition3D.x;

            if (endPosition > currentPosition)
            {
                // Both values are negative, so the quotient is a positive panel index truncated
                // toward zero. With panelSize -1024, dragging from -2048 to -1800 gives 1.76, so
                // the target is panel 1 at -1024.
                currentPanel = (int)(endPosition / panelSize);
                // A rightward drag always lands on a comic panel, so the background shows again.
                backgroundPanel.SetActive(true);
                endLerpPosition = currentPanel * panelSize;
            }
            else if (endPosition < currentPosition)
            {
                currentPanel = (int)(endPosition / panelSize);

                if (currentPanel >= comicLayouts.Length - 1)
                {
                    backgroundPanel.SetActive(false);
                }
                else
                {
                    backgroundPanel.SetActive(true);
                }
                // A leftward drag snaps one index on: from -1024 to -1300 gives index 1, so the
                // target is 2 * -1024 = -2048. Reaching the last comic index sends the target to
                // the extra slot past the panels, where the background is hidden.
                endLerpPosition = (currentPanel + 1) * panelSize;
            }

            // A drag that ends where it began leaves endLerpPosition at its previous target, so
            // the content eases back there.
            startLerpPosition = comicPanels.transform.localPosition.x;
        }
    }

    /// <summary>
    /// Needs at least two taps and readyForZoom. Zooming in disables the layout group and scroll
    /// view so they do not reposition the scaled reader; zooming out restores them, the scale and
    /// the saved position.
    /// </summary>
    void OnTap(TapGesture gesture)
    {
        if (gesture.Taps >= 2 && readyForZoom)
        {
            zoomed = !zoomed;

            if (zoomed)
            {
                panelGroup.enabled = false;
                contentScroll.enabled = false;

                startPosition = gameObject.GetComponent<RectTransform>().anchoredPosition3D;

                Vector3 temporaryOffset = Input.mousePosition - gameObject.GetComponent<RectTransform>().anchoredPosition3D;
                // Offsets the reader by twice the pointer's distance from it, plus half a panel
                // width. At position (0, 0), pointer (300, 200) and panelWidth 1024, the result is
                // (-88, -400), which the clamp below leaves unchanged.
                gameObject.GetComponent<RectTransform>().anchoredPosition3D = gameObject.GetComponent<RectTransform>().anchoredPosition3D - (temporaryOffset * 2) + new Vector3(panelWidth * 0.5f, 0);
                transform.localScale = new Vector3(2, 2, 1);

                gameObject.GetComponent<RectTransform>().anchoredPosition3D = Clamp(gameObject.GetComponent<RectTransform>().anchoredPosition3D, new Vector3(-panelWidth, -768), new Vector3(0, panelHeight));
            }
            else
            {
                panelGroup.enabled = true;
                contentScroll.enabled = true;

                transform.localScale = new Vector3(1, 1, 1);
                gameObject.GetComponent<RectTransform>().anchoredPosition3D = startPosition;
            }
        }
    }
}
