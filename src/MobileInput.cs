/*
 * Turns vertical drags of the first touch into OnSwipe calls, 1 for upward and -1 for downward,
 * firing at most once until all fingers lift.
 */
using UnityEngine;

public class MobileInput : MonoBehaviour
{
    private Vector3 FirstTouch;
    /// <summary>
    /// Set on the frame a swipe fires; Update then returns early until touchCount reaches zero.
    /// </summary>
    private bool NeedToUp;
    private bool IsTouching;
    private float TouchTime;
    double offset = 100;
    public System.Action<int> OnSwipe;
    void Update()
    {
        if (Input.touchCount > 0)
        {
            if(NeedToUp)
            {
                return;
            }
            Vector3 touchPosition = Input.GetTouch(0).position;

            // The start point re-anchors every 0.25 s, so y 300 to 420 within one window gives 120
            // > 100 and fires 1.
            if(Time.time > TouchTime + 0.25f)
            {
                IsTouching = false;
            }
            if (!IsTouching)
            {
                IsTouching = true;
                FirstTouch = touchPosition;
                TouchTime = Time.time;
            }

            float difference = touchPosition.y - FirstTouch.y;
            if (Mathf.Abs(difference) > offset)
            {
                NeedToUp = true;
            }

            if (difference > offset)
            {
                OnSwipe?.Invoke(1);
            }
            else if(difference < -offset)
            {
                OnSwipe?.Invoke(-1);
            }
        }
        else
        {
            IsTouching = false;
            NeedToUp = false;
        }

    }
}
