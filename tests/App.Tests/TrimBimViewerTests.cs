/*
 * Runs the viewer scene headlessly on a sample model and drives it with text commands for clicks,
 * drags, scrolls, keys and frames. The tests check meshes, picking, camera motion, streaming and
 * the XR toggle. LoadedViewer writes the sample to a temporary file and hooks the Unity log and
 * the per-frame callback before it builds the scene. On dispose it undoes these steps in reverse
 * order. The other tests build scenes from their own files or call the line drawer directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Technology.TrimBim;
using Brimeto.Technology.TrimBim.Builder;
using Brimeto.Technology.TrimBim.Builder.FlatBuffers;
using UnityEngine;
using UnityEngine.XR;
using Viewer;
using Xunit;
using G = Tekla.Common.Geometry;

namespace App.Tests
{
    /// <summary>
    /// The viewer program as its start builds it (ViewerScene) on the sample model, driven by the
    /// start's typed commands (ViewerCommands).
    /// </summary>
    public class TrimBimViewerTests
    {
        /// <summary>The viewer scene on the sample .trb, loaded; it keeps the log and the HUD texts seen.</summary>
        sealed class LoadedViewer : IDisposable
        {
            /// <summary>
            /// Built from the single temporary file, so its model root is "modelroot 0".
            /// </summary>
            public readonly ViewerScene Scene;
            /// <summary>
            /// Holds entries of the form "type: message"; every read and write locks the list.
            /// </summary>
            readonly List<string> log = new List<string>();
            /// <summary>
            /// Keeps each distinct HUD text in the order first seen, so a passing progress text can
            /// be asserted after the HUD has cleared.
            /// </summary>
            public readonly List<string> HudTexts = new List<string>();
            /// <summary>
            /// A new GUID in the name keeps this file apart from every other viewer's file.
            /// </summary>
            readonly string file = Path.Combine(Path.GetTempPath(), $"viewer-{Guid.NewGuid():N}.trb");

            /// <summary>
            /// The settings run after Build but before loading, so limits such as MaxTrianglesTotal
            /// apply to the load itself.
            /// </summary>
            public LoadedViewer(Action<TrimBimViewer> settings = null)
            {
                File.WriteAllBytes(file, SampleModel.Build());
                // The hooks go in before Build, so nothing the build logs or shows is missed.
                Application.logMessageReceived += OnLog;
                HeadlessPlayer.AfterFrame += OnFrame;
                Scene = ViewerScene.Build(file);
                // Drops what the build logged, so Log starts with the load.
                ClearLog();
                settings?.Invoke(Scene.Viewer);
                // The constructor fails the test if loading never finishes.
                Assert.True(Scene.RunUntilLoaded());
            }

            void OnLog(string message, string stack, LogType type) { lock (log) log.Add(type + ": " + message); }
            /// <summary>
            /// Scene is null until Build returns, hence the ?. guard.
            /// </summary>
            void OnFrame() { var text = Scene?.Hud.GetComponent<TextMesh>().text; if (text != null && !HudTexts.Contains(text)) HudTexts.Add(text); }
            public string Log { get { lock (log) return string.Join("\n", log); } }
            public void ClearLog() { lock (log) log.Clear(); }

            /// <summary>
            /// The first file's root is found by name; a second file would get "modelroot 1".
            /// </summary>
            public GameObject ModelRoot => GameObject.Find("modelroot 0");

            /// <summary>The screen point of a point given in the sample's model coordinates (Z up, centred on its box centre 6, 4, 1.35).</summary>
            public Vector3 ScreenPoint(double x, double y, double z) => Scene.Camera.WorldToScreenPoint(
                Scene.Viewer.GetModelTransform().TransformPoint(new Vector3((float)(x - 6), (float)(z - 1.35), (float)(y - 4))));

            /// <summary>
            /// Formatting with the invariant culture keeps '.' as the decimal separator in the
            /// command text, whatever the machine's culture.
            /// </summary>
            public static void Run(FormattableString command) => ViewerCommands.Run(command.ToString(CultureInfo.InvariantCulture));

            /// <summary>
            /// Scene first, then the hooks, then the file: the reverse of the constructor.
            /// </summary>
            public void Dispose()
            {
                Scene.Dispose();
                HeadlessPlayer.AfterFrame -= OnFrame;
                Application.logMessageReceived -= OnLog;
                File.Delete(file);
            }
        }

        /// <summary>
        /// Counts only triangle-topology meshes, skipping line meshes; each triangle takes three
        /// indices.
        /// </summary>
        static int Triangles(GameObject root) => root.GetComponentsInChildren<MeshFilter>()
            .Select(f => f.sharedMesh).Where(m => m.GetTopology(0) == MeshTopology.Triangles).Sum(m => m.triangles.Length / 3);

        [Fact]
        public void Load_MakesModelRootOfBatchedAndLineMeshes_WithProgressOnTheHud()
        {
            using var v = new LoadedViewer();

            var meshes = v.ModelRoot.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh).ToList();
            var batches = meshes.Where(m => m.GetTopology(0) == MeshTopology.Triangles).ToList();
            // Slab, four columns and the wall with its window: six instances in fewer batches.
            Assert.InRange(batches.Count, 1, 5);
            // 12 for the slab, 12 for each of the four columns and 32 for the wall with its
            // window: 92, the figure the streaming test starts from.
            Assert.Equal(12 + 4 * 12 + 32, Triangles(v.ModelRoot));
            // A line mesh with 8 indices, which is four segments of two indices each.
            Assert.Contains(meshes, m => m.GetTopology(0) == MeshTopology.Lines && m.GetIndices(0).Length == 8);
            // At least one progress text was shown during the load.
            Assert.Contains("0%", v.HudTexts);
            // The HUD is cleared once the load finishes.
            Assert.Equal("", v.Scene.Hud.GetComponent<TextMesh>().text);
            Assert.DoesNotContain("Exception", v.Log);
        }

        [Fact]
        public void Click_PicksAndHighlightsTheObject_AndLogsItsIdentifierAndPropertySets_EmptySpacePicksNothing()
        {
            using var v = new LoadedViewer();
            // Returns the renderer material that is the viewer's selection material, or null when
            // nothing is highlighted.
            Material Highlight() => v.ModelRoot.GetComponentsInChildren<MeshRenderer>().Select(r => r.sharedMaterial).FirstOrDefault(m => m == v.Scene.Viewer.selectedMaterial);

            // A point on the wall in model coordinates, projected to the screen.
            var wall = v.ScreenPoint(3, 7.8, 1.5);
            LoadedViewer.Run($"click {wall.x} {wall.y}");
            // The identifier is logged in its IFC string form.
            Assert.Contains("GUID (IFC): " + new GuidIdentifier(SampleModel.Id(6)).AsIfcString(), v.Log);
            // Property sets are logged as the set name with one tab-indented "name, value" line
            // per property.
            Assert.Contains("Pset_Wall\n\tName, Wall with window\n\tHeight, 3000 mm", v.Log);
            Assert.NotNull(Highlight());

            v.ClearLog();
            // A click that hits nothing clears the highlight and logs no identifier.
            LoadedViewer.Run($"click 960 1070");
            Assert.DoesNotContain("GUID", v.Log);
            Assert.Null(Highlight());

            // The pointer's move to the next click is no drag: the camera stays, and the wall is picked again.
            LoadedViewer.Run($"click {wall.x} {wall.y}");
            // The wall is picked again, so the camera did not move between the clicks.
            Assert.Contains("Pset_Wall", v.Log);
        }

        [Fact]
        public void AFileThatFailsToParse_IsPassedOver_AndTheNextLoadsWithoutWaitingForIt()
        {
            // Two fresh temporary paths, one for a broken file and one for the sample.
            var (broken, sample) = (Path.Combine(Path.GetTempPath(), $"viewer-{Guid.NewGuid():N}.trb"), Path.Combine(Path.GetTempPath(), $"viewer-{Guid.NewGuid():N}.trb"));
            File.WriteAllBytes(broken, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(sample, SampleModel.Build());
            using (var scene = ViewerScene.Build(broken, sample))
            {
                // Loading still finishes within the limit passed in, even though the first file
                // never parses.
                Assert.True(scene.RunUntilLoaded(500));
                // The sample, second in the list, gets root index 1 even though the first file
                // failed.
                Assert.NotNull(GameObject.Find("modelroot 1"));
            }
            // The files are deleted only after the scene is disposed.
            File.Delete(broken);
            File.Delete(sample);
        }

        [Fact]
        public void AModelWithoutSurfaceMaterials_LoadsItsMeshAndLines_WithTheBaseMaterial()
        {
            var builder = new TrimBimModelBuilder();
            var geometry = builder.GeometryBuilder;
            var layer = geometry.LayerBuilder.Add("A");
            // No material is added to the builder; both instances carry this handle instead.
            var none = new SurfaceMaterialHandle(uint.MaxValue);
            var entity = builder.EntityBuilder.Add(new EntityInformation(new GuidIdentifier(SampleModel.Id(1)), "IfcSlab", G.AffineTransform3.Identity));
            // A 4 × 4 × 1 box with six quadrilateral faces.
            var box = new G.Shapes.FacetedBRep(new[]
                {
                    new G.Vector3(0, 0, 0), new G.Vector3(4, 0, 0), new G.Vector3(4, 4, 0), new G.Vector3(0, 4, 0),
                    new G.Vector3(0, 0, 1), new G.Vector3(4, 0, 1), new G.Vector3(4, 4, 1), new G.Vector3(0, 4, 1),
                },
                new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } },
                new Dictionary<int, int[][]>());
            geometry.GeometryInstanceBuilder.Add(entity, G.AffineTransform3.Identity, geometry.GeometryDefinitionBuilder.Add(box), none, layer);
            geometry.GeometryInstanceBuilder.Add(entity, G.AffineTransform3.Identity, geometry.GeometryDefinitionBuilder.Add(new GraphicsContainer(
                new List<G.Segment3> { new G.Segment3(new G.Vector3(-1, 2, 0), new G.Vector3(5, 2, 0)) },
                new List<G.Arc3>())), none, layer);
            var file = Path.Combine(Path.GetTempPath(), $"viewer-{Guid.NewGuid():N}.trb");
            File.WriteAllBytes(file, new ModelSerializer(builder).Serialize());
            using (var scene = ViewerScene.Build(file))
            {
                Assert.True(scene.RunUntilLoaded(2000));
                var meshes = GameObject.Find("modelroot 0").GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh).ToList();
                // Six faces at two triangles each give 12.
                Assert.Equal(12, meshes.Where(m => m.GetTopology(0) == MeshTopology.Triangles).Sum(m => m.triangles.Length / 3));
                Assert.Contains(meshes, m => m.GetTopology(0) == MeshTopology.Lines);
            }
            File.Delete(file);
        }

        [Fact]
        public void LinePicking_HitsAnArcOfAGraphicsContainer()
        {
            // The test model's lines (instance 3): a vertical segment at the origin and a half circle of radius 2 through (0, 2, 0).
            var drawer = new Brimeto.Technology.TrimBim.Unity.TrimBimLineDrawer(TrimBimTestModel.Read(TrimBimTestModel.Build()));
            // A ray from (0, 2, -10) straight up along Z, limited to instance 3 with a tolerance
            // of 0.5. The half circle passes through (0, 2, 0) at 90 degrees.
            var hit = drawer.Pick(new List<int> { 3 }, new G.Ray3(new G.Vector3(0, 2, -10), G.UnitVector3.UnitZ), 0.5);
            Assert.Equal(3, hit.InstanceID);
            Assert.True(hit.HitPoint.DistanceTo(new G.Vector3(0, 2, 0)) < 1e-6);
        }

        [Fact]
        public void Mouse_OrbitsAroundTheFocusPoint_PansSideways_AndWheelZoomsIn()
        {
            using var v = new LoadedViewer();
            var root = v.Scene.CameraRoot.transform;
            var p = v.ScreenPoint(3, 7.8, 1.5);
            var ray = v.Scene.Camera.ScreenPointToRay(p);
            // The focus comes from the ray through the wall point.
            Assert.True(v.Scene.Viewer.GetControllerFocusDetails(ray.origin, ray.origin + ray.direction, out var focus));
            // The model point (3, 7.8, 1.5) less the box centre (6, 4, 1.35), with Y and Z
            // swapped, gives (-3, 0.15, 3.8).
            Assert.True((focus.Item1 - v.Scene.Viewer.GetModelTransform().TransformPoint(new Vector3(-3, 0.15f, 3.8f))).magnitude < 0.01f);
            var start = root.position;

            // A drag with button 0 orbits.
            LoadedViewer.Run($"drag 0 {p.x} {p.y} 5 0 3");
            Assert.True((root.position - start).magnitude > 0.1f);
            // Orbiting keeps the camera's distance to the focus point.
            Assert.Equal((start - focus.Item1).magnitude, (root.position - focus.Item1).magnitude, 3);

            start = root.position;
            var forward = root.forward;
            // A drag with button 2 pans.
            LoadedViewer.Run($"drag 2 {p.x} {p.y} 1 1 2");
            Assert.True((root.position - start).magnitude > 0.1f);
            // The pan has no component along the earlier forward direction.
            Assert.Equal(0f, Vector3.Dot(root.position - start, forward), 3);

            // The camera has moved, so the wall's screen point is projected again.
            p = v.ScreenPoint(3, 7.8, 1.5);
            var distance = (root.position - focus.Item1).magnitude;
            LoadedViewer.Run($"scroll {p.x} {p.y} 3");
            // Scrolling at the point brings the camera closer to the focus by more than 0.1.
            Assert.True((root.position - focus.Item1).magnitude < distance - 0.1f);
        }

        [Fact]
        public void Keys_FlyForward_FasterWithShift_UpWithE_AndTurnWithX()
        {
            using var v = new LoadedViewer();
            var root = v.Scene.CameraRoot.transform;
            var start = root.position;
            var forward = v.Scene.Camera.transform.forward;

            // 3 units a second times the model size factor 10 at 30 frames a second: one unit a frame.
            ViewerCommands.Run("key w 3");
            // Three frames at one unit each.
            Assert.Equal(3f, Vector3.Dot(root.position - start, forward), 3);
            start = root.position;
            ViewerCommands.Run("key leftshift+w 3");
            // Shift doubles the speed: 6 over the same three frames.
            Assert.Equal(6f, Vector3.Dot(root.position - start, forward), 3);
            start = root.position;
            ViewerCommands.Run("key e 2");
            // E climbs one unit a frame, so 2 over two frames.
            Assert.Equal(2f, root.position.y - start.y, 3);
            ViewerCommands.Run("key x 3");
            // X turns one degree a frame, so 3 degrees over three frames.
            Assert.Equal(3f, Vector3.Angle(forward, v.Scene.Camera.transform.forward), 2);
        }

        [Fact]
        public void SmallObjects_StreamInNearTheCamera_WithinTheTriangleBudget_AndUndrawnVerticesArePruned()
        {
            // Room for a few of the twelve bolts (12 triangles each) beside the 92 of the large objects.
            using var v = new LoadedViewer(viewer => viewer.MaxTrianglesTotal = 92 + 40);
            // The load alone brings only the large objects' 92 triangles.
            Assert.Equal(92, Triangles(v.ModelRoot));

            // Flying forward brings the camera near the bolts.
            ViewerCommands.Run("key w 7");
            // Waits for the log to report the small objects.
            Assert.True(HeadlessPlayer.RunUntil(() => v.Log.Contains("Small objects created"), 5000, 1));
            // No mesh is made once the budget is reached; the last one made may pass it, but not all bolts come.
            Assert.InRange(Triangles(v.ModelRoot), 93, 92 + 12 * 12 - 1);

            // Vertices no longer drawn are then pruned, as the log reports.
            Assert.True(HeadlessPlayer.RunUntil(() => v.Log.Contains("Pruned instances: "), 3000, 0));
        }

        [Fact]
        public void F8_WithNoOpenVRDeviceListed_LeavesTheDesktopModeOn()
        {
            using var v = new LoadedViewer();
            // Records the offset, so any move caused by switching to VR would show.
            var offset = v.Scene.CameraRoot.transform.Find("CameraOffset").position;

            ViewerCommands.Run("key f8");
            // Three frames give the toggle time to act.
            ViewerCommands.Run("frames 3");

            Assert.False(v.Scene.XR.IsVRSupported());
            Assert.False(v.Scene.XR.IsVRModeEnabled());
            Assert.False(XRSettings.enabled);
            // Orbit control stays on, as it does in desktop mode.
            Assert.True(v.Scene.Orbit.enabled);
            Assert.Equal(offset, v.Scene.CameraRoot.transform.Find("CameraOffset").position);
        }
    }
}
