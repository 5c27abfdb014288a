/*
 * Holds an ordered list of pattern assets, tracks one selection by both index and reference, and
 * mirrors it onto optional UI fields. Each selection path (by index, by asset, stepping or
 * clearing) sets CurrentIndex and Current, redraws the panel through RefreshDisplay, then raises
 * OnPatternSelected with the new pattern or null.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BatikVR
{
    // Pick pattern → show reference → use that reference for painting cloth.
    public class BatikPatternManager : MonoBehaviour
    {
        [Header("Patterns")]
        [SerializeField] private List<BatikPatternData> patterns = new List<BatikPatternData>();

        [Header("Reference Panel (optional)")]
        [SerializeField] private Image referenceImage;
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text descriptionText;

        [Tooltip("Shows the position in the list, e.g. \"2 / 5\". Used by the carousel.")]
        [SerializeField] private TMP_Text counterText;

        /// <summary>
        /// When this is off, the image stays enabled even with no sprite assigned.
        /// </summary>
        [Tooltip("Hide the reference image when no pattern is selected.")]
        [SerializeField] private bool hideImageWhenNone = true;

        [Tooltip("Select the first pattern automatically on Start (good for the carousel).")]
        [SerializeField] private bool selectFirstOnStart = true;

        [Tooltip("Wrap around at the ends when using Next()/Previous().")]
        [SerializeField] private bool wrapAround = true;

        public BatikPatternData Current { get; private set; }
        public int CurrentIndex { get; private set; } = -1;

        public IReadOnlyList<BatikPatternData> Patterns => patterns;
        public int Count => patterns.Count;

        /// <summary>Fires whenever the selected pattern changes (or is cleared with null).</summary>
        public event Action<BatikPatternData> OnPatternSelected;

        // ---------------------------------------------------------------
        // lifecycle
        // ---------------------------------------------------------------
        void Start()
        {
            // The carousel wants to open straight on the first pattern.
            if (selectFirstOnStart && patterns.Count > 0)
                SelectPattern(0);
            else
                RefreshDisplay();
        }

        // ---------------------------------------------------------------
        // public API
        // ---------------------------------------------------------------

        /// <summary>Select by index (used by the UI buttons and the carousel).</summary>
        public void SelectPattern(int index)
        {
            // An out-of-range index only logs a warning: the previous selection stays and no event
            // is raised.
            if (index < 0 || index >= patterns.Count)
            {
                Debug.LogWarning($"[BatikPatternManager] Pattern index {index} out of range.");
                return;
            }

            CurrentIndex = index;
            Current = patterns[index];
            RefreshDisplay();
            OnPatternSelected?.Invoke(Current);
        }

        /// <summary>Select by asset reference.</summary>
        public void SelectPattern(BatikPatternData pattern)
        {
            // There is no range check here: a pattern not in the list still becomes Current while
            // IndexOf gives -1, so the counter reads "0 / N".
            CurrentIndex = patterns.IndexOf(pattern);
            Current = pattern;
            RefreshDisplay();
            OnPatternSelected?.Invoke(Current);
        }

        /// <summary>Go to the next pattern (wraps around if <see cref="wrapAround"/>).</summary>
        public void Next() => Step(1);

        /// <summary>Go to the previous pattern (wraps around if <see cref="wrapAround"/>).</summary>
        public void Previous() => Step(-1);

        private void Step(int dir)
        {
            if (patterns.Count == 0)
                return;

            // With no selection, both directions land on index 0 instead of stepping.
            int i = CurrentIndex < 0 ? 0 : CurrentIndex + dir;
            // Example with 5 patterns, going back from index 0: i = -1, and (-1 % 5 + 5) % 5 = 4,
            // the last pattern. Without wrapping, i clamps to 0, and SelectPattern still runs, so
            // the event fires again for the same pattern.
            if (wrapAround)
                i = ((i % patterns.Count) + patterns.Count) % patterns.Count; // safe modulo for negatives
            else
                i = Mathf.Clamp(i, 0, patterns.Count - 1);

            SelectPattern(i);
        }

        public void ClearSelection()
        {
            // Clearing raises the event with null so listeners can drop their state; the counter
            // then shows "0 / N".
            CurrentIndex = -1;
            Current = null;
            RefreshDisplay();
            OnPatternSelected?.Invoke(null);
        }

        // ---------------------------------------------------------------
        // internals
        // ---------------------------------------------------------------
        void RefreshDisplay()
        {
            // Tells an empty list apart from a list with nothing selected: only the empty list
            // gets the fixed placeholder name and "0 / 0".
            bool any = patterns.Count > 0;

            if (referenceImage != null)
            {
                referenceImage.sprite = Current != null ? Current.referenceImage : null;
                if (hideImageWhenNone)
                    referenceImage.enabled = Current != null && Current.referenceImage != null;
            }
            if (nameText != null)
                nameText.text = Current != null ? Current.patternName : (any ? string.Empty : "Belum ada pola");
            if (descriptionText != null)
                descriptionText.text = Current != null ? Current.description : string.Empty;
            // CurrentIndex is zero-based, so index 1 of 5 reads "2 / 5".
            if (counterText != null)
                counterText.text = any ? $"{CurrentIndex + 1} / {patterns.Count}" : "0 / 0";
        }
    }
}
