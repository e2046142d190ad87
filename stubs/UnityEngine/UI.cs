// Stand-in for the game engine's UI, event and input-event modules (UnityEngine.UI,
// UnityEngine.Events, UnityEngine.EventSystems): widgets keep their state for the host to print;
// a grid lays out its active children so positions on the canvas are real.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void Invoke() { foreach (UnityAction c in calls.ToList()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToList()) c(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 delta;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem _current;
        /// <summary>
        /// Creates an EventSystem on first use; Unity's current is null when the scene has none.
        /// </summary>
        public static EventSystem current { get { return _current ?? (_current = new GameObject("EventSystem").AddComponent<EventSystem>()); } }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
        /// <summary>
        /// Does nothing; Unity resizes the RectTransform to the sprite's size in pixels.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool _isOn;
        /// <summary>A change calls onValueChanged.</summary>
        public bool isOn
        {
            get { return _isOn; }
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
    }

    public class LayoutElement : MonoBehaviour { }

    /// <summary>
    /// Has no fit settings or layout of its own; an enabled one only tells GridLayoutGroup.Arrange
    /// to size the grid to its cells, where Unity's fitter follows its horizontalFit and
    /// verticalFit modes.
    /// </summary>
    public class ContentSizeFitter : MonoBehaviour { }

    /// <summary>Places the active children in cells from the top left, row by row or in one row or column.</summary>
    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 1;

        internal void Arrange()
        {
            var rt = (RectTransform)transform;
            List<RectTransform> items = transform.children.Where(c => c.gameObject.activeSelf).Cast<RectTransform>().ToList();
            int columns = constraint == Constraint.FixedColumnCount ? constraintCount
                : constraint == Constraint.FixedRowCount ? Math.Max(1, (items.Count + constraintCount - 1) / constraintCount)
                : Math.Max(1, (int)((rt.sizeDelta.x + spacing.x) / (cellSize.x + spacing.x)));
            int rows = Math.Max(1, (items.Count + columns - 1) / columns);
            var fitter = GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.enabled)
                rt.sizeDelta = new Vector2(columns * (cellSize.x + spacing.x) - spacing.x, rows * (cellSize.y + spacing.y) - spacing.y);
            // No padding or childAlignment: cells start at the rectangle's top-left edge; Unity's
            // grid also applies padding, childAlignment, startCorner and startAxis.
            float left = -rt.sizeDelta.x * rt.pivot.x, top = rt.sizeDelta.y * (1 - rt.pivot.y);
            for (int i = 0; i < items.Count; i++)
            {
                RectTransform item = items[i];
                item.sizeDelta = cellSize;
                float x = left + (i % columns) * (cellSize.x + spacing.x) + cellSize.x * item.pivot.x;
                float y = top - (i / columns) * (cellSize.y + spacing.y) - cellSize.y * (1 - item.pivot.y);
                item.anchoredPosition = new Vector2(x, y);
            }
        }
    }
}
