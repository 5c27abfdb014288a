using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// Attached to the tip of the canting. Detects contact with the batik cloth
    /// (BatikFabric) and wax containers, and orchestrates drawing through
    /// BatikDrawingSystem.
    ///
    /// The tip is expected to have a Collider (ideally set as a trigger).
    ///
    /// Layer setup (recommended):
    ///   - Fabric layer: assign to the cloth object so only it is treated as a
    ///     drawing surface (set fabricLayer to that layer).
    ///   - WaxContainer layer: assign to refill containers so stray touches on
    ///     other objects don't accidentally top up the canting.
    /// Either field can be left as "Everything" to accept any collider.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class CantingTip : MonoBehaviour
    {
        /// <summary>
        /// Tip-side wax rate and container fill must stay in step with the CantingController, since
        /// the tip consumes wax here and not through the controller.
        /// </summary>
        [Header("References")]
        [SerializeField] private CantingController canting;
        [SerializeField] private BatikDrawingSystem drawingSystem;

        [Header("Detection (optional filters)")]
        [Tooltip("Only colliders on these layers count as fabric. Set to Everything to ignore the filter.")]
        [SerializeField] private LayerMask fabricLayer = ~0;
        [Tooltip("Only colliders on these layers count as wax containers. Set to Everything to ignore the filter.")]
        [SerializeField] private LayerMask waxContainerLayer = ~0;

        [Header("Behaviour")]
        [Tooltip("Consume wax while the tip is drawing on the fabric (spec default).")]
        [SerializeField] private bool consumeWaxWhileDrawing = true;
        [Tooltip("Wax units consumed per second while drawing. Keep equal to the CantingController's own rate.")]
        [SerializeField] private float waxConsumptionRate = 5f;

        [Header("Contact Cursor (optional)")]
        [Tooltip("Small marker that snaps to the projected point on the cloth while the tip is in contact, so the player sees exactly where the wax will land. Its +Z is aligned to the surface normal.")]
        [SerializeField] private Transform contactCursor;

        // Set while the tip's collider is overlapping a valid BatikFabric / container.
        private BatikFabric _currentFabric;
        private WaxContainer _currentContainer;
        // Time of the physics step that last filled, so overlapping colliders fill once per step.
        private float _lastFillTime = -1f;

        // True between StartStroke/EndStroke calls so we don't spam-end a freshly
        // idle system when the tip briefly leaves and re-enters the cloth.
        private bool _isDrawing;

        /// <summary>
        /// Editor-only: runs when the component is added or reset, so a new tip starts as a trigger
        /// wired to its parent canting.
        /// </summary>
        private void Reset()
        {
            canting = GetComponentInParent<CantingController>();
            Collider col = GetComponent<Collider>();
            if (col != null) col.isTrigger = true;
        }

        private void Awake()
        {
            if (canting == null) canting = GetComponentInParent<CantingController>();
        }

        /// <summary>
        /// Ending the stroke here keeps the drawing system from holding an active stroke whose tip
        /// no longer updates; clearing contacts stops stale refs on re-enable.
        /// </summary>
        private void OnDisable()
        {
            StopDrawing();
            _currentFabric = null;
            _currentContainer = null;
        }

        /// <summary>
        /// Start is lazy: the first frame with contact and wax opens a stroke, later frames only
        /// append. Running out of wax falls to the else branch and seals the stroke.
        /// </summary>
        private void Update()
        {
            // Drawing logic lives here (not in OnTriggerStay) so wax is only
            // consumed while both in contact AND the player has wax: if the
            // canting empties mid-stroke we stop cleanly and end the stroke.
            bool wantDraw = _currentFabric != null
                            && drawingSystem != null
                            && canting != null
                            && canting.HasWax();

            if (wantDraw)
            {
                if (!_isDrawing)
                {
                    drawingSystem.StartStroke(_currentFabric);
                    _isDrawing = true;
                }

                // Every frame passes the tip position; the drawing system drops points closer than
                // its minimum distance, so a still tip adds no points but still consumes wax.
                drawingSystem.AppendPoint(transform.position);

                if (consumeWaxWhileDrawing)
                {
                    // Scaled by deltaTime so wax use is per second, e.g. 5 units/s at 0.02 s per
                    // frame takes 0.1 units.
                    canting.ConsumeWax(waxConsumptionRate * Time.deltaTime);
                }
            }
            else if (_isDrawing)
            {
                StopDrawing();
            }

            // Runs even when not drawing, so the cursor shows contact with an empty canting too.
            UpdateContactCursor();
        }

        // Places the optional marker on the cloth under the tip while drawing,
        // oriented to the surface normal. Hidden when not in contact. No Rigidbody
        // is required for this to be seen — it's just a transform we position.
        private void UpdateContactCursor()
        {
            // Optional marker; nothing here depends on it existing.
            if (contactCursor == null) return;

            bool inContact = _currentFabric != null;
            if (contactCursor.gameObject.activeSelf != inContact)
                contactCursor.gameObject.SetActive(inContact);

            if (inContact)
            {
                // LookRotation points the cursor's +Z along the cloth normal, matching the
                // tooltip.
                contactCursor.position = _currentFabric.ProjectToSurfaceWorld(transform.position);
                contactCursor.rotation = Quaternion.LookRotation(_currentFabric.SurfaceNormalWorld);
            }
        }

        /// <summary>
        /// Idempotent: safe from OnDisable, OnTriggerExit and Update in any order.
        /// </summary>
        private void StopDrawing()
        {
            if (_isDrawing && drawingSystem != null)
            {
                drawingSystem.EndStroke();
            }
            _isDrawing = false;
        }

        // --- Contact detection ------------------------------------------------

        private void OnTriggerEnter(Collider other)
        {
            // Fabric cloth: mark as the active canvas to draw on.
            if (_currentFabric == null && IsOnLayer(other, fabricLayer))
            {
                // GetComponentInParent lets the cloth's collider sit on a child of the BatikFabric
                // object.
                BatikFabric fabric = other.GetComponentInParent<BatikFabric>();
                // A collider on the fabric layer without a BatikFabric above it is ignored.
                if (fabric != null)
                {
                    // Only the first fabric entered is kept; a second overlapping cloth is ignored
                    // until this one is left.
                    _currentFabric = fabric;
                }
            }

            // Wax container: mark the container; actual refill happens in OnTriggerStay
            // so it keeps topping up as long as the tip stays dipped.
            if (_currentContainer == null && IsOnLayer(other, waxContainerLayer))
            {
                WaxContainer container = other.GetComponentInParent<WaxContainer>();
                if (container != null)
                {
                    _currentContainer = container;
                }
            }
        }

        /// <summary>
        /// Fires per physics step for each overlapping collider; Fill runs only for the first of them
        /// in a step. Gradual fill scales by deltaTime, instant fill is gated by the container's
        /// cooldown.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            // Only the wax top-up lives here. Drawing is stroke-based and is
            // driven from Update so wax is consumed per frame while in contact,
            // not once per physics step.
            if (_currentContainer != null && canting != null && Time.time != _lastFillTime)
            {
                _lastFillTime = Time.time;
                _currentContainer.Fill(canting);
            }
        }

        /// <summary>
        /// Exits from other colliders are ignored because they are compared with the stored fabric
        /// or container.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            // Only clear when the thing we're leaving is the same object we entered.
            if (_currentFabric != null &&
                other.GetComponentInParent<BatikFabric>() == _currentFabric)
            {
                // Stroke must end before the fabric is dropped so the next contact starts a fresh
                // stroke.
                StopDrawing();
                _currentFabric = null;
            }

            if (_currentContainer != null &&
                other.GetComponentInParent<WaxContainer>() == _currentContainer)
            {
                _currentContainer = null;
            }
        }

        /// <summary>
        /// Returns true if the collider's GameObject layer is part of the given mask.
        /// </summary>
        private static bool IsOnLayer(Collider col, LayerMask mask)
        {
            // Layer index 0..31 shifted to a bit; a mask of ~0 has every bit set, so any layer
            // passes.
            return (mask.value & (1 << col.gameObject.layer)) != 0;
        }
    }
}
