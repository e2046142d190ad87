/*
 * Fires onPosChange once when a mouse press-and-release ends with this transform more than Offset
 * world units from where it was at press, then disables itself so later drags do nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnPositionChange : MonoBehaviour
{
    public float Offset = 1f;
    public UnityEvent onPosChange;

    Vector3 position;
    bool IsTouched;

    void Update()
    {
        if (!IsTouched)
        {
            if (Input.GetMouseButtonDown(0))
            {
                position = transform.position;
                IsTouched = true;
            }
        }
        else if (!Input.GetMouseButton(0))
        {
            // For example, with Offset 1 a move of 1.5 fires the event, while a move of 0.8 only
            // resets IsTouched for the next press.
            if (Vector3.Distance(position, transform.position) > Offset)
            {
                if (onPosChange != null)
                    onPosChange.Invoke();
                enabled = false;
            }
            IsTouched = false;
        }
    }
}
