/*
 * Lets a UI prop be dragged, pinched to scale, twisted to rotate and clicked to select, with
 * PropManager holding the shared state. objectBeingDragged works as a lock so only one prop moves
 * at a time, and selectedObject records the last clicked prop. The drag and click callbacks
 * implement Unity EventSystem interfaces. OnPinch, OnTwist and OnTap take PinchGesture,
 * TwistGesture and TapGesture objects and are not called from within this class.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragHandler : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    #region IPointerClickHandler, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler implementation
    
    
    /// <summary>
    /// Recorded when this prop claims the drag; this class does not read it back.
    /// </summary>
    public Vector3 startingPostion;
    private bool pinching = false;
    private bool twisting = false;
    /// <summary>
    /// Scale change per centimetre of pinch delta; for example, a 5 cm spread adds 0.1 to x and y.
    /// </summary>
    public float pinchScaleFactor = 0.02f;
    
    public PropManager propManager;


    /// <summary>
    /// The position comes from Input.mousePosition, not eventData. It only moves while the pointer
    /// is strictly inside the screen, so the prop stays at its last in-bounds spot, and z is kept.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (propManager.objectBeingDragged == gameObject)
        {
            if (Input.mousePosition.x > 0)
            {
                if (Input.mousePosition.x < Screen.width)
                {
                    if (Input.mousePosition.y > 0)
                    {
                        if (Input.mousePosition.y < Screen.height)
                        {
                            this.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, this.transform.position.z);
                        }
                    }
                }
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The first prop to start dragging claims the lock. Another prop's begin-drag is ignored
        // while the lock is held, so its OnDrag does nothing.
        if (propManager.objectBeingDragged == null)
        {
            propManager.objectBeingDragged = this.gameObject;
            startingPostion = this.gameObject.transform.position;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (propManager.objectBeingDragged == gameObject)
        {
            // Only the prop holding the lock releases it.
            propManager.objectBeingDragged = null;
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("This is firing");
        propManager.selectedObject = this.gameObject;
    }
    
    private void OnPinch(PinchGesture gesture)
    {
        // Scales whichever object is being dragged, which may be a different prop from this one.
        if (propManager.objectBeingDragged != null)
        {
            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
                pinching = true;
            }
            else if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                if (pinching)
                {
                    // Each axis is clamped to 0.5–3, and z is fixed at 1. For example, x at 2.95
                    // plus 0.1 comes out as 3.
                    propManager.objectBeingDragged.transform.localScale = new Vector3(Mathf.Clamp(propManager.objectBeingDragged.transform.localScale.x + gesture.Delta.Centimeters() * pinchScaleFactor, 0.5f, 3f), Mathf.Clamp(propManager.objectBeingDragged.transform.localScale.y + gesture.Delta.Centimeters() * pinchScaleFactor, 0.5f, 3f), 1f);
                }

            }
            else
            {
                // Any phase other than Started or Updated ends the pinch.
                if (pinching)
                {
                    pinching = false;

                }
            }
        }

    }

    private void OnTwist(TwistGesture gesture)
    {
        if (propManager.objectBeingDragged != null)
        {

            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
                twisting = true;
            }
            else if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                if (twisting)
                {
                    // Rotates about z by the gesture's DeltaRotation, in degrees as
                    // Transform.Rotate takes them.
                    propManager.objectBeingDragged.transform.Rotate(0, 0, gesture.DeltaRotation);
                }
            }
            else
            {
                if (twisting)
                {
                    twisting = false;
                }
            }
        }
    }

    private void OnTap(TapGesture gesture)
    {
        // A double or longer tap moves the selected prop to the last sibling position, so it draws
        // above its siblings in the UI.
        if (gesture.Taps >= 2)
        {
            Debug.Log("This isn't firing?");
            propManager.selectedObject.transform.SetAsLastSibling();
        }
    }
    #endregion

}
