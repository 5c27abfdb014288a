/*
 * Unit tests that pin down the rules beneath the jobs: stroke geometry and serialisation, an
 * unreadable save file, wax bounds and change events, pattern and motif stepping, and wax-gated
 * mouse drawing. Scene-based tests drive a built scene through scripted `Run` commands and read
 * its text output, while the others build objects directly and set private fields through `Set`.
 */
using System.IO;
using BatikHost;
using TMPro;
using UnityEngine;
using Xunit;
using static BatikVR.Tests.JobTests;

namespace BatikVR.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void DrawingSystem_StrokesLieFlatAndUndistortedOnATiltedScaledCloth()
        {
            Engine.Reset();
            var cloth = new GameObject("Cloth");
            // The tilt and the uneven scale make any mix-up between world and cloth-local space
            // show up as a wrong position or length.
            cloth.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -0.5f, 0.866f), new Vector3(0f, 0.866f, 0.5f));
            cloth.transform.localScale = new Vector3(1.2f, 1f, 0.6f);
            var fabric = cloth.AddComponent<BatikFabric>();
            var drawing = new GameObject("Drawing").AddComponent<BatikDrawingSystem>();
            Set(drawing, "canvasFabric", fabric);
            Vector3 normal = fabric.SurfaceNormalWorld;
            Vector3 a = cloth.transform.TransformPoint(new Vector3(0.1f, 0f, 0.2f));
            Vector3 b = cloth.transform.TransformPoint(new Vector3(0.1f, 0f, 0.3f));

            drawing.StartStroke(fabric);
            // The three points sit 5 cm above the surface, then 6% of the way towards b, then 2 cm
            // below it. The middle point is rejected as too close to the first, and the
            // off-surface points are still accepted.
            Assert.True(drawing.AppendPoint(a + normal * 0.05f));
            Assert.False(drawing.AppendPoint(a + (b - a) * 0.06f));
            Assert.True(drawing.AppendPoint(b - normal * 0.02f));
            drawing.EndStroke();
            var stroke = drawing.Strokes[0];
            // On the surface, lifted 1 mm, and a local unit is a metre along the cloth.
            Assert.True(Vector3.Distance(a + normal * 0.001f, fabric.LocalToWorld(stroke.localPoints[0])) < 1e-4f);
            // Local z is scaled by 0.6, so a and b are 0.06 m apart in the world, and the stored
            // local points must keep that distance.
            Assert.Equal(Vector3.Distance(a, b), Vector3.Distance(stroke.localPoints[0], stroke.localPoints[1]), 4);

            // A stroke with no points is dropped, but a stroke with one appended point is kept and
            // reports two points.
            drawing.StartStroke(fabric);
            drawing.EndStroke();
            Assert.Equal(1, drawing.StrokeCount);
            drawing.StartStroke(fabric);
            drawing.AppendPoint(a);
            drawing.EndStroke();
            Assert.Equal(2, drawing.Strokes[1].PointCount);

            // The colour is given alpha 0, yet it comes back as 33 66 99 FF. That is 0.2, 0.4 and
            // 0.6 times 255 with full opacity.
            drawing.SetStrokeColor(new Color(0.2f, 0.4f, 0.6f, 0f));
            drawing.SetStrokeWidth(0.02f);
            drawing.StartStroke(fabric);
            drawing.AppendPoint(b);
            drawing.EndStroke();
            // The JSON is taken before the undo, so it holds all three strokes.
            string json = JsonUtility.ToJson(drawing.CollectDesignData());
            drawing.UndoLastStroke();
            Assert.Equal(2, drawing.StrokeCount);

            // Rebuilding with true yields three strokes, not the two left plus three loaded, so
            // the existing strokes are replaced.
            drawing.RebuildFromData(JsonUtility.FromJson<BatikDesignData>(json), true);
            Assert.Equal(3, drawing.StrokeCount);
            var rebuilt = drawing.Strokes[2];
            Assert.Equal("336699FF", ColorUtility.ToHtmlStringRGBA(rebuilt.color));
            Assert.Equal(0.02f, rebuilt.width);
            // The first stroke survives the round trip to five decimals in x and y.
            Assert.Equal(stroke.localPoints[1].x, drawing.Strokes[0].localPoints[1].x, 5);
            Assert.Equal(stroke.localPoints[1].y, drawing.Strokes[0].localPoints[1].y, 5);
        }

        [Fact]
        public void SaveAndLoad_AnUnreadableFileGivesNoDesignsAndIsNotOverwritten()
        {
            var s = Scene();
            Assert.Contains("load list: 0 row(s)", Run(s, "click LoadButton", "show"));
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(BatikSaveSystem.FilePath, "{ not json");
            var errors = new StringWriter();
            var stderr = System.Console.Error;
            // Standard error is redirected so the test can check the failure messages, and it is
            // restored in finally even if an assertion throws.
            System.Console.SetError(errors);
            try
            {
                Run(s, "click SaveButton", "click LoadButton");
                Assert.Empty(s.LoadSystem.ListDesigns());
                Assert.False(s.LoadSystem.DeleteDesign("any"));
            }
            finally { System.Console.SetError(stderr); }
            Assert.Contains("Save failed", errors.ToString());
            Assert.Contains("Cannot read saved designs", errors.ToString());
            // The failed save leaves the corrupt file byte for byte as it was.
            Assert.Equal("{ not json", File.ReadAllText(BatikSaveSystem.FilePath));
        }

        [Fact]
        public void CantingController_StaysWithinBoundsAndReportsChanges()
        {
            Engine.Reset();
            var cantingObject = new GameObject("Canting");
            // Both objects start inactive, so their references can be set before they run.
            cantingObject.SetActive(false);
            var canting = cantingObject.AddComponent<CantingController>();
            var readoutObject = new GameObject("Readout", typeof(RectTransform));
            readoutObject.SetActive(false);
            var readout = readoutObject.AddComponent<WaxProgressUI>();
            var label = new GameObject("Percent", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
            Set(readout, "canting", canting);
            Set(readout, "percentText", label);
            readoutObject.SetActive(true);
            Assert.Equal("100%", label.text);
            cantingObject.SetActive(true);

            int events = 0;
            canting.WaxChanged += _ => events++;
            // Filling wax that is already full raises no event.
            canting.FillWax();
            Assert.Equal(0, events);
            // Using 30 units shows 70%, so a full supply here is 100 units.
            canting.ConsumeWax(30f);
            Assert.Equal("70%", label.text);
            canting.ConsumeWax(500f);
            Assert.False(canting.HasWax());
            Assert.Equal(0f, canting.GetWaxPercentage());
            // Using wax when it is already empty raises no event, so the count stays at two.
            canting.ConsumeWax(1f);
            Assert.Equal(2, events);
            // Adding more than the capacity clamps the level to full.
            canting.AddWax(500f);
            Assert.Equal(1f, canting.GetWaxPercentage());
            Assert.Equal(3, events);
        }

        [Fact]
        public void PatternManager_WithoutWrapAroundStopsAtTheEnds()
        {
            var s = Scene();
            Set(s.Patterns, "wrapAround", false);
            // Without wrap-around, Previous on the first pattern stays at 1, and three Next clicks
            // from 1 stop at 3.
            Assert.Contains("(1 / 3)", Run(s, "click PatternPrevious", "show"));
            Assert.Contains("(3 / 3)", Run(s, "click PatternNext", "click PatternNext", "click PatternNext", "show"));
        }

        [Fact]
        public void MotifManager_FlipsAndTilesTheTexture()
        {
            var s = Scene();
            Set(s.Motifs, "flipU", true);
            Set(s.Motifs, "flipV", false);
            // flipU makes the u scale negative (-3), and the offset of 3 shifts the mirrored tiles
            // back into range.
            Assert.Contains("motif: Truntum (texture Truntum, scale (-3.00, 1.50), offset (3.00, 0.00))",
                Run(s, "click MotifPrevious", "show"));
        }

        [Fact]
        public void MouseDrawing_WithRequireWaxWaitsForWax()
        {
            var s = Scene();
            Set(s.MouseDrawing, "requireWax", true);
            s.Canting.ConsumeWax(100f);
            // With no wax, pressing and dragging starts no stroke.
            Run(s, "mouse 640 360", "down", "mouse 660 360");
            Assert.Equal(0, s.Drawing.StrokeCount);
            Assert.False(s.Drawing.IsDrawing);

            s.Canting.FillWax();
            Run(s, "mouse 680 360", "wait 9", "up");
            Assert.Single(s.Drawing.Strokes);
            // Ten frames pass, the move plus nine waits, and each uses 5 × FrameTime of the
            // 100-unit supply.
            Assert.Equal(1f - 10 * 5f * BatikScene.FrameTime / 100f, s.Canting.GetWaxPercentage(), 4);
        }
    }
}
