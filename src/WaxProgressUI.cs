using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BatikVR
{
    /// <summary>
    /// World-space wax-level readout for the canting tool.
    ///
    /// Subscribes to <see cref="CantingController.WaxChanged"/> and drives:
    ///   * a Slider (set <c>interactable = false</c> so it's read-only), AND/OR
    ///   * an Image with Image Type = Filled (sets fillAmount), AND/OR
    ///   * a TMP_Text (shows e.g. "75%").
    ///
    /// All wiring is optional — leave a slot null to skip that visual.
    /// </summary>
    public class WaxProgressUI : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("Optional: auto-subscribe to this canting's wax changes.")]
        [SerializeField] private CantingController canting;

        [Tooltip("Slider used as a read-only progress bar (min 0, max 1). Its value is set to the wax percentage.")]
        [SerializeField] private Slider waxSlider;

        [Tooltip("Optional: Image with Image Type = Filled. Its fillAmount is set to the wax percentage.")]
        [SerializeField] private Image fillImage;

        [Tooltip("Optional label, e.g. \"75%\".")]
        [SerializeField] private TMP_Text percentText;

        [Tooltip("Force the slider to be non-interactable so the player can't drag it.")]
        [SerializeField] private bool sliderReadOnly = true;

        [Header("Options")]
        [SerializeField] private bool showPercentSign = true;

        // ------------------------------------------------------------------ unity

        private void OnEnable()
        {
            if (waxSlider != null)
            {
                waxSlider.minValue = 0f;
                waxSlider.maxValue = 1f;
                // Whole numbers would snap the 0..1 fraction to only empty or full.
                waxSlider.wholeNumbers = false;
                if (sliderReadOnly) waxSlider.interactable = false;
            }

            if (canting != null)
            {
                // Subscribed in OnEnable and removed in OnDisable so a disabled readout never
                // receives updates.
                canting.WaxChanged += UpdateWaxProgress;
                // Reads the current level at once so the readout is right before the first change
                // event arrives.
                UpdateWaxProgress(canting.GetWaxPercentage()); // sync initial state
            }
        }

        private void OnDisable()
        {
            if (canting != null) canting.WaxChanged -= UpdateWaxProgress;
        }

        // ------------------------------------------------------------------ api

        /// <summary>Call manually if you don't hook <see cref="BatikVR.CantingController.WaxChanged"/>.</summary>
        public void UpdateWaxProgress(float percentage)
        {
            // Input is a 0..1 fraction, not 0..100; out-of-range values are clamped.
            percentage = Mathf.Clamp01(percentage);

            // Set without notify so a listener on the slider is not triggered by this display
            // update.
            if (waxSlider != null) waxSlider.SetValueWithoutNotify(percentage);
            if (fillImage != null) fillImage.fillAmount = percentage;
            if (percentText != null)
            {
                // Rounds to the nearest whole percent; 0.746 shows as 75.
                int pct = Mathf.RoundToInt(percentage * 100f);
                percentText.text = showPercentSign ? pct + "%" : pct.ToString();
            }
        }
    }
}
