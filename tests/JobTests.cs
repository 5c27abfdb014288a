/*
 * Drives the Batik scene through text commands, one xUnit fact for each job, and checks its
 * strokes, wax level, panels, saved designs and shown text. Each test builds a fresh BatikScene
 * over its own temporary folder through Scene. It then feeds commands such as mouse, down, up,
 * hand, wait, click, slide, type, call and show through Run, which joins their replies so a test
 * can search what show prints. Set reaches a private field by reflection to change a component's
 * setting, and SavedFile reads back the JSON that saving writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BatikHost;
using BatikVR;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BatikVR.Tests
{
    /// <summary>One test a job of ../shared/JOBS.md, driven through the start's scene and commands.</summary>
    public class JobTests
    {
        /// <summary>
        /// Each call gets a new folder named by a fresh GUID under the temp path, so one test's
        /// saves never reach another; pass dir to open a second scene over data already saved.
        /// </summary>
        internal static BatikScene Scene(string dir = null) =>
            new BatikScene(dir ?? Path.Combine(Path.GetTempPath(), "batik-tests", Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Executes the lines in order and joins the text each command returns, so the reply of a
        /// trailing show can be searched with Assert.Contains.
        /// </summary>
        internal static string Run(BatikScene s, params string[] lines) => string.Concat(lines.Select(s.Execute));

        /// <summary>
        /// A wrong name makes GetField return null and the call throw, so field must match the
        /// component's private instance field exactly.
        /// </summary>
        internal static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// Parses the whole save file on each call, so it reflects the latest save or delete.
        /// </summary>
        private static BatikDesignList SavedFile() =>
            JsonUtility.FromJson<BatikDesignList>(File.ReadAllText(BatikSaveSystem.FilePath));

        // The cloth's centre is at screen (640, 360); the clear-confirm panel opens over it.
        private static void Tap(BatikScene s, int x, int y) => Run(s, $"mouse {x} {y}", "down", "up");

        [Fact]
        public void Job01_MouseDrawsOnTheCloth()
        {
            var s = Scene();
            // The press and the two moves while held are expected to give the single three-point
            // stroke checked below.
            Run(s, "mouse 640 360", "down", "mouse 700 380", "mouse 760 400", "up", "wait 30");
            var stroke = Assert.Single(s.Drawing.Strokes);
            Assert.Equal(3, stroke.PointCount);
            Vector3 last = s.Cloth.LocalToWorld(stroke.localPoints[2]);
            // Every point, mapped back through the cloth, is expected to sit 1 mm above the world
            // plane, to four decimals.
            Assert.All(stroke.localPoints, p => Assert.Equal(0.001f, s.Cloth.LocalToWorld(p).y, 4));
            // The desktop canting hovers 15 mm over the cloth's top face under the cursor.
            Assert.Equal(0.005f + 0.015f, s.DesktopTip.position.y, 3);
            Assert.Equal(last.x, s.DesktopTip.position.x, 3);

            // A tap is a press and release with no move, expected to make a two-point stroke.
            Tap(s, 500, 300);
            Assert.Equal(2, s.Drawing.Strokes[1].PointCount);
            Tap(s, 1180, 470); // over the wax pot, off the cloth
            Assert.Equal(2, s.Drawing.StrokeCount);

            // With the clear-confirm panel open over the cloth, a tap there must not start a
            // stroke, so the count stays at two.
            Run(s, "click ClearButton");
            Tap(s, 640, 400);
            Assert.Equal(2, s.Drawing.StrokeCount);
        }

        [Fact]
        public void Job02_VrCantingDrawsWhileTouchingAndHasWax()
        {
            var s = Scene();
            // Three touching hand samples: the expected level 1 - 3 * 0.1 / 100 = 0.997 reads as
            // three spends of 0.1 from a full 100.
            Run(s, "hand 0.1 0 0", "hand 0.2 0 0", "hand 0.3 0 0.1");
            Assert.True(s.Drawing.IsDrawing);
            Assert.True(Vector3.Distance(new Vector3(0.3f, 0.001f, 0.1f), s.ContactCursor.position) < 1e-4f);
            Assert.Equal(1f - 3 * 0.1f / 100f, s.Canting.GetWaxPercentage(), 5);

            // Raising the hand to y 0.3 breaks contact, so the stroke closes with its three points
            // and the contact cursor hides.
            Run(s, "hand 0.3 0.3 0.1");
            Assert.False(s.Drawing.IsDrawing);
            Assert.Equal(3, Assert.Single(s.Drawing.Strokes).PointCount);
            Assert.False(s.ContactCursor.gameObject.activeSelf);

            // Leaves only 0.05 of wax: touching again is expected to give a second stroke already
            // ended three frames later, and a further lift and touch adds none.
            s.Canting.ConsumeWax(s.Canting.GetWaxPercentage() * 100f - 0.05f);
            Run(s, "hand 0 0 0", "wait 3");
            Assert.False(s.Drawing.IsDrawing);
            Assert.Equal(2, s.Drawing.StrokeCount);
            Run(s, "hand 0 0.3 0", "hand -0.2 0 0", "wait 3");
            Assert.Equal(2, s.Drawing.StrokeCount);
        }

        [Fact]
        public void Job03_ContainerRefillsTheCanting()
        {
            var s = Scene();
            s.Canting.ConsumeWax(50f);
            Run(s, "hand 0.9 0.05 0.2", "wait 1");
            Assert.Equal(1f, s.Canting.GetWaxPercentage());

            Run(s, "hand 0.9 0.3 0.2");
            s.Canting.ConsumeWax(10f);
            Run(s, "hand 0.9 0.05 0.2", "wait 2");
            Assert.Equal(0.9f, s.Canting.GetWaxPercentage(), 5);
            Run(s, "wait 25");
            Assert.Equal(1f, s.Canting.GetWaxPercentage());

            Run(s, "hand 0.9 0.3 0.2");
            // Switches the container from filling at once to gradual filling.
            Set(s.Container, "instantFill", false);
            s.Canting.ConsumeWax(50f);
            Run(s, "hand 0.9 0.05 0.2", "wait 10");
            // Ten frames at 80 units a second on top of the 50 left, out of 100: 0.5 + 10 * 80 *
            // FrameTime / 100.
            Assert.Equal(0.5f + 10 * 80f * BatikScene.FrameTime / 100f, s.Canting.GetWaxPercentage(), 4);
        }

        [Fact]
        public void Job04_WaxLevelIsShown()
        {
            var s = Scene();
            s.Canting.ConsumeWax(25f);
            Assert.Contains("wax: 75% (slider 0.750, fill 0.750)", Run(s, "show"));

            var readout = UnityEngine.Object.FindFirstObjectByType<WaxProgressUI>();
            // The readout is expected to clamp to 0..1: 1.7 shows as 100% and -0.4 as 0%.
            readout.UpdateWaxProgress(1.7f);
            Assert.Contains("wax: 100% (slider 1.000, fill 1.000)", Run(s, "show"));
            readout.UpdateWaxProgress(-0.4f);
            Assert.Contains("wax: 0% (slider 0.000, fill 0.000)", Run(s, "show"));
        }

        [Fact]
        public void Job05_ColourPickerSetsTheStrokeColour()
        {
            var s = Scene();
            // Hue bar at x 235..265, y 440..640; the square at x 20..220, y 440..640.
            Run(s, "mouse 100 540", "down", "mouse 300 700", "up", "mouse 250 540", "down", "up");
            Assert.Contains("colour: #00FFFF (preview #00FFFF)", Run(s, "show"));
            // Pressing on the bar and dragging below its bottom edge clamps the hue to red.
            Run(s, "down", "mouse 250 300", "up");
            Assert.Contains("colour: #FF0000 (preview #FF0000)", Run(s, "show"));

            Tap(s, 640, 360);
            Color c = Assert.Single(s.Drawing.Strokes).color;
            Assert.Equal((1f, 0f, 0f), (c.r, c.g, c.b));
        }

        [Fact]
        public void Job06_WidthSliderSetsTheLineWidth()
        {
            var s = Scene();
            // The slider works in metres and shows millimetres: 0.0125 m is 12.5 mm and becomes
            // the next stroke's width.
            Run(s, "slide WidthSlider 0.0125");
            Assert.Contains("width: 12.5 mm", Run(s, "show"));
            Tap(s, 640, 360);
            Assert.Equal(0.0125f, Assert.Single(s.Drawing.Strokes).width);

            // 50 mm is expected to be capped at 30 mm, a drawing width of 0.03 m.
            Run(s, "call BatikWidthSlider.SetMillimetres 50");
            Assert.Contains("width: 30.0 mm", Run(s, "show"));
            Assert.Equal(0.03f, s.Drawing.StrokeWidth);
        }

        [Fact]
        public void Job07_UndoRemovesTheNewestStroke()
        {
            var s = Scene();
            Tap(s, 600, 300);
            Tap(s, 700, 400);
            // Undo drops the newest stroke, stroke_1; the two further undos, the second on an
            // empty drawing, leave none.
            Run(s, "click UndoButton");
            Assert.Equal("stroke_0", Assert.Single(s.Drawing.Strokes).id);
            Run(s, "click UndoButton", "click UndoButton");
            Assert.Equal(0, s.Drawing.StrokeCount);
        }

        [Fact]
        public void Job08_ClearAsksFirst()
        {
            var s = Scene();
            Tap(s, 600, 300);
            Tap(s, 700, 300);
            Assert.Contains("panels: clear confirm open", Run(s, "click ClearButton", "show"));
            Run(s, "click ClearConfirmNo");
            Assert.Contains("panels: clear confirm closed", Run(s, "show"));
            Assert.Equal(2, s.Drawing.StrokeCount);
            Run(s, "click ClearButton", "click ClearConfirmYes");
            Assert.Equal(0, s.Drawing.StrokeCount);
        }

        [Fact]
        public void Job09_SaveStoresTheDesign()
        {
            var s = Scene();
            Tap(s, 600, 300);
            // Saved with the default motif Parang and pattern Parang Rusak, a 1.2 by 0.6 canvas
            // and the tap's two-point stroke; the load list shows the row with its date at 60%
            // size.
            Run(s, "type NameInput Sawah lor", "click SaveButton");
            var design = Assert.Single(SavedFile().designs);
            Assert.Equal("Sawah lor", design.designName);
            Assert.True(DateTime.TryParse(design.createdDate, out _));
            Assert.Equal("Parang", design.motifId);
            Assert.Equal("Parang Rusak", design.patternReference);
            Assert.Equal((1.2f, 0.6f), (design.canvasSize.x, design.canvasSize.y));
            Assert.Equal(2, Assert.Single(design.strokes).points.Count);
            Assert.Contains("1: Sawah lor <size=60%>" + design.createdDate, Run(s, "show"));

            // Two saves with an empty name are expected to get generated names, neither blank and
            // not equal.
            Run(s, "type NameInput", "click SaveButton", "click SaveButton");
            var names = SavedFile().designs.Skip(1).Select(d => d.designName).ToArray();
            Assert.All(names, n => Assert.False(string.IsNullOrWhiteSpace(n)));
            Assert.NotEqual(names[0], names[1]);
        }

        [Fact]
        public void Job10_LoadPutsADesignBack()
        {
            var s = Scene();
            Tap(s, 600, 300);
            Tap(s, 700, 300);
            // Saves with pattern Kawung, then clears and changes motif and pattern, so loading
            // must restore all three.
            Run(s, "click PatternNext", "click SaveButton", "click ClearButton", "click ClearConfirmYes",
                "click MotifNext", "click PatternNext");
            Assert.Equal(0, s.Drawing.StrokeCount);

            Run(s, "call BatikUIController.LoadById unknown");
            Assert.Equal(0, s.Drawing.StrokeCount);

            string screen = Run(s, "click RowButton 1", "show");
            Assert.Equal(2, s.Drawing.StrokeCount);
            Assert.Contains("motif: Parang", screen);
            Assert.Contains("pattern: Kawung", screen);
        }

        [Fact]
        public void Job11_DeleteRemovesADesign()
        {
            var s = Scene();
            Run(s, "type NameInput first", "click SaveButton", "type NameInput second", "click SaveButton");
            string id = SavedFile().designs[0].id;

            // An unknown id keeps both designs; deleting the first id leaves only second, one row
            // in the load list and no trace of that id on screen.
            Run(s, "call BatikUIController.DeleteById unknown");
            Assert.Equal(2, SavedFile().designs.Count);
            string screen = Run(s, $"call BatikUIController.DeleteById {id}", "show");
            Assert.Equal("second", Assert.Single(SavedFile().designs).designName);
            Assert.Contains("load list: 1 row(s)", screen);
            Assert.DoesNotContain(id, screen);
        }

        [Fact]
        public void Job12_MotifIsShownOnTheCloth()
        {
            var s = Scene();
            string screen = Run(s, "click MotifNext", "show");
            Assert.Contains("motif: Kawung (texture Kawung, scale (2.00, -2.00), offset (0.00, 2.00)), highlighted swatch Motif_Kawung", screen);
            Assert.Equal("Kawung", s.ClothMaterial.GetTexture("_MainTex").name);

            // 7 is past the motif list, so the motif stays Kawung.
            Run(s, "call BatikMotifManager.SelectMotif 7");
            Assert.Equal("Kawung", s.Motifs.CurrentMotifId);
        }

        [Fact]
        public void Job13_EachMotifKeepsItsOwnDrawing()
        {
            var s = Scene();
            string dir = Application.persistentDataPath;
            Tap(s, 600, 300);
            // Each motif shows its own drawing: empty at first for Kawung, and on returning to
            // Parang the very same stroke object, which picking Parang again leaves untouched.
            Run(s, "click MotifNext");
            Assert.Equal(0, s.Drawing.StrokeCount);
            Tap(s, 600, 300);
            Tap(s, 700, 300);
            Run(s, "click Motif_Parang");
            var kept = Assert.Single(s.Drawing.Strokes);
            Run(s, "click Motif_Parang");
            Assert.Same(kept, Assert.Single(s.Drawing.Strokes));

            // A new scene over the same folder is expected to restore Parang's one stroke and
            // Kawung's two.
            s = Scene(dir);
            Assert.Single(s.Drawing.Strokes);
            Run(s, "click MotifNext");
            Assert.Equal(2, s.Drawing.StrokeCount);
        }

        [Fact]
        public void Job14_PatternsCanBeBrowsed()
        {
            var s = Scene();
            // Three patterns, starting at Parang Rusak; Previous from the first wraps to Mega
            // Mendung, the third, and Next from the third wraps to the first.
            Assert.Contains("pattern: Parang Rusak - Diagonal blades, row after row. (1 / 3), reference image Parang Rusak", Run(s, "show"));
            Assert.Contains("pattern: Mega Mendung", Run(s, "click PatternPrevious", "show"));
            // Index 5 is past the end and the pattern stays at the third.
            Assert.Contains("(3 / 3)", Run(s, "call BatikPatternManager.SelectPattern 5", "show"));
            Assert.Contains("(1 / 3)", Run(s, "click PatternNext", "show"));
            // Clearing empties name and description, counts 0 of 3 and hides the reference image.
            Assert.Contains("pattern:  -  (0 / 3), reference image hidden", Run(s, "click PatternClear", "show"));
        }

        [Fact]
        public void Job15_QuitAsksFirst()
        {
            var s = Scene();
            // Quit only opens the confirm panel; No closes it with no quit request, and Yes raises
            // one.
            Assert.Contains("quit confirm open", Run(s, "click QuitButton", "show"));
            Run(s, "click QuitConfirmNo");
            Assert.False(s.QuitRequested);
            Assert.Contains("quit confirm closed", Run(s, "show"));
            Run(s, "click QuitButton", "click QuitConfirmYes");
            Assert.True(s.QuitRequested);
        }
    }
}
