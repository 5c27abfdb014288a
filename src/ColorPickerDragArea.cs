using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BatikVR
{
    /// <summary>
    /// Forwards pointer-down / drag positions over a UI element as
    /// normalized (0..1) UV coordinates. Used by <see cref="BatikColorPicker"/>
    /// to drive the Saturation/Value square and the Hue bar.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ColorPickerDragArea : MonoBehaviour, IPointerDownHandler, IDragHandler
    {
        /// <summary>Normalized (0..1) X/Y position of the pointer inside this rect.</summary>
        public event Action<Vector2> ValueChanged;

        private RectTransform _rt;

        private void Awake()
        {
            // RequireComponent guarantees a RectTransform, so this cast cannot fail on a UI
            // object.
            _rt = (RectTransform)transform;
        }

        public void OnPointerDown(PointerEventData eventData) { Report(eventData); }
        public void OnDrag(PointerEventData eventData) { Report(eventData); }

        private void Report(PointerEventData e)
        {
            // Covers Report running before Awake has cached the transform.
            if (_rt == null) _rt = (RectTransform)transform;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    _rt, e.position, e.pressEventCamera, out var local))
                return;

            var rect = _rt.rect;
            // A collapsed rect would divide by zero, so no value is sent.
            if (rect.width <= 0f || rect.height <= 0f) return;

            // Positions are measured from the bottom-left corner; dragging past an edge is held at
            // 0 or 1.
            float u = Mathf.Clamp01((local.x - rect.xMin) / rect.width);
            float v = Mathf.Clamp01((local.y - rect.yMin) / rect.height);
            ValueChanged?.Invoke(new Vector2(u, v));
        }
    }
}
