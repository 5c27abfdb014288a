using UnityEngine;

namespace BatikVR
{
    /// <summary>
    /// One motif / pattern choice the player can select. Create several of these
    /// as assets (Right-click → Create → Batik → Motif) and assign them to
    /// <see cref="BatikMotifManager"/>.
    /// </summary>
    [CreateAssetMenu(fileName = "Batik_Motif", menuName = "Batik/Motif Data")]
    public class BatikMotifData : ScriptableObject
    {
        [Tooltip("Texture applied to the fabric material's base map (the cloth pattern).")]
        public Texture2D texture;

        [Tooltip("Optional thumbnail for the UI picker. If empty, the texture is shown.")]
        public Sprite previewSprite;

        [TextArea]
        public string description;

        /// <summary>
        /// Renaming this after designs exist orphans their saved strokes, because the per-motif
        /// file and cache key are derived from it.
        /// </summary>
        [Tooltip("Stable name — also used as the id saved with a design.")]
        public string motifName = "Motif";

        /// <summary>
        /// Negative components from the flip options are applied later in the manager; keep these
        /// positive here.
        /// </summary>
        [Tooltip("How many times the motif repeats across the cloth (UV tiling).")]
        public Vector2 tiling = Vector2.one;
    }
}
