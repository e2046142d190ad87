using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar that shows fillAmount, from 0 to 1, on its Image.
/// </summary>
public class Filler : MonoBehaviour
{
    public float fillAmount
    {
        get { return GetComponent<Image>().fillAmount; }
        set { GetComponent<Image>().fillAmount = Mathf.Clamp01(value); }
    }
}
