/*
 * Lets a panel be double-tapped to zoom to twice its size and, while zoomed, be dragged with the
 * pointer. Zooming disables the horizontal layout group so it stops positioning the panel.
 * Unzooming re-enables the group and restores unit scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ComicZoom : MonoBehaviour, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public Vector3 startingPostion;
    public GameObject objectBeingDragged;
    public HorizontalLayoutGroup panelGroup;
    public bool zoomed;

    public void OnDrag(PointerEventData eventData)
    {
        if (objectBeingDragged == this.gameObject && zoomed)
        {
            // The new position is the drag's starting position plus the pointer's offset from the
            // press point, so the panel follows the pointer without jumping.
            this.gameObject.transform.position = startingPostion + (Vector3)(eventData.position - eventData.pressPosition);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (objectBeingDragged == null && zoomed)
        {
            objectBeingDragged = this.gameObject;
            startingPostion = this.gameObject.transform.position;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        objectBeingDragged = null;
    }

    void OnTap(TapGesture gesture)
    {
        Debug.Log("Huh?");
        if (gesture.Taps >= 2)
        {
            Debug.Log("This isn't firing?");
            zoomed = !zoomed;
            if (zoomed)
            {
                panelGroup.enabled = false;
                this.transform.localScale = new Vector3(2.0f, 2.0f, 1f);
            }
            else
            {
                panelGroup.enabled = true;
                this.transform.localScale = new Vector3(1.0f, 1.0f, 1f);
            }
        }
    }
}
