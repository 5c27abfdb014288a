using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace BatikVR
{
    /// <summary>
    /// Desktop drawing. Draws batik strokes on the fabric under the cursor while
    /// the left mouse button is held. This is the desktop twin of the VR canting
    /// (CantingTip): same BatikDrawingSystem, same wax model, same save format.
    ///
    /// Optionally moves a canting model so its tip sits under the cursor on the
    /// cloth, hovering slightly above it while the button is not held.
    /// </summary>
    public class BatikMouseDrawing : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("Camera the cursor ray is cast from. Auto-found if left empty.")]
        [SerializeField] private Camera cam;
        [SerializeField] private BatikDrawingSystem drawingSystem;

        [Tooltip("Optional. If set, always draws on this fabric; otherwise the fabric is taken from the ray hit.")]
        [SerializeField] private BatikFabric fabric;

        [Header("Wax (optional)")]
        [Tooltip("If true, drawing requires (and consumes) wax from the canting below, like VR.")]
        [SerializeField] private bool requireWax = false;
        [SerializeField] private CantingController canting;

        [Header("Canting follow (desktop immersion)")]
        [Tooltip("The whole canting object to move (e.g. CantingInteractable). Its tip is placed under the cursor.")]
        [SerializeField] private Transform cantingRoot;
        [Tooltip("The tip transform (CantingTip). This is the point aligned to the cursor on the cloth.")]
        [SerializeField] private Transform cantingTip;

        [Header("Raycast")]
        [Tooltip("Only these layers count as fabric. BatikFabric is layer 8.")]
        [SerializeField] private LayerMask fabricMask = -1;
        [SerializeField] private float maxDistance = 100f;
        [SerializeField] private float waxConsumptionRate = 5f;

        [Tooltip("How far the tip hovers above the cloth when the mouse button is NOT held.")]
        [SerializeField] private float hoverHeight = 0.015f;
        [Tooltip("Smoothly glide the canting to the cursor instead of snapping.")]
        [SerializeField] private bool smoothFollow = true;
        [SerializeField] private float followSpeed = 25f;

        // True while we are actively drawing a stroke (mouse held).
        private bool _drawing;

        private void Reset()
        {
            cam = Camera.main;
            drawingSystem = FindFirstObjectByType<BatikDrawingSystem>();
            fabric = FindFirstObjectByType<BatikFabric>();
        }

        private void Awake()
        {
            if (cam == null) cam = Camera.main;
            if (cam == null) cam = FindFirstObjectByType<Camera>();
            if (drawingSystem == null) drawingSystem = FindFirstObjectByType<BatikDrawingSystem>();
        }

        private void Update()
        {
            if (cam == null || drawingSystem == null) return;

            bool held = MouseHeld();
            bool overUI = IsPointerOverUI();

            // Raycast runs every frame, pressed or not, so the canting can hover over the cloth.
            bool hit = Raycast(out RaycastHit h, out BatikFabric fab);
            if (hit && !overUI)
            {
                FollowCanting(h, fab, held);
            }

            // Pressing over a UI element must not begin a stroke.
            if (held && !_drawing && overUI) return;

            // Leaving the cloth while held neither appends nor ends the stroke; it resumes on
            // return and the line joins straight across the gap.
            if (held && hit)
            {
                if (!_drawing)
                {
                    // With no wax the press is ignored this frame and retried next frame, so
                    // refilling mid-press starts a stroke.
                    if (requireWax && canting != null && !canting.HasWax()) return;
                    drawingSystem.StartStroke(fab);
                    _drawing = true;
                }

                // Uses the ray hit, not the canting tip, so drawing works without a canting model
                // assigned.
                drawingSystem.AppendPoint(h.point);

                if (requireWax && canting != null)
                {
                    // Unlike VR, running dry mid-stroke does not end the stroke; it goes on until
                    // release.
                    canting.ConsumeWax(waxConsumptionRate * Time.deltaTime);
                }
            }
            else if (!held && _drawing)
            {
                StopDrawing();
            }
        }

        /// <summary>
        /// Moves the canting root so its tip sits on the hit point, lifted along the
        /// surface normal by hoverHeight unless the button is held.
        /// </summary>
        private void FollowCanting(RaycastHit h, BatikFabric fab, bool touching)
        {
            if (cantingRoot == null || cantingTip == null) return;

            Vector3 normal = fab != null ? fab.SurfaceNormalWorld : h.normal;
            // Pressed places the tip on the cloth; released lifts it by hoverHeight along the
            // normal.
            Vector3 target = h.point + normal * (touching ? 0f : hoverHeight);
            // Shift the WHOLE canting by the tip delta.
            Vector3 delta = target - cantingTip.position;

            // Zero deltaTime, as when paused, would give alpha 0, so the else branch snaps
            // instead.
            if (smoothFollow && Time.deltaTime > 0f)
            {
                Vector3 destination = cantingRoot.position + delta;
                // Frame-rate independent exponential smoothing.
                float alpha = 1f - Mathf.Exp(-followSpeed * Time.deltaTime);
                cantingRoot.position = Vector3.Lerp(cantingRoot.position, destination, alpha);
            }
            else
            {
                cantingRoot.position += delta;
            }
        }

        /// <summary>Cast a ray from the cursor; returns true if a batik fabric was hit.</summary>
        private bool Raycast(out RaycastHit hit, out BatikFabric fab)
        {
            fab = null;
            Ray ray = cam.ScreenPointToRay(MousePos());

            // Collide lets a trigger-only fabric collider, as used for the VR tip, still be hit by
            // the cursor.
            if (Physics.Raycast(ray, out hit, maxDistance, fabricMask,
                                QueryTriggerInteraction.Collide))
            {
                // Prefer the dedicated fabric assignment; otherwise pull it off the
                // hit object.
                fab = fabric != null
                    ? fabric
                    : hit.collider.GetComponentInParent<BatikFabric>();

                // With a fixed fabric assigned, any hit on the mask counts as fabric even if that
                // collider has no BatikFabric.
                return fab != null;
            }
            return false;
        }

        private void StopDrawing()
        {
            if (_drawing)
            {
                drawingSystem.EndStroke();
            }
            _drawing = false;
        }

        private void OnDisable()
        {
            StopDrawing();
        }

        // --- Cross-platform input ---------------------------------------------

        /// <summary>Is the pointer currently over a UI element?</summary>
        private static bool IsPointerOverUI()
        {
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        }

        private static Vector2 MousePos()
        {
            // Input System mouse first; legacy Input is used only when no Input System mouse
            // exists.
            if (Mouse.current != null) return Mouse.current.position.ReadValue();
            return Input.mousePosition;
        }

        /// <summary>Left mouse button held (works with both Input System and legacy input).</summary>
        private static bool MouseHeld()
        {
            if (Mouse.current != null) return Mouse.current.leftButton.isPressed;
            return Input.GetMouseButton(0);
        }
    }
}
