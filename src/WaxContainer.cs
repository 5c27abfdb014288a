using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// A place where the player can top up the canting. Touching the container's
    /// collider with the canting tip refills it either instantly or over time.
    /// </summary>
    public class WaxContainer : MonoBehaviour
    {
        [Header("Fill Mode")]
        [Tooltip("Instant = canting jumps to full (with a small cooldown). Gradual = fills over time while dipped.")]
        [SerializeField] private bool instantFill = true;
        [Tooltip("Gradual mode only: wax units added per second while the tip is inside.")]
        [SerializeField] private float fillSpeed = 80f;
        [Tooltip("Instant mode only: minimum seconds between top-ups so repeated dips don't spam the fill.")]
        [SerializeField] private float instantCooldown = 0.5f;

        /// <summary>
        /// Time.time before which another instant fill is refused; starts at 0 so the first dip
        /// fills at once.
        /// </summary>
        private float _nextInstantTime;

        /// <summary>
        /// Called by CantingTip while the canting tip is inside this container's collider.
        /// Uses instant refill with a cooldown, or gradual fill over time.
        /// </summary>
        public void Fill(CantingController canting)
        {
            if (canting == null) return;

            if (instantFill)
            {
                // Instant mode fills to full at most once per cooldown, e.g. with 0.5 s, dips at
                // 1.0 s and 1.2 s fill once.
                if (Time.time >= _nextInstantTime)
                {
                    canting.FillWax();
                    _nextInstantTime = Time.time + instantCooldown;
                }
            }
            else
            {
                // Gradual mode adds per call, e.g. 80 units/s over a 0.02 s step gives 1.6 units.
                canting.AddWax(fillSpeed * Time.deltaTime);
            }
        }
    }
}
