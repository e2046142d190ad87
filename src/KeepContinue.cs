using UnityEngine;

/// <summary>
/// While enabled, keeps a finished car rolling on past the line at its last speed.
/// </summary>
public class KeepContinue : MonoBehaviour
{
    void Update()
    {
        transform.localPosition += Vector3.right * (GetComponent<GameCar>().speed / 3.6f * Time.deltaTime);
    }
}
