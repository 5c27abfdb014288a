// Stand-in for the Unity engine's UI, event system, UnityEvents, TextMesh Pro and the Input
// System's mouse: the members the scripts call, in screen-space-overlay terms.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveListener(UnityAction call) => _calls.Remove(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke() { foreach (var call in _calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke(T0 arg0) { foreach (var call in _calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        /// <summary>Null on a screen-space-overlay canvas.</summary>
        public Camera pressEventCamera { get; set; }
    }

    /// <summary>
    /// Sends the mouse's left button to the topmost raycast-target graphic under it: pointer down,
    /// then drag while held and moving, then a click on release over the same object.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private bool _held;
        private Vector2 _last;
        private IDragHandler _drag;
        private IPointerClickHandler _click;

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) current = null;
        }

        public bool IsPointerOverGameObject() => Hit(Input.mousePosition) != null;

        /// <summary>The topmost graphic under a screen point: the last one in hierarchy order.</summary>
        private static GameObject Hit(Vector2 screen)
        {
            GameObject top = null;
            foreach (var root in Engine.Roots.ToArray())
                foreach (var t in Engine.Walk(root.transform))
                {
                    var g = t.gameObject.GetComponent<UnityEngine.UI.Graphic>();
                    if (g == null || !g.isActiveAndEnabled || !g.raycastTarget) continue;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(g.rectTransform, screen, null, out var local);
                    if (g.rectTransform.rect.Contains(local)) top = t.gameObject;
                }
            return top;
        }

        internal void Process()
        {
            Vector2 pos = Input.mousePosition;
            bool held = Input.GetMouseButton(0);
            var data = new PointerEventData { position = pos };
            if (held && !_held)
            {
                var target = Hit(pos);
                _drag = target?.GetComponentInParent<IDragHandler>();
                _click = target?.GetComponentInParent<IPointerClickHandler>();
                target?.GetComponentInParent<IPointerDownHandler>()?.OnPointerDown(data);
            }
            else if (held && _drag != null && (pos.x != _last.x || pos.y != _last.y))
            {
                // Any move, even of one pixel, sends a drag here; Unity's EventSystem waits for
                // the pointer to pass its drag threshold and sends a begin-drag first.
                _drag.OnDrag(data);
            }
            else if (!held && _held)
            {
                if (_click != null && Hit(pos)?.GetComponentInParent<IPointerClickHandler>() == _click) _click.OnPointerClick(data);
                _drag = null;
                _click = null;
            }
            _held = held;
            _last = pos;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        private float _value, _min, _max = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public bool wholeNumbers { get; set; }

        /// <summary>
        /// A new bound clamps the value without telling listeners, while Unity's Slider invokes
        /// onValueChanged when a bound moves the value.
        /// </summary>
        public float minValue { get => _min; set { _min = value; _value = Clamp(_value); } }
        public float maxValue { get => _max; set { _max = value; _value = Clamp(_value); } }

        /// <summary>Clamped to min..max; listeners hear only a change.</summary>
        public float value
        {
            get => _value;
            set
            {
                float v = Clamp(value);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void SetValueWithoutNotify(float input) => _value = Clamp(input);

        private float Clamp(float v)
        {
            v = Mathf.Clamp(v, _min, _max);
            return wholeNumbers ? Mathf.Round(v) : v;
        }
    }

    public class Outline : UIBehaviour
    {
        /// <summary>
        /// Opaque black here; Unity's Outline starts at half-transparent black.
        /// </summary>
        public Color effectColor { get; set; } = Color.black;
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
}

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text { get; set; } = string.Empty;
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>The Input System's mouse; it reads the same device state as the legacy Input.</summary>
    public class Mouse
    {
        public static Mouse current { get; set; }

        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();

        public class Vector2Control
        {
            public Vector2 ReadValue() => Input.mousePosition;
        }

        public class ButtonControl
        {
            public bool isPressed => Input.GetMouseButton(0);
        }
    }
}
