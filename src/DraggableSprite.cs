/*
 * Moves this object with a one-finger drag: when the first touch moves and a camera ray hits an
 * object with this object's name, the object shifts by the touch delta times speed, inverted on
 * both axes.
 */
#pragma warning disable 114

using UnityEngine;

public class DraggableSprite : MonoBehaviour
{

    public float speed = 0.1f;

    void Update()
    {
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
	            RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
	            {
	                if (hit.transform.name == transform.name)
	                {
                        Vector2 deltaPos = Input.GetTouch(0).deltaPosition;
                        transform.Translate(-deltaPos.x * speed, -deltaPos.y * speed, 0);
	                }
	            }
	  	    }
        }
    }


}
