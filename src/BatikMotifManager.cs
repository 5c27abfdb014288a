using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BatikVR
{
    /// <summary>
    /// Pick which motif is shown on the fabric. The selected motif's texture is
    /// applied to the cloth material, and an optional UI picker of swatches is built.
    /// </summary>
    public class BatikMotifManager : MonoBehaviour
    {
        [Header("Motif database")]
        [Tooltip("Fill this with your Batik/Motif Data assets. Order = order shown.")]
        [SerializeField] private List<BatikMotifData> motifs = new List<BatikMotifData>();

        [Header("Target fabric material")]
        [SerializeField] private Renderer fabricRenderer;

        [Tooltip("Material texture property to set. URP Lit/Unlit = _BaseMap.")]
        [SerializeField] private string textureProperty = "_BaseMap";

        [Header("Orientation")]
        [Tooltip("Mirror the motif horizontally (flip U).")]
        [SerializeField] private bool flipU = false;

        [Tooltip("Flip the motif vertically (flip V) — fixes an upside-down cloth.")]
        [SerializeField] private bool flipV = true;

        [Tooltip("Apply this motif index on Start (-1 = leave the material as-is).")]
        [SerializeField] private int defaultMotifIndex = -1;

        [Header("UI picker (optional auto-build)")]
        [Tooltip("Parent (with a Grid/Layout Group) the motif buttons are spawned under.")]
        [SerializeField] private Transform swatchContainer;

        [Tooltip("Optional button prefab (Button + Image). If empty, a plain one is generated.")]
        [SerializeField] private GameObject swatchPrefab;

        [SerializeField] private float generatedSwatchSize = 90f;

        [Header("Selection feedback")]
        [SerializeField] private float selectedScale = 1.12f;
        [SerializeField] private Color selectedOutline = new Color(1f, 0.85f, 0.4f, 1f);

        /// <summary>
        /// -1 until the first successful SelectMotif; Step treats it as the start of the list.
        /// </summary>
        public int CurrentIndex { get; private set; } = -1;
        public BatikMotifData Current { get; private set; }

        public IReadOnlyList<BatikMotifData> Motifs => motifs;
        public event Action<BatikMotifData> OnMotifSelected;

        private readonly List<GameObject> _spawned = new List<GameObject>();
        private readonly List<Outline> _outlines = new List<Outline>();
        private readonly List<Sprite> _generatedSprites = new List<Sprite>();

        private Material _mat;

        // ---------------------------------------------------------------
        // lifecycle
        // ---------------------------------------------------------------
        void Start()
        {
            if (swatchContainer != null)
                BuildSwatches();

            // An index outside the list is ignored silently and the material is left unchanged.
            if (defaultMotifIndex >= 0 && defaultMotifIndex < motifs.Count)
                SelectMotif(defaultMotifIndex);
        }

        void OnDestroy()
        {
            // Free the sprites we created so they don't linger after the picker is gone.
            foreach (var s in _generatedSprites)
                if (s != null) Destroy(s);
        }

        // ---------------------------------------------------------------
        // public API
        // ---------------------------------------------------------------

        /// <summary>Apply motif <paramref name="index"/> to the fabric and mark it current.</summary>
        public void SelectMotif(int index)
        {
            if (index < 0 || index >= motifs.Count)
                return;

            // Apply may return early for a missing texture, yet the motif still becomes current
            // and the event fires, so listeners always see the selection.
            Apply(motifs[index]);
            CurrentIndex = index;
            Current = motifs[index];
            RefreshSelectionVisual();
            OnMotifSelected?.Invoke(Current);
        }

        /// <summary>Select by motif name (used when loading a saved design).</summary>
        public void SelectByName(string motifName)
        {
            if (string.IsNullOrEmpty(motifName))
                return;

            for (int i = 0; i < motifs.Count; i++)
            {
                if (motifs[i] != null && motifs[i].motifName == motifName)
                {
                    SelectMotif(i);
                    return;
                }
            }
        }

        /// <summary>Go to the next motif, wrapping around the list.</summary>
        public void Next() => Step(1);

        /// <summary>Go to the previous motif, wrapping around the list.</summary>
        public void Previous() => Step(-1);

        private void Step(int dir)
        {
            if (motifs.Count == 0)
                return;

            int i = CurrentIndex < 0 ? 0 : CurrentIndex + dir;
            // Example with 4 motifs: index -1 becomes ((-1 % 4) + 4) % 4 = 3.
            i = ((i % motifs.Count) + motifs.Count) % motifs.Count; // safe modulo for negatives
            SelectMotif(i);
        }

        /// <summary>Identifier saved with a design — the motif's stable name.</summary>
        public string CurrentMotifId => Current != null ? Current.motifName : string.Empty;

        // ---------------------------------------------------------------
        // internals
        // ---------------------------------------------------------------
        Material Mat()
        {
            if (_mat == null && fabricRenderer != null)
                _mat = fabricRenderer.material;
            return _mat;
        }

        void Apply(BatikMotifData m)
        {
            var mat = Mat();
            if (mat == null || m == null || m.texture == null)
                return;

            var scale = m.tiling;
            var offset = Vector2.zero;

            // Mirror the motif by flipping its UVs (works regardless of texture import settings).
            if (flipU)
            {
                scale.x = -scale.x;
                // Negating the scale maps UV 0..1 to 0..-tiling; an offset equal to tiling shifts
                // it back. Example: tiling 2 gives 2 - 2u, which still spans 2..0.
                offset.x = m.tiling.x;
            }
            if (flipV)
            {
                scale.y = -scale.y;
                offset.y = m.tiling.y;
            }

            SetMap(mat, textureProperty, m.texture, scale, offset);

            // Also set _MainTex when it exists and is distinct, so both
            // the URP shader (_BaseMap) and the built-in shader (_MainTex) update.
            if (textureProperty != "_MainTex")
                SetMap(mat, "_MainTex", m.texture, scale, offset);
        }

        static void SetMap(Material mat, string prop, Texture tex, Vector2 scale, Vector2 offset)
        {
            // Shaders without this property are skipped, so both maps can be written without
            // checking the shader type.
            if (!mat.HasProperty(prop))
                return;
            mat.SetTexture(prop, tex);
            mat.SetTextureScale(prop, scale);
            mat.SetTextureOffset(prop, offset);
        }

        // ---------------------------------------------------------------
        // UI picker
        // ---------------------------------------------------------------
        void BuildSwatches()
        {
            ClearSwatches();

            // Null entries get no swatch but a null placeholder, so swatch positions keep matching
            // motif indices for the selection highlight and outlines.
            for (int i = 0; i < motifs.Count; i++)
            {
                var m = motifs[i];
                if (m == null)
                {
                    _spawned.Add(null);
                    _outlines.Add(null);
                    continue;
                }

                GameObject go;
                if (swatchPrefab != null)
                {
                    go = Instantiate(swatchPrefab, swatchContainer);
                }
                else
                {
                    // No prefab? Generate one so the manager still works out of the box.
                    go = CreateDefaultSwatch(swatchContainer);
                }

                go.name = "Motif_" + m.motifName;
                go.SetActive(true);
                _spawned.Add(go);

                // Put the thumbnail on it (prefer a child explicitly named like a motif image)
                var img = ResolveImage(go);
                if (img != null)
                {
                    img.sprite = SpriteFor(m);
                    img.color = Color.white;
                    img.preserveAspect = true;
                }

                // Selection outline (only kicks in when selectedOutline alpha > 0)
                Outline outline = null;
                if (img != null)
                {
                    // Unity's overloaded null check, so a placeholder or destroyed Outline counts as
                    // missing (the ?? operator would bypass it).
                    outline = img.GetComponent<Outline>();
                    if (outline == null)
                        outline = img.gameObject.AddComponent<Outline>();
                    outline.effectDistance = new Vector2(4f, 4f);
                    outline.enabled = false;
                }
                // Null is added too, so that this list stays aligned with _spawned by position.
                _outlines.Add(outline);

                // Click -> choose this motif
                var button = go.GetComponentInChildren<Button>();
                if (button != null)
                {
                    // The index is copied per iteration because the lambda would otherwise capture
                    // the shared loop variable.
                    int captured = i; // closure variable must be copied, not shared
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => SelectMotif(captured));
                }
            }

            RefreshSelectionVisual();
        }

        GameObject CreateDefaultSwatch(Transform parent)
        {
            var go = new GameObject("Motif",
                typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);

            var rt = (RectTransform)go.transform;
            rt.sizeDelta = new Vector2(generatedSwatchSize, generatedSwatchSize);

            var img = go.GetComponent<Image>();
            img.color = Color.white; // will be replaced by motif sprite
            var btn = go.GetComponent<Button>();
            btn.targetGraphic = img;

            return go;
        }

        Sprite SpriteFor(BatikMotifData m)
        {
            if (m.previewSprite != null)
                return m.previewSprite;

            // Turn the motif texture into a sprite for the UI (pivot at centre).
            if (m.texture != null)
            {
                var s = Sprite.Create(m.texture,
                    new Rect(0, 0, m.texture.width, m.texture.height),
                    new Vector2(0.5f, 0.5f), 100f);
                // Tracked so OnDestroy can free them; sprites built from Sprite.Create are not
                // released together with the UI.
                _generatedSprites.Add(s);
                return s;
            }
            return null;
        }

        static Image ResolveImage(GameObject go)
        {
            // Prefer a child explicitly named like a motif/preview image.
            // Never match mere containers named "*Button*" — the outer Button is also an Image.
            var images = go.GetComponentsInChildren<Image>(true);
            foreach (var img in images)
            {
                string n = img.gameObject.name.ToLowerInvariant();
                if (n.Contains("motif") || n.Contains("thumb") || n.Contains("icon") || n.Contains("image"))
                    return img;
            }
            // With no name match, the first Image found is used, which may be the root button
            // itself.
            return images.Length > 0 ? images[0] : null;
        }

        void RefreshSelectionVisual()
        {
            for (int i = 0; i < _spawned.Count; i++)
            {
                bool selected = (i == CurrentIndex);

                if (_spawned[i] != null)
                {
                    float s = selected ? selectedScale : 1f;
                    _spawned[i].transform.localScale = new Vector3(s, s, s);
                }

                if (i < _outlines.Count && _outlines[i] != null)
                {
                    // An alpha of zero disables the outline completely instead of drawing it
                    // invisibly.
                    bool on = selected && selectedOutline.a > 0f;
                    _outlines[i].enabled = on;
                    if (on)
                        _outlines[i].effectColor = selectedOutline;
                }
            }
        }

        void ClearSwatches()
        {
            for (int i = 0; i < _spawned.Count; i++)
            {
                if (_spawned[i] != null)
                    Destroy(_spawned[i]);
            }
            // Outlines lived on the destroyed swatches, so only the list needs clearing.
            _spawned.Clear();
            _outlines.Clear();
        }
    }
}
