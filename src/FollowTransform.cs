using UnityEngine;

/// <summary>
/// Keeps this object at the target's position, such as a smoke emitter on the driven tyre.
/// </summary>
public class FollowTransform : MonoBehaviour
{
    public Transform target;

    void LateUpdate()
    {
        if (target != null)
            transform.position = target.position;
    }
}
