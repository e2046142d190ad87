/*
 * Forwards the event system's begin-drag and end-drag callbacks on this object to UnityEvents
 * assigned in the inspector, so other components can react to drags without implementing the
 * handler interfaces.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;


public class DragListener : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public UnityEvent OnDragBegin;
    public UnityEvent OnDragEnd;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (OnDragBegin != null)
        {
            OnDragBegin.Invoke();
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (OnDragEnd != null)
        {
            OnDragEnd.Invoke();
        }
    }
}
