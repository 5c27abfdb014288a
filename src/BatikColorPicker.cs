/*
 * Keeps the current colour as hue, saturation and value, and turns pointer drags over two images
 * into changes of that colour. ColorPickerDragArea components on the square and the hue bar report
 * 0..1 positions. The handlers write those positions into the HSV fields and call UpdateAll, which
 * refreshes the preview, hex text and cursors and pushes the colour to the drawing system. The hue
 * bar texture is drawn once in Awake. The square texture is redrawn whenever hue changes, because
 * its shading depends on hue. Start can seed the state from the drawing system's stroke colour
 * before the first draw.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BatikVR
{
    /// <summary>
    /// World-space HSV colour picker UI - sets BatikDrawingSystem.StrokeColor.
    ///
    /// Component on a GameObject that contains:
    ///   * the Saturation/Value square image + its thin SVCursor child (a RectTransform),
    ///   * the Hue bar image + its thin HueCursor child (a RectTransform),
    ///   * optionally a preview Image of the chosen colour and a TMP_Text hex readout.
    /// Each image gets a <see cref="ColorPickerDragArea"/> (auto-added) that forwards
    /// pointer-down / drag positions (0..1 UV) to this component.
    ///
    /// Selecting a colour calls drawingSystem.SetStrokeColor(...) so the next
    /// BeginStroke() bakes it into the stroke.
    /// </summary>
    public class BatikColorPicker : MonoBehaviour
    {
        [Header("Systems")]
        [SerializeField] private BatikDrawingSystem drawingSystem;

        [Header("Saturation / Value square")]
        [SerializeField] private RawImage svImage;
        [SerializeField] private RectTransform svCursor;

        [Header("Hue bar (vertical)")]
        [SerializeField] private RawImage hueImage;
        [SerializeField] private RectTransform hueCursor;

        [Header("Feedback (optional)")]
        [SerializeField] private Image preview;
        [SerializeField] private TMP_Text hexLabel;

        [Header("Behaviour")]
        [Tooltip("Open the picker on the colour the drawing system currently uses.")]
        [SerializeField] private bool initFromDrawingColor = true;
        /// <summary>
        /// Pixels per side of the square texture. The 16 minimum keeps the (resolution - 1)
        /// divisors in the texture builders above zero.
        /// </summary>
        [SerializeField, Range(16, 256)] private int svResolution = 64;
        [SerializeField, Range(16, 256)] private int hueResolution = 64;

        // current state: hue in [0,1], S/V in [0,1]
        private float _h;
        /// <summary>
        /// With _h at 0 and S/V at 1, the picker opens on pure red if it is not seeded from the
        /// drawing colour.
        /// </summary>
        private float _s = 1f;
        private float _v = 1f;
        /// <summary>
        /// Both textures are created and owned here, and released in OnDestroy.
        /// </summary>
        private Texture2D _svTex;
        private Texture2D _hueTex;

        public Color CurrentColor => Color.HSVToRGB(_h, _s, _v);

        // ------------------------------------------------------------------ unity

        private void Awake()
        {
            // Hooked in Awake so drag events are forwarded before Start runs.
            HookArea(svImage, OnSVChanged);
            HookArea(hueImage, OnHueChanged);

            // The hue bar does not depend on the current colour, so one build is enough.
            BuildHueTexture();
        }

        private void Start()
        {
            if (initFromDrawingColor && drawingSystem != null)
                Color.RGBToHSV(drawingSystem.StrokeColor, out _h, out _s, out _v);

            // Runs after the HSV seeding so the square matches the starting hue.
            RebuildSVTexture();
            UpdateAll(apply: true);
        }

        private void OnDestroy()
        {
            if (_svTex != null) Destroy(_svTex);
            if (_hueTex != null) Destroy(_hueTex);
        }

        // ------------------------------------------------------------------ public API

        /// <summary>Set the colour from raw HSV (all components 0..1).</summary>
        public void SelectHSV(float h, float s, float v)
        {
            _h = Mathf.Clamp01(h);
            _s = Mathf.Clamp01(s);
            _v = Mathf.Clamp01(v);
            RebuildSVTexture();     // square depends on hue
            UpdateAll(apply: true);
        }

        /// <summary>Set the colour from an RGB Color (convenience).</summary>
        public void SetColor(Color c)
        {
            Color.RGBToHSV(c, out _h, out _s, out _v);
            RebuildSVTexture();
            UpdateAll(apply: true);
        }

        // ------------------------------------------------------------------ input wiring

        private static void HookArea(RawImage img, Action<Vector2> cb)
        {
            if (img == null) return;
            // Pointer events reach the drag area only if the image takes raycasts.
            img.raycastTarget = true;
            var area = img.GetComponent<ColorPickerDragArea>();
            if (area == null) area = img.gameObject.AddComponent<ColorPickerDragArea>();
            // Removing before adding keeps a repeated hook on the same image from subscribing
            // twice. Removing a handler that was never added does nothing.
            area.ValueChanged -= cb;
            area.ValueChanged += cb;
        }

        private void OnSVChanged(Vector2 uv)
        {
            // The drag area already clamps uv to 0..1, so no clamp is needed here.
            _s = uv.x;
            _v = uv.y;
            UpdateAll(apply: true);
        }

        private void OnHueChanged(Vector2 uv)
        {
            _h = Mathf.Clamp01(uv.y);   // vertical bar → Y axis
            RebuildSVTexture();          // square background must match the new hue
            UpdateAll(apply: true);
        }

        // ------------------------------------------------------------------ view

        private void UpdateAll(bool apply)
        {
            var c = CurrentColor;

            if (preview != null) preview.color = c;
            // Gives six hex digits with no alpha, e.g. pure red shows "#FF0000".
            if (hexLabel != null) hexLabel.text = "#" + ColorUtility.ToHtmlStringRGB(c);

            PositionCursors();

            if (apply && drawingSystem != null)
                drawingSystem.SetStrokeColor(c);
        }

        private void PositionCursors()
        {
            if (svCursor != null && svImage != null)
            {
                var rect = svImage.rectTransform.rect;
                // These values are offsets from the cursor's anchor. Example: s=0.5, v=1 on a
                // 200x200 square gives (100, 200), the top-centre point when the anchor sits at
                // the lower-left corner.
                svCursor.anchoredPosition = new Vector2(_s * rect.width, _v * rect.height);
            }
            if (hueCursor != null && hueImage != null)
            {
                var rect = hueImage.rectTransform.rect;
                // Keeps the cursor's x so only its height follows the hue.
                var pos = hueCursor.anchoredPosition;
                hueCursor.anchoredPosition = new Vector2(pos.x, _h * rect.height);
            }
        }

        private void BuildHueTexture()
        {
            if (hueImage == null) return;
            // A texture of matching height is reused and just repainted.
            if (_hueTex == null || _hueTex.height != hueResolution)
            {
                _hueTex = new Texture2D(1, hueResolution, TextureFormat.RGB24, false)
                {
                    name = "HueBar",
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = FilterMode.Bilinear
                };
            }
            var px = new Color[hueResolution];
            for (int y = 0; y < hueResolution; y++)
                px[y] = Color.HSVToRGB(y / (float)(hueResolution - 1), 1f, 1f);
            _hueTex.SetPixels(px);
            _hueTex.Apply();
            hueImage.texture = _hueTex;
        }

        private void RebuildSVTexture()
        {
            if (svImage == null) return;
            int w = svResolution, hgt = svResolution;
            // The width check alone is enough here because the square's width and height are
            // always equal.
            if (_svTex == null || _svTex.width != w)
            {
                _svTex = new Texture2D(w, hgt, TextureFormat.RGB24, false)
                {
                    name = "SVSquare",
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = FilterMode.Bilinear
                };
            }
            var px = new Color[w * hgt];
            for (int y = 0; y < hgt; y++)
            {
                // Value grows upward and saturation grows to the right, matching the cursor
                // placement. The index y*w+x fills rows from the bottom, which is the order
                // SetPixels expects.
                float v = y / (float)(hgt - 1);
                for (int x = 0; x < w; x++)
                {
                    float s = x / (float)(w - 1);
                    px[y * w + x] = Color.HSVToRGB(_h, s, v);
                }
            }
            _svTex.SetPixels(px);
            _svTex.Apply();
            svImage.texture = _svTex;
        }
    }
}
