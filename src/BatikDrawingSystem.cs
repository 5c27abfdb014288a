using System.Collections.Generic;
using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// In-memory representation of a single stroke while it is being drawn.
    /// The world-space line lives as a LineRenderer child of the fabric; this
    /// class holds the parallel local-space point list used for save/load.
    /// </summary>
    public class BatikStroke
    {
        public string id;
        public float width;
        public Color color;
        public float waxAmount;
        public long timestamp;
        public LineRenderer line;

        // Local-space points parallel to line.positionCount, used for serialization.
        public readonly List<Vector3> localPoints = new List<Vector3>();

        // The fabric this stroke belongs to; needed to save its canvas size.
        public BatikFabric fabric;
        // Last recorded world point, used to skip near-duplicate samples.
        public Vector3 lastWorldPoint;
        public bool hasLastWorld;

        public int PointCount => localPoints.Count;

        /// <summary>Build serializable stroke data from the current state.</summary>
        public BatikStrokeData ToData()
        {
            BatikStrokeData data = new BatikStrokeData
            {
                strokeId = id,
                width = width,
                waxAmount = waxAmount,
                colorHex = "#" + ColorUtility.ToHtmlStringRGBA(color),
                timestamp = timestamp
            };
            for (int i = 0; i < localPoints.Count; i++)
            {
                data.points.Add(SerializableVector3.From(localPoints[i]));
            }
            return data;
        }
    }

    /// <summary>
    /// Stroke-based batik drawing. A continuous canting press produces one stroke;
    /// a short tap produces a small dot-like stroke. When the canting is lifted off
    /// the cloth, <see cref="EndStroke"/> seals it and it becomes immutable history
    /// (no further points are appended).
    ///
    /// Drawing control comes from a caller (e.g. <see cref="CantingTip"/>) which
    /// calls StartStroke when contact begins, AppendPoint each frame it moves, and
    /// EndStroke when contact ends. Only one stroke can be active at a time.
    /// </summary>
    public class BatikDrawingSystem : MonoBehaviour
    {
        [Header("Stroke Appearance")]
        [Tooltip("Malam (wax) tint applied to the stroke. A warm brown reads as real batik wax.")]
        [SerializeField] private Color strokeColor = new Color(0.30f, 0.17f, 0.07f, 1f);
        [SerializeField] private float strokeWidth = 0.01f;
        [Tooltip("Material used by every stroke LineRenderer. Use a shader that respects vertex color (e.g. Sprites/Default or URP Particles/Unlit) so the wax texture is tinted by Stroke Color. Leave empty for an auto-created fallback.")]
        [SerializeField] private Material strokeMaterial;
        [Tooltip("TransformZ makes the wax lie flat on the cloth (recommended). View billboards it toward the camera.")]
        [SerializeField] private LineAlignment alignment = LineAlignment.TransformZ;
        [Tooltip("How the wax texture maps along the line. Tile repeats it (grain along the stroke); Stretch maps it once end-to-end.")]
        [SerializeField] private LineTextureMode strokeTextureMode = LineTextureMode.Tile;
        [SerializeField, Range(0, 8)] private int cornerVertices = 2;
        [SerializeField, Range(0, 8)] private int capVertices = 2;

        [Header("Quality / Performance")]
        [Tooltip("Canting must move at least this far (world metres) before a new point is added.")]
        [SerializeField] private float minimumPointDistance = 0.005f;
        [Tooltip("Flatten each point onto the fabric surface so the stroke 'sticks' to the cloth. Ignores how deep the tip penetrates and up/down VR hand jitter. Strongly recommended for VR.")]
        [SerializeField] private bool projectOntoSurface = true;

        [Header("Canvas")]
        [Tooltip("Fabric used when rebuilding loaded designs (and as a fallback parent). Usually the same BatikFabric the player draws on.")]
        [SerializeField] private BatikFabric canvasFabric;

        /// <summary>
        /// _strokes and _undo hold the same strokes; undo pops the top and removes it from the
        /// list, so both must be changed together.
        /// </summary>
        private readonly List<BatikStroke> _strokes = new List<BatikStroke>();
        private readonly Stack<BatikStroke> _undo = new Stack<BatikStroke>(); // last stroke = top
        /// <summary>
        /// Idle renderers, inactive and parented under this system, reused so drawing does not
        /// create a GameObject per stroke.
        /// </summary>
        private readonly Queue<LineRenderer> _pool = new Queue<LineRenderer>();

        private BatikStroke _active;
        private BatikFabric _activeFabric;
        /// <summary>
        /// Only grows, so ids stay unique within a session even after undo; loaded strokes keep
        /// their saved ids and may clash with these.
        /// </summary>
        private int _strokeCounter;

        // --- Public state ------------------------------------------------------

        public bool IsDrawing => _active != null;
        public int StrokeCount => _strokes.Count;
        public IReadOnlyList<BatikStroke> Strokes => _strokes;
        public BatikFabric CanvasFabric => canvasFabric;

        public Color StrokeColor => strokeColor;
        public void SetStrokeColor(Color color)
        {
            // A fully transparent color would make the wax invisible; treat it as opaque.
            if (color.a <= 0f) color.a = 1f;
            strokeColor = color;
        }

        public float StrokeWidth => strokeWidth;
        public void SetStrokeWidth(float width)
        {
            // Clamped so a zero or negative width cannot produce an invisible line.
            strokeWidth = Mathf.Max(0.0001f, width);
            if (_active != null && _active.line != null)
            {
                // Affects the in-progress stroke's remaining geometry immediately.
                _active.width = strokeWidth;
                _active.line.widthMultiplier = strokeWidth;
            }
        }

        // --- Stroke lifecycle --------------------------------------------------

        /// <summary>Begin a new stroke on the given fabric. Ends any active stroke first.</summary>
        public void StartStroke(BatikFabric fabric)
        {
            if (fabric == null) return;

            // Seals any unfinished stroke so only one is ever active.
            EndStroke();

            _activeFabric = fabric;

            LineRenderer lr = GetPooledRenderer();
            // worldPositionStays false plus identity local TRS makes the line's local space equal
            // StrokeParent space, which AppendPoint and save/load rely on.
            lr.transform.SetParent(fabric.StrokeParent, false);
            lr.transform.localPosition = Vector3.zero;
            lr.transform.localRotation = Quaternion.identity;
            lr.transform.localScale = Vector3.one;
            lr.positionCount = 0;

            _active = new BatikStroke
            {
                id = "stroke_" + (_strokeCounter++),
                width = strokeWidth,
                color = strokeColor,
                timestamp = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                line = lr,
                fabric = fabric,
                hasLastWorld = false
            };

            ApplyStyle(lr, _active);
        }

        /// <summary>
        /// Append a point to the active stroke. World point is converted to the
        /// stroke's parent local space (its parent is the fabric, so this keeps the
        /// stroke glued to that fabric). Returns true if the point was accepted.
        /// </summary>
        public bool AppendPoint(Vector3 worldPos)
        {
            if (_active == null) return false;

            Vector3 localPoint;
            // Projection drops tip depth so every point lies on the cloth plane.
            if (projectOntoSurface && _active.fabric != null)
            {
                // Flatten onto the fabric surface: world -> canvas and back.
                localPoint = _active.fabric.ProjectToSurfaceLocal(worldPos);
            }
            else
            {
                // transform is parented to the fabric with identity local TRS, so
                // this equals fabric-local coordinates either way.
                localPoint = _active.line.transform.InverseTransformPoint(worldPos);
            }

            // World position of the chosen point, for distance filtering.
            Vector3 candidateWorld = _active.line.transform.TransformPoint(localPoint);

            // Reject candidates too close to the previous saved sample.
            if (_active.hasLastWorld &&
                Vector3.Distance(candidateWorld, _active.lastWorldPoint) < minimumPointDistance)
            {
                return false;
            }

            // Store the local-space point for serialization and show it on the line.
            _active.localPoints.Add(localPoint);
            // positionCount is grown one at a time to stay equal to localPoints.Count.
            _active.line.positionCount = _active.localPoints.Count;
            _active.line.SetPosition(_active.localPoints.Count - 1, localPoint);
            _active.lastWorldPoint = candidateWorld;
            _active.hasLastWorld = true;
            return true;
        }

        /// <summary>
        /// Seal the active stroke. Finalizes its geometry and moves it into history.
        /// Safe to call when no stroke is active (no-op).
        /// </summary>
        public void EndStroke()
        {
            if (_active == null) return;

            // A single uninterrupted press should still read as one wax stroke,
            // even if the pointer did not move far enough to leave the threshold.
            // A single accepted point becomes a tiny dot; a stroke with no points is discarded.
            if (_active.localPoints.Count < 2)
            {
                // A LineRenderer needs two positions to draw, so a lone point gets a second one
                // 0.0005 local units along x to read as a dot.
                if (_active.localPoints.Count == 1)
                {
                    Vector3 dotPoint = _active.localPoints[0] + new Vector3(0.0005f, 0f, 0f);
                    _active.localPoints.Add(dotPoint);
                    _active.line.positionCount = 2;
                    _active.line.SetPosition(1, dotPoint);
                }
                else
                {
                    // A zero-point stroke never enters history or undo; its renderer goes straight
                    // back to the pool.
                    ReturnRenderer(_active.line);
                    _active = null;
                    return;
                }
            }

            _strokes.Add(_active);
            // Undo order follows completion order, not start order.
            _undo.Push(_active);
            _active = null;
            // Stroke stays as immutable history: no further AppendPoint calls for it.
        }

        // --- Undo / clear ------------------------------------------------------

        /// <summary>Undo the most recent stroke. Returns true if something was undone.</summary>
        public bool UndoLastStroke()
        {
            if (_undo.Count == 0) return false;

            BatikStroke stroke = _undo.Pop();
            // Remove is a linear search; strokes are compared by reference.
            _strokes.Remove(stroke);
            ReturnRenderer(stroke.line);
            return true;
        }

        /// <summary>Remove every stroke and return renderers to the pool.</summary>
        public void ClearCanvas()
        {
            // Finish a live stroke first so nothing dangles.
            EndStroke();

            for (int i = 0; i < _strokes.Count; i++)
            {
                ReturnRenderer(_strokes[i].line);
            }
            _strokes.Clear();
            _undo.Clear();
        }

        // --- Serialization -----------------------------------------------------

        /// <summary>Snapshot the current design for saving.</summary>
        public BatikDesignData CollectDesignData()
        {
            BatikDesignData design = new BatikDesignData();

            // Falls back to the fabric of the most recent stroke; with neither, canvasSize stays
            // all zeros.
            BatikFabric fab = canvasFabric != null ? canvasFabric : _activeFabric;
            if (fab != null)
            {
                design.canvasSize = SerializableVector3.From(new Vector3(fab.FabricSize.x, fab.FabricSize.y, 0));
            }

            for (int i = 0; i < _strokes.Count; i++)
            {
                design.strokes.Add(_strokes[i].ToData());
            }
            return design;
        }

        /// <summary>Destroy existing strokes and recreate them from the given data.</summary>
        public void RebuildFromData(BatikDesignData data, bool clearFirst = true)
        {
            if (data == null) return;
            // With clearFirst false the loaded strokes are added on top of the current ones and
            // become undoable after them.
            if (clearFirst) ClearCanvas();

            BatikFabric fab = canvasFabric != null ? canvasFabric : _activeFabric;
            if (fab == null)
            {
                Debug.LogError("[BatikDrawingSystem] No canvas fabric assigned; cannot rebuild design.");
                return;
            }

            for (int s = 0; s < data.strokes.Count; s++)
            {
                var sd = data.strokes[s];
                // Empty strokes are skipped; a single-point stroke is rebuilt as is, with one
                // position and no dot padding.
                if (sd.points == null || sd.points.Count == 0) continue;

                LineRenderer lr = GetPooledRenderer();
                lr.transform.SetParent(fab.StrokeParent, false);
                lr.transform.localPosition = Vector3.zero;
                lr.transform.localRotation = Quaternion.identity;
                lr.transform.localScale = Vector3.one;

                Color col = strokeColor;
                if (!string.IsNullOrEmpty(sd.colorHex))
                {
                    // On a parse failure TryParseHtmlString writes its own default into col, not
                    // strokeColor.
                    ColorUtility.TryParseHtmlString(sd.colorHex, out col);
                }

                BatikStroke stroke = new BatikStroke
                {
                    id = sd.strokeId,
                    width = sd.width > 0f ? sd.width : strokeWidth,
                    color = col,
                    waxAmount = sd.waxAmount,
                    timestamp = sd.timestamp,
                    line = lr,
                    fabric = fab
                };
                ApplyStyle(lr, stroke);

                lr.positionCount = sd.points.Count;
                for (int i = 0; i < sd.points.Count; i++)
                {
                    Vector3 v = sd.points[i].ToVector3();
                    stroke.localPoints.Add(v);
                    lr.SetPosition(i, v);
                }

                _strokes.Add(stroke);
                _undo.Push(stroke);
            }
        }

        // --- Renderer pooling --------------------------------------------------

        private LineRenderer GetPooledRenderer()
        {
            LineRenderer lr = _pool.Count > 0 ? _pool.Dequeue() : CreateRenderer();
            // Reset here too, so a renderer from any source starts empty.
            lr.positionCount = 0;
            lr.gameObject.SetActive(true);
            return lr;
        }

        private void ReturnRenderer(LineRenderer lr)
        {
            if (lr == null) return;
            lr.positionCount = 0;
            lr.gameObject.SetActive(false);
            // Re-parent under this system so pooled renderers don't sit on cloth.
            lr.transform.SetParent(transform, false);
            _pool.Enqueue(lr);
        }

        private LineRenderer CreateRenderer()
        {
            GameObject go = new GameObject("BatikStroke");
            LineRenderer lr = go.AddComponent<LineRenderer>();
            // Local space is required: stored points are StrokeParent-local, so strokes move with
            // the cloth.
            lr.useWorldSpace = false;
            lr.receiveShadows = false;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            // Overwritten by ApplyStyle on every use; this only sets the creation default.
            lr.textureMode = LineTextureMode.Stretch;
            return lr;
        }

        private void ApplyStyle(LineRenderer lr, BatikStroke stroke)
        {
            // Style is reapplied on each reuse so a pooled renderer never keeps an earlier
            // stroke's colour or width.
            lr.material = strokeMaterial != null ? strokeMaterial : FallbackMaterial;
            lr.alignment = alignment;
            lr.textureMode = strokeTextureMode;
            lr.numCornerVertices = cornerVertices;
            lr.numCapVertices = capVertices;
            lr.widthMultiplier = stroke.width;
            // Colour goes through vertex colour, which is why the material needs a vertex-colour
            // shader.
            lr.startColor = stroke.color;
            lr.endColor = stroke.color;
        }

        // Shared fallback material if nothing is assigned in the Inspector, so the
        // tool still draws out of the box. Built once and reused.
        private Material _fallbackMaterial;
        private Material FallbackMaterial
        {
            get
            {
                if (_fallbackMaterial == null)
                {
                    // Prefer the project's wax stroke shader, then fall back to
                    // vertex-colour shaders.
                    Shader sh = Shader.Find("BatikVR/WaxStroke");
                    if (sh == null) sh = Shader.Find("Sprites/Default");
                    if (sh == null) sh = Shader.Find("Universal Render Pipeline/Unlit");
                    if (sh == null) sh = Shader.Find("Unlit/Color");

                    // If none of the shaders is found, sh is null when passed to the Material
                    // constructor.
                    _fallbackMaterial = new Material(sh);
                    _fallbackMaterial.name = "BatikStrokeFallback";
                    // Shaders that multiply a _BaseColor/_Color by vertex color need
                    // a white base to let the stroke color show through unchanged.
                    if (_fallbackMaterial.HasProperty("_BaseColor"))
                        _fallbackMaterial.SetColor("_BaseColor", Color.white);
                    if (_fallbackMaterial.HasProperty("_Color"))
                        _fallbackMaterial.SetColor("_Color", Color.white);

                }
                return _fallbackMaterial;
            }
        }
    }
}
