using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BatikVR
{
    /// <summary>
    /// Line-width slider UI (line width, 2mm – 30mm).
    ///
    /// The slider's OnValueChanged(float) event is hooked to
    /// <see cref="OnSliderChanged"/> on Start. Min/max in world metres match the drawing
    /// system defaults (0.002 .. 0.030 = 2mm .. 30mm). Optionally wire a
    /// TMP_Text to display the current value in mm.
    /// </summary>
    public class BatikWidthSlider : MonoBehaviour
    {
        [Header("Systems")]
        [SerializeField] private BatikDrawingSystem drawingSystem;

        [Header("Range (world metres)")]
        [SerializeField] private float minWidth = 0.002f; // 2 mm
        [SerializeField] private float maxWidth = 0.030f; // 30 mm

        [Header("UI")]
        [SerializeField] private Slider slider;
        [SerializeField] private TMP_Text valueLabel;

        [Tooltip("Sync the slider to the drawing system's current width on Start.")]
        [SerializeField] private bool initFromDrawing = true;

        private void Start()
        {
            if (slider != null)
            {
                slider.minValue = minWidth;
                slider.maxValue = maxWidth;
                if (initFromDrawing && drawingSystem != null)
                    slider.SetValueWithoutNotify(Mathf.Clamp(drawingSystem.StrokeWidth, minWidth, maxWidth));

                // Avoid attaching twice if Start() runs again.
                slider.onValueChanged.RemoveListener(OnSliderChanged);
                slider.onValueChanged.AddListener(OnSliderChanged);
            }

            // Apply the current value once so the UI label & system stay in sync.
            OnSliderChanged(slider != null ? slider.value : drawingSystem != null ? drawingSystem.StrokeWidth : minWidth);
        }

        /// <summary>Receives the slider's OnValueChanged(float) event.</summary>
        private void OnSliderChanged(float value)
        {
            if (drawingSystem != null) drawingSystem.SetStrokeWidth(value);
            // Metres are shown as millimetres; 0.0125 becomes "12.5 mm".
            if (valueLabel != null) valueLabel.text = (value * 1000f).ToString("0.0") + " mm";
        }

        /// <summary>
        /// Optional helper: set the slider value in millimetres (clamped to the
        /// slider's min/max). Useful for hooking to numeric inputs or presets.
        /// </summary>
        public void SetMillimetres(float mm)
        {
            // Converts millimetres to metres and clamps; asking for 50 mm gives 0.030.
            float world = Mathf.Clamp(mm / 1000f, minWidth, maxWidth);
            // Setting a value equal to the current one fires no event, so nothing is re-applied
            // then.
            if (slider != null) slider.value = world; // fires OnValueChanged once
            else OnSliderChanged(world);
        }
    }
}
