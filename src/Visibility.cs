using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Shows or hides its panel. onOpening runs each time the panel opens.
/// </summary>
public class Visibility : MonoBehaviour
{
    public UnityEvent onOpening = new UnityEvent();

    public bool activeSelf { get { return gameObject.activeSelf; } }

    public void Open(bool value)
    {
        gameObject.SetActive(value);
        if (value)
            onOpening.Invoke();
    }

    public void Close()
    {
        Open(false);
    }
}
