using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// Acts as the fabric / batik cloth. Place this on the cloth object.
    /// It exposes the logical canvas size, a dedicated stroke parent,
    /// and world<->local helpers.
    ///
    /// IMPORTANT: <see cref="StrokeParent"/> is a child of the fabric whose scale
    /// cancels the cloth's scale. NEVER put strokes directly under the fabric itself,
    /// because the fabric usually has a non-uniform scale (e.g. (1.2, 1, 0.6)),
    /// which would silently distort every motif.
    /// </summary>
    public class BatikFabric : MonoBehaviour
    {
        /// <summary>
        /// The numeric values index local axes; the switch in SurfaceLocalRotation decides which
        /// one becomes stroke-space +Z.
        /// </summary>
        public enum SurfaceAxis
        {
            X = 0,
            Y = 1,
            Z = 2,
        }

        [Tooltip("Optional. Child transform that all strokes are parented under. Leave empty to have one created automatically. Nudge it slightly along the surface normal to avoid z-fighting with the cloth.")]
        [SerializeField] private Transform strokeParent;

        [Header("Surface")]
        [Tooltip("Local axis that points out of the cloth. Unity Plane = Y, Quad = Z. Used to flatten (project) strokes onto the surface so VR hand jitter in/out is ignored.")]
        [SerializeField] private SurfaceAxis surfaceNormalAxis = SurfaceAxis.Y;

        [Tooltip("How far to lift strokes off the surface (metres) to avoid z-fighting with the cloth.")]
        [SerializeField] private float surfaceLift = 0.001f;

        public Vector2 FabricSize => fabricSize;

        /// <summary>Parent used for all stroke meshes. Auto-creates a child transform that cancels the cloth's scale.</summary>
        public Transform StrokeParent
        {
            get
            {
                // Built lazily on first access, so the rotation and inverse scale use the cloth's
                // lossyScale at that moment; later rescaling of the cloth is not compensated.
                if (strokeParent == null)
                {
                    var go = new GameObject("Strokes");
                    go.transform.SetParent(transform, false);
                    go.transform.localPosition = Vector3.zero;
                    // Rotate so surface-space (+Z normal) lines up with the cloth's actual normal axis.
                    go.transform.localRotation = SurfaceLocalRotation();
                    // Inverse scale so strokes are never distorted by the cloth's scale.
                    // Taken along the rotated stroke axes, so each cancels the cloth axis it lies on.
                    var parentScale = Quaternion.Inverse(go.transform.localRotation) * transform.lossyScale;
                    // A zero scale component falls back to 1 to avoid dividing by zero. Example:
                    // cloth (1.2, 1, 0.6) with the Y normal gives (0.833, 1.667, 1), so the net
                    // world scale of strokes is 1.
                    go.transform.localScale = new Vector3(
                        Mathf.Approximately(parentScale.x, 0f) ? 1f : 1f / Mathf.Abs(parentScale.x),
                        Mathf.Approximately(parentScale.y, 0f) ? 1f : 1f / Mathf.Abs(parentScale.y),
                        Mathf.Approximately(parentScale.z, 0f) ? 1f : 1f / Mathf.Abs(parentScale.z));
                    strokeParent = go.transform;
                }
                return strokeParent;
            }
        }

        /// <summary>Local rotation so stroke local +Z is the cloth surface normal.</summary>
        private Quaternion SurfaceLocalRotation() => surfaceNormalAxis switch
        {
            SurfaceAxis.X => Quaternion.LookRotation(Vector3.right, Vector3.up),
            SurfaceAxis.Y => Quaternion.LookRotation(Vector3.up, Vector3.forward),
            _ => Quaternion.identity,
        };

        /// <summary>World position to the stroke parent's local (surface) space.</summary>
        public Vector3 WorldToLocal(Vector3 world) => StrokeParent.InverseTransformPoint(world);

        /// <summary>The stroke parent's local (surface) space back to world.</summary>
        public Vector3 LocalToWorld(Vector3 local) => StrokeParent.TransformPoint(local);

        /// <summary>
        /// Flatten a world point onto the cloth surface plane (local surface Z = lift).
        /// Projecting in surface-local space keeps the stroke on the surface
        /// regardless of how far the hand moves along the normal.
        /// </summary>
        public Vector3 ProjectToSurfaceLocal(Vector3 world)
        {
            // Any hand distance along the normal is discarded here; only the two in-plane
            // coordinates survive.
            Vector3 local = StrokeParent.InverseTransformPoint(world);
            local.z = surfaceLift;
            return local;
        }

        /// <summary>World position on the cloth surface (world in, world out).</summary>
        public Vector3 ProjectToSurfaceWorld(Vector3 world)
        {
            // Round trip through surface space, so the result lies on the lifted plane in world
            // coordinates.
            return StrokeParent.TransformPoint(ProjectToSurfaceLocal(world));
        }

        /// <summary>Surface normal in world space (out of the fabric).</summary>
        public Vector3 SurfaceNormalWorld => StrokeParent.forward;

        /// <summary>
        /// Logical size only; nothing in this class scales or clips strokes by it.
        /// </summary>
        [Tooltip("Logical size of the fabric (metres). Stored in save data as canvas info; also used for optional UV mapping.")]
        [SerializeField] private Vector2 fabricSize = Vector2.one;
    }
}
