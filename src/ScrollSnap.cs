/*
 * Centres one active child of the ScrollRect's content on this object. SnapToIndex clamps the
 * index to the active children, then shifts the content sideways by that child's x in this
 * object's local space. OnEndDrag snaps to the active child whose local x is nearest zero.
 * PushLayoutElement and PopLayoutElement change the children and then re-snap to the same index.
 * Each snap first forces a canvas update so that child positions are current.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Snaps its ScrollRect's content so that one of the content's active children sits at the
/// centre of this view, and after a drag to the nearest one. CurrentIndex counts active
/// children only.
/// </summary>
public class ScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public int CurrentIndex { get; private set; }

    RectTransform Content { get { return GetComponent<ScrollRect>().content; } }

    List<Transform> Elements()
    {
        var list = new List<Transform>();
        foreach (Transform t in Content)
            if (t.gameObject.activeSelf)
                list.Add(t);
        return list;
    }

    public void Initialize()
    {
        SnapToIndex(0);
    }

    public void SnapToIndex(int index)
    {
        Canvas.ForceUpdateCanvases();
        List<Transform> elements = Elements();
        if (elements.Count == 0)
            return;
        CurrentIndex = Mathf.Clamp(index, 0, elements.Count - 1);
        // A child at local x = 300 moves the content by -300, which brings that child onto this
        // object's origin.
        Content.anchoredPosition -= new Vector2(transform.InverseTransformPoint(elements[CurrentIndex].position).x, 0);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Canvas.ForceUpdateCanvases();
        List<Transform> elements = Elements();
        int nearest = 0;
        for (int i = 1; i < elements.Count; i++)
            if (Mathf.Abs(transform.InverseTransformPoint(elements[i].position).x) < Mathf.Abs(transform.InverseTransformPoint(elements[nearest].position).x))
                nearest = i;
        SnapToIndex(nearest);
    }

    public void PushLayoutElement(LayoutElement element)
    {
        element.transform.SetParent(Content);
        element.gameObject.SetActive(true);
        SnapToIndex(CurrentIndex);
    }

    public void PopLayoutElement()
    {
        List<Transform> elements = Elements();
        if (elements.Count == 0)
            return;
        // Deactivating first drops the child from Elements() at once, because Destroy waits until
        // the end of the frame. With 3 children and index 2, the re-snap then clamps the index to
        // 1.
        elements[elements.Count - 1].gameObject.SetActive(false);
        Destroy(elements[elements.Count - 1].gameObject);
        SnapToIndex(CurrentIndex);
    }
}
