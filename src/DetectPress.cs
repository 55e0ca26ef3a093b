/*
 * Relays Unity pointer down and up events on this object to subscribers, passing its own
 * GameObject so one handler can serve many elements.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DetectPress : MonoBehaviour , IPointerDownHandler, IPointerUpHandler {

    public delegate void OnUIElementDownEvent(GameObject go);
    public delegate void OnUIElementUpEvent(GameObject go);

    public event OnUIElementDownEvent OnUIElementDown;
    public event OnUIElementUpEvent OnUIElementUp;

    public void OnPointerDown(PointerEventData eventData)
    {
        // With no subscribers the event is null, so this check avoids a NullReferenceException.
        if (OnUIElementDown != null)
        {
            OnUIElementDown(gameObject);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (OnUIElementUp != null)
        {
            OnUIElementUp(gameObject);
        }
    }
}
