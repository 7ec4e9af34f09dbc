/*
 * Tests the orientation gizmo, the electronic fence and the tutorials against a freshly built
 * scene. Build gives each test its own temporary data folder and a short wait. Point converts a
 * gizmo part's position to screen coordinates through the marker camera and moves the pointer
 * there, and the "down"/"up" commands then click it. Hovered reads the gizmo's private hover field
 * by reflection. The fence tests measure the filled mesh with Area, and the tutorial test counts
 * the lines printed to the console.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Exoa.TutorialEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// The orientation gizmo, the electronic fence and the tutorials.
/// </summary>
public class GizmoFenceTutorialTests
{
    /// <summary>
    /// A unique folder per call means settings stored by one test are not read by the next one.
    /// </summary>
    static void Build()
    {
        string dir = Path.Combine(Path.GetTempPath(), "o-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Scene.Build(dir);
        Host.Wait(0.05);
    }

    /// <summary>
    /// Puts the pointer on a gizmo part where the marker camera shows it.
    /// </summary>
    static void Point(Component part)
    {
        // WorldToScreenPoint gives pixel coordinates on the marker camera. The invariant culture
        // keeps the decimal separator a dot whatever the thread's culture is.
        Vector3 s = DirectionMarker.Instance.MarkerCamera.WorldToScreenPoint(part.transform.position);
        Host.Do(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", s.x, s.y));
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // The assertion message shows both vectors when the distance reaches 1e-3.
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
    }

    /// <summary>
    /// The part the gizmo holds as hovered (its own field, from which it sets the highlight colours).
    /// </summary>
    static DirectionMarker.HoverObject Hovered()
    {
        // GetField returns null if no private instance field has that name, and the GetValue call
        // then throws NullReferenceException.
        return (DirectionMarker.HoverObject)typeof(DirectionMarker).GetField("CurrentHoverObject", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(DirectionMarker.Instance);
    }

    [Fact]
    public void HoverAxisAndClickMovesCameraToPreset()
    {
        Build();
        var marker = DirectionMarker.Instance;
        Transform cam = Camera.main.transform;
        // PointEnter starts hover tracking, and PointExit at the end returns it to Nothing.
        Host.Do("DirectionMarker.PointEnter");
        Point(marker.AxisUpMesh);
        Assert.Equal(DirectionMarker.HoverObject.AxisUp, Hovered());
        // A click on the up axis moves the camera to 50 units above the origin, looking straight
        // down.
        Host.Do("down");
        Host.Do("up");
        Near(new Vector3(0, 50, 0), cam.position);
        Near(Vector3.down, cam.forward);
        // The gizmo tilts so its up axis points along the line of sight (26.565 degrees below the view axis).
        Near(marker.MarkerCamera.transform.position - marker.transform.position, 0.40249f * marker.AxisUpMesh.transform.up);
        // A click with button 1 on the right axis puts the camera at (-50, 0, 0), looking along
        // +x.
        Point(marker.AxisRightMesh);
        Host.Do("down 1");
        Host.Do("up 1");
        Near(new Vector3(-50, 0, 0), cam.position);
        Near(Vector3.right, cam.forward);
        Host.Do("DirectionMarker.PointExit");
        Assert.Equal(DirectionMarker.HoverObject.Nothing, Hovered());
    }

    [Fact]
    public void SensorModelClicksSwitchedModelAndPlacement()
    {
        Build();
        var marker = DirectionMarker.Instance;
        Host.Do("DirectionMarker.SwitchLiDARMesh 2");
        Assert.False(marker.LiDAR_Falcon.gameObject.activeInHierarchy);
        Host.Do("MouseRViz.ThreeView 5");
        Host.Do("DirectionMarker.PointEnter");
        // After switching the model, the Robin_E mesh is the main sensor, so hovering it reports
        // LiDAR_Main.
        Point(marker.LiDAR_Robin_E);
        Assert.Equal(DirectionMarker.HoverObject.LiDAR_Main, Hovered());
        // A plain click on the sensor puts the camera at the origin, looking forward.
        Host.Do("down");
        Host.Do("up");
        Near(Vector3.zero, Camera.main.transform.position);
        Near(Vector3.forward, Camera.main.transform.forward);
        Point(marker.LiDAR_Robin_E);
        // Each button-1 click on the sensor toggles projection. The first click goes orthographic
        // and moves the marker, and the second returns to perspective.
        Host.Do("down 1");
        Host.Do("up 1");
        Assert.True(Camera.main.orthographic);
        Near(new Vector3(0, -4.35f, 10), marker.transform.localPosition);
        Point(marker.LiDAR_Robin_E);
        Host.Do("down 1");
        Host.Do("up 1");
        Assert.False(Camera.main.orthographic);
        // A 90-degree field of view moves the marker closer and tilts its up axis about 39.75
        // degrees.
        Host.Do("DirectionMarker.AdjustMarkerByFOV 90");
        Near(new Vector3(0, -0.17052f, 0.20502f), marker.transform.localPosition);
        Assert.Equal(39.75f, Vector3.Angle(Vector3.up, marker.AxisUpMesh.transform.up), 2);
    }

    /// <summary>
    /// Adds up each triangle's area as half the cross-product magnitude of two edges from its first
    /// vertex. The magnitude ignores sign, so winding doesn't change the sum. A unit square gives
    /// 0.5 + 0.5 = 1.
    /// </summary>
    static float Area(Mesh mesh)
    {
        int[] t = mesh.triangles;
        Vector3[] v = mesh.vertices;
        float area = 0;
        for (int i = 0; i < t.Length; i += 3)
        {
            area += Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).magnitude / 2;
        }
        return area;
    }

    [Fact]
    public void SquareFenceFillsWithTwoTrianglesAndWallsFaceNextPoint()
    {
        Build();
        Host.Wait(1);
        Host.Do("FenceDrawer.Draw");
        var drawer = Scene.Get("FenceDrawer");
        Mesh mesh = drawer.GetComponent<MeshFilter>().mesh;
        // Six indices make two triangles.
        Assert.Equal(6, mesh.triangles.Length);
        Assert.Equal(1f, Area(mesh), 4);
        // The wireframe is drawn over the fence's four corners.
        Assert.Equal(4, drawer.GetComponent<WireframeShader>().wireframeObject.GetComponent<MeshFilter>().mesh.vertices.Length);
        var points = drawer.GetComponent<ElectronicFenceDrawer>().vertices;
        for (int i = 0; i < 4; i++)
        {
            // The modulo wraps corner 3's neighbour back to corner 0, so every wall is checked
            // against the next corner.
            Near((points[(i + 1) % 4].position - points[i].position).normalized, points[i].GetChild(0).forward);
        }
        // With no next point, UpdateLookAtPoint hides the wall's inner child.
        points[3].GetComponent<EFWallBehaviour>().NextPoint = null;
        Host.Do("FencePoint3.UpdateLookAtPoint");
        Assert.False(points[3].GetChild(0).GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void ConcaveFenceEitherWindingKeepsItsArea()
    {
        Build();
        var drawer = Scene.Get("FenceDrawer").GetComponent<ElectronicFenceDrawer>();
        // Moving corner 2 inward makes the outline concave. Both vertex orders must still give an
        // area of 0.3.
        drawer.vertices[2].localPosition = new Vector3(0.3f, 0, 0.3f);
        Host.Do("FenceDrawer.Draw");
        Assert.Equal(0.3f, Area(drawer.GetComponent<MeshFilter>().mesh), 4);
        drawer.vertices.Reverse();
        Host.Do("FenceDrawer.Draw");
        Assert.Equal(0.3f, Area(drawer.GetComponent<MeshFilter>().mesh), 4);
        // A drawer without a wireframe starts and draws its fill alone.
        var plain = new GameObject("PlainFenceDrawer");
        // Passing false keeps the local transform when reparenting. StartFunction is called
        // directly on a drawer that has no WireframeShader.
        plain.transform.SetParent(drawer.transform.parent, false);
        var plainDrawer = plain.AddComponent<ElectronicFenceDrawer>();
        plainDrawer.vertices = drawer.vertices;
        plainDrawer.StartFunction();
        Assert.Equal(0.3f, Area(plain.GetComponent<MeshFilter>().mesh), 4);
    }

    [Fact]
    public void CompletedTutorialOpensHomepageOnceAfterTwoStarts()
    {
        Build();
        var screen = new StringWriter();
        var console = Console.Out;
        // Console output is captured for the tutorial run and restored before the lines are read.
        // Trimming removes stray carriage returns before the exact-line matches.
        Console.SetOut(screen);
        Host.Do("MetaviewTutorials.StartTutorial Intro");
        Host.Do("MetaviewTutorials.StartTutorial Intro");
        Host.Do("tutorial done");
        Host.Do("MetaviewTutorials.MetaviewStarter");
        Host.Do("tutorial done");
        Console.SetOut(console);
        string[] lines = screen.ToString().Split('\n').Select(l => l.Trim()).ToArray();
        Assert.Contains("Tutorial complete: MetaviewStarter", lines);
        // The homepage state must appear exactly once over both tutorial completions.
        Assert.Single(lines, "PanelState: Homepage");
        Assert.True(TutorialController.IsSkippable);
    }
}
