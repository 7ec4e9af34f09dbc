using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Point selection, listing and saving on a drawn frame seen by the main camera at the origin looking along +Z.
/// </summary>
public class SelectionTests
{
    static string[] Rows()
    {
        return Global.Instance.BoxSelectedData.text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// 32 points on a 8 × 4 grid at z = 10 near the view centre, then 8 far to the side.
    /// Point i: reflectance 100 + i, intensity i, extra [i % 4, row, column, 0].
    /// </summary>
    static PointsMeshInstance Grid()
    {
        var p = new Vector3[40];
        int[] extra = new int[160], refl = new int[40], intensity = new int[40];
        for (int i = 0; i < 40; i++)
        {
            p[i] = new Vector3((i % 8) * 0.25f - 1, i < 32 ? (i / 8) * 0.25f - 1 : 3, 10);
            (extra[4 * i], extra[4 * i + 1], extra[4 * i + 2], refl[i], intensity[i]) = (i % 4, i / 8, i % 8, 100 + i, i);
        }
        return DrawingTests.Draw(p, refl, intensity, extra, 7);
    }

    [Fact]
    public void DragListsPagesAndSavesTheSelectedPoints()
    {
        string data = DrawingTests.Data();
        Scene.Build(data);
        Host.Wait(0.1);
        var pmi = Grid();
        Host.Do("drag 700 300 1100 800");
        Host.Wait(0.5);
        Assert.Null(MouseRViz.Instance.FindPoints);
        Assert.Equal(new Vector3(700, 300, 0), MouseRViz.Instance.downMousePosition);
        string[] first = Rows();
        Host.Do("MeshesManager.UI_LastNextPage true");
        string[] second = Rows();
        Assert.Equal(16, first.Length);
        Assert.Equal(Enumerable.Range(0, 32), first.Concat(second).Select(r => int.Parse(r.Split(' ')[0])));
        Host.Do("slide MeshesManager.PSSlider 0");
        Host.Do("MeshesManager.UI_DragSlider");
        Assert.Equal(first, Rows());
        // Highlight: selected points -0.25 in uv2.x, the others 0.5.
        Assert.Equal(-0.25f, pmi.uv2s[0].x);
        Assert.Equal(0.5f, pmi.uv2s[35].x);
        Host.Do("MeshesManager.SaveCSV");
        string[] csv = File.ReadAllLines(Path.Combine(data, "SelectedData.csv"));
        Assert.Equal(33, csv.Length);
        Assert.Equal("Number,X,Y,Z,Reflectance,Intensity,Channel,Scanline,Index,ROI,Distance", csv[0]);
        Assert.Equal("9,-0.75,-0.75,10.00,109,9,1,1,1,0,10.06", csv[10]);
    }

    [Fact]
    public void SynchronousPassShowsRowsUnderTheCSVHeader()
    {
        string data = DrawingTests.Data();
        Scene.Build(data);
        Host.Wait(0.1);
        Grid();
        MouseRViz.Instance.downMousePosition = new Vector3(700, 300, 0);
        MouseRViz.Instance.upMousePosition = new Vector3(1100, 800, 0);
        Host.Do("MeshesManager.FindPointsInRect");
        Assert.Equal(32, Rows().Length);
    }

    [Fact]
    public void PickReturnsTheNearestPointInTheRectangle()
    {
        Scene.Build(DrawingTests.Data());
        Host.Wait(0.1);
        // Two points on one line of sight (screen 983, 563) and one off to the side.
        DrawingTests.Draw(new[] { new Vector3(0.5f, 0.5f, 20), new Vector3(0.25f, 0.25f, 10), new Vector3(3, 3, 5) },
            new[] { 11, 22, 33 }, new[] { 1, 2, 3 }, new int[12], 9);
        foreach (string line in new[] { "mouse 983 563", "down", "up" }) Host.Do(line);
        Assert.True(MeshesManager.Instance.SinglePointInformations.SPI_Position == new Vector3(0.25f, 0.25f, 10));
        Assert.Equal(22, MeshesManager.Instance.SinglePointInformations.SPI_Reflectance);
        Assert.Equal(9, MeshesManager.Instance.SinglePointInformations.SPI_FrameIndex);
    }

    [Fact]
    public void PlaneFitsGiveTheKnownPlane()
    {
        Scene.Build(DrawingTests.Data());
        Host.Wait(0.1);
        // Display coordinates (raw y, raw x, z) on z = 0.2x - 0.1y + 10; scanline = grid row.
        var p = new Vector3[49];
        int[] extra = new int[196];
        for (int i = 0; i < 49; i++)
        {
            float x = (i % 7 - 3) * 0.2f, y = (i / 7 - 3) * 0.2f;
            p[i] = new Vector3(y, x, 10 + 0.2f * x - 0.1f * y);
            (extra[4 * i + 1], extra[4 * i + 2]) = (i / 7, i % 7);
        }
        DrawingTests.Draw(p, new int[49], new int[49], extra, 1);
        // A right-button drag around the points.
        string[] drag = { "mouse 700 300", "down 1", "mouse 1300 800", "up 1" };
        foreach (string line in drag) Host.Do(line);
        Assert.Equal("RANSAC: a=0.1952 b=-0.0976 c=-0.9759 d=9.7590 inliers=49/49", FitPlane.Instance.RANSACResultText.text);
        Assert.StartsWith("OLS: z=0.2000x+-0.1000y+10.0000", FitPlane.Instance.OLSResultText.text);
        PointCloudPerformance.Instance.IsPerformancePage = true;
        foreach (string line in drag) Host.Do(line);
        Assert.Contains("Distance: 9.759 m", FitPlane.Instance.PerformanceResultText.text);
        Assert.StartsWith("Horizontal: 1.1", PointCloudPerformance.Instance.AngleResolutionText.text);
        // The same plane 2 m farther in a frame without extra values is fitted too.
        p = p.Select(q => q + new Vector3(0, 0, 2)).ToArray();
        PointCloud.Instance.LoadMeshFromWSWithTopic(DrawingTests.Bytes(p), 49 * 16, null, 0, 0, 0, 2, new int[49], new float[49]);
        Host.Frame();
        foreach (string line in drag) Host.Do(line);
        Assert.Contains("Distance: 11.71", FitPlane.Instance.PerformanceResultText.text);
    }
}
