using System;
using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// The canting's wax reservoir, counted in units. <see cref="CantingTip"/> and
    /// <see cref="BatikMouseDrawing"/> drain it while drawing, <see cref="WaxContainer"/>
    /// tops it up, and <see cref="WaxProgressUI"/> shows it through <see cref="WaxChanged"/>.
    /// </summary>
    public class CantingController : MonoBehaviour
    {
        [Header("Wax")]
        [Tooltip("Wax units a full canting holds.")]
        [SerializeField] private float maxWax = 100f;

        /// <summary>
        /// Wax used since the canting was last full. Counting what is used, rather than what is
        /// left, makes the canting full from the start, even for a readout enabled before Awake.
        /// </summary>
        private float _waxUsed;

        /// <summary>Raised with the new 0..1 fraction whenever the amount of wax changes.</summary>
        public event Action<float> WaxChanged;

        private float Wax => maxWax - _waxUsed;

        // ------------------------------------------------------------------ api

        public bool HasWax() => Wax > 0f;

        /// <summary>Wax left as a 0..1 fraction of a full canting.</summary>
        public float GetWaxPercentage() => maxWax > 0f ? Wax / maxWax : 0f;

        /// <summary>Use wax while drawing; it never goes below empty.</summary>
        public void ConsumeWax(float amount) => SetWax(Wax - amount);

        /// <summary>Top up gradually; it never goes above full.</summary>
        public void AddWax(float amount) => SetWax(Wax + amount);

        /// <summary>Fill the canting to the top at once.</summary>
        public void FillWax() => SetWax(maxWax);

        private void SetWax(float wax)
        {
            float used = maxWax - Mathf.Clamp(wax, 0f, maxWax);
            if (used == _waxUsed) return;
            _waxUsed = used;
            WaxChanged?.Invoke(GetWaxPercentage());
        }
    }
}
