/*
 * While enabled, keeps only those children of content active whose corners touch the screen,
 * re-checking roughly every frame. Start turns off the grid layout and size fitter, so hiding
 * children cannot shift the positions of the rest.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIContentHide : MonoBehaviour
{
    Coroutine coroutine;

     [SerializeField]
    private RectTransform content;

    private void Start()
    {
        GetComponent<GridLayoutGroup>().enabled = false;
        GetComponent<ContentSizeFitter>().enabled = false;
    }

    private void OnEnable()
    {
        // Restarted on each enable and stopped on disable, so only one check loop runs at a time.
        coroutine = StartCoroutine(HideOffScreen());
    }
    private void OnDisable()
    {
        if(coroutine != null)
        {
            StopCoroutine(coroutine);
        }
    }

    IEnumerator HideOffScreen()
    {
        yield return new WaitForSeconds(Time.deltaTime * 5);
        while (true)
        {
            var canvasRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
            foreach (RectTransform t in content)
            {
                // Corners are world positions compared with a pixel rectangle, which agree on a
                // Screen Space - Overlay canvas.
                t.gameObject.SetActive(t.IsVisibleFrom(ref canvasRect));
            }
            yield return new WaitForSeconds(Time.deltaTime);
        }
    }
}
public static class RendererExtensions
{
    /// <summary>
    /// Rect.Contains uses only x and y of each corner, so z does not matter.
    /// </summary>
    private static int CountCornersVisibleFrom(this RectTransform rectTransform, ref Rect screenBounds)
    {
        Vector3[] objectCorners = new Vector3[4];
        rectTransform.GetWorldCorners(objectCorners);

        int visibleCorners = 0;
        for (var i = 0; i < objectCorners.Length; i++) // For each corner in rectTransform
        {
            if (screenBounds.Contains(objectCorners[i])) // If the corner is inside the screen
            {
                visibleCorners++;
            }
        }
        return visibleCorners;
    }

    public static bool IsFullyVisibleFrom(this RectTransform rectTransform, ref Rect screenBounds)
    {
        return CountCornersVisibleFrom(rectTransform, ref screenBounds) == 4; // True if all 4 corners are visible
    }

    public static bool IsVisibleFrom(this RectTransform rectTransform, ref Rect screenBounds)
    {
        // One corner on screen is enough: an item half scrolled out stays active.
        return CountCornersVisibleFrom(rectTransform, ref screenBounds) > 0; // True if any of the corners is visible
    }
}
