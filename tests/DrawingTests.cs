/*
 * Tests the point-cloud drawing path from end to end. Each test builds a scene in a new temporary
 * data folder and lets it run briefly. It then loads frames of known points into PointCloud
 * through the same entry the players use, and checks the resulting mesh instance, the details
 * panel, the debug toggles, the point size, the decay and the slow-motion sweep. Draw packs the
 * points into 16-byte records, loads them and runs one frame so the instance is shown. Mode sets
 * the render and colour modes on Global and runs a frame before drawing.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Frames of known points drawn through PointCloud's entry from the players.
/// </summary>
public class DrawingTests
{
    /// <summary>
    /// Returns a new, empty folder under the system temp path, named with a GUID in "N" format (32
    /// hex digits, no hyphens). Each scene built on it starts with no stored data, and the other
    /// test classes reuse it.
    /// </summary>
    internal static string Data()
    {
        string dir = Path.Combine(Path.GetTempPath(), "dq-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Three points whose y comes back negated in the mesh, so (1, 2, 3) is checked as (1, -2, 3).
    /// </summary>
    static readonly Vector3[] Points = { new Vector3(1, 2, 3), new Vector3(4, 5, 6), new Vector3(-1, 0.5f, 10) };
    // [channel, scan_id, scan_idx, roi] per point
    static readonly int[] Extra = { 0, 10, 100, 0, 1, 11, 101, 1, 2, 12, 102, 3 };

    /// <summary>
    /// Packs each point as four floats x, y, z, 0, which is the p.Length * 16 byte count Draw hands
    /// to the loader. Three points give 48 bytes.
    /// </summary>
    internal static byte[] Bytes(Vector3[] p)
    {
        byte[] bytes = new byte[p.Length * 16];
        for (int i = 0; i < p.Length; i++)
        {
            // BlockCopy counts bytes, not elements, so 16 bytes copy all four floats into record i
            // at offset i * 16.
            Buffer.BlockCopy(new[] { p[i].x, p[i].y, p[i].z, 0f }, 0, bytes, i * 16, 16);
        }
        return bytes;
    }

    /// <summary>
    /// Draws a frame as the players do (topic 0, type 0, time stamp 1234.5) and runs a frame.
    /// </summary>
    internal static PointsMeshInstance Draw(Vector3[] p, int[] refl, int[] intensity, int[] extra, int frameId)
    {
        var pa = new Draverix.PointAttributes(p.Length) { timestamp = 1234.5 };
        intensity.CopyTo(pa.intAttributeDic["intensity"], 0);
        // extra holds four ints a point, so its full length is passed as its count. frameId
        // becomes the frame index shown on the details panel.
        PointCloud.Instance.LoadMeshFromWSWithTopic(Bytes(p), p.Length * 16, extra, extra.Length, 0, 0, frameId, refl, false, pa);
        // The next frame's MeshesManager.Update shows the instance.
        Host.Frame();
        return PointCloud.Instance.CurrentFramePMI;
    }

    /// <summary>
    /// The frame between setting the modes and drawing comes before the frame is loaded. Every call
    /// draws reflectances 300, 5, 30, intensities 7, 8, 9 and frame id 5.
    /// </summary>
    static PointsMeshInstance Mode(int render, int color)
    {
        Global.Instance.RenderMode = render;
        Global.Instance.ColorMode = color;
        Host.Frame();
        return Draw(Points, new[] { 300, 5, 30 }, new[] { 7, 8, 9 }, Extra, 5);
    }

    [Fact]
    public void RenderModesGivePositionsColoursAndUVs()
    {
        Scene.Build(Data());
        Host.Wait(0.1);
        // Distance mode with type colours on a fresh start: reflectance 5 picks type colour 5.
        var pmi = Mode(2, 3);
        // The second point's reflectance is 5, so with type colours it takes TypeColorImages[5].
        Assert.Equal(ColorManager.Instance.TypeColorImages[5].color, pmi.colors[1]);
        pmi = Mode(0, 0);
        Assert.Equal(new Vector3(1, -2, 3), pmi.points[0]);
        Assert.Equal(44 / 256f, pmi.uvs[0].y, 5);
        Assert.Equal(3, pmi.pointsNum);
        Assert.Equal("3", DetailsPanel.Instance.PointCountText.text);
        Assert.Equal("5", DetailsPanel.Instance.FrameIndexText.text);
        Assert.Equal("1234.5", DetailsPanel.Instance.TimestampText.text);
        // In render mode 1 the second point's uv.y is its intensity, 8, divided by 256.
        Assert.Equal(8 / 256f, Mode(1, 1).uvs[1].y, 5);
        // In mode 3 the third point is coloured by its channel, which is 2 in Extra.
        Assert.Equal(PointCloud.Instance.ChannelColor_X[2], Mode(3, 0).colors[2]);
        pmi = Mode(6, 0);
        // Mode 6 colours by the roi field, whose values are 0, 1 and 3 for the three points.
        Assert.Equal(new[] { Color.green, Color.blue, Color.red }, pmi.colors[0..3]);
        DebugMode.Instance.UseUniversalValue = true;
        // With the universal value on, mode 4 maps the second point's scan_id, 11, through the
        // universal gradient at 11/255.
        Assert.Equal(Global.Instance.UniversalColorSpace.Evaluate(11 / 255f), Mode(4, 0).colors[1]);
        // The distance overload draws the frame too.
        Global.Instance.RenderMode = 8;
        // Two points give 32 bytes and 8 extra ints (four each), with frame id 6. The float array
        // goes to the distance overload.
        PointCloud.Instance.LoadMeshFromWSWithTopic(Bytes(Points[..2]), 32, Extra, 8, 0, 0, 6, new[] { 1, 2 }, new float[2]);
        Assert.Equal(new Vector3(4, -5, 6), PointCloud.Instance.CurrentFramePMI.points[1]);
        Assert.Equal(Global.Instance.UniversalColorSpace.Evaluate(0.5f), PointCloud.Instance.CurrentFramePMI.colors[1]);
        Assert.Equal("2", DetailsPanel.Instance.PointCountText.text);
        // A frame without extra values: the universal channel mode (with distance scale) draws it black.
        Global.Instance.RenderMode = 3;
        Global.Instance.ActiveDistanceScale = true;
        // A null extra array with a count of 0 is still drawn.
        PointCloud.Instance.LoadMeshFromWSWithTopic(Bytes(Points[..2]), 32, null, 0, 0, 0, 7, new[] { 1, 2 }, new float[2]);
        Assert.Equal(Color.black, PointCloud.Instance.CurrentFramePMI.colors[1]);
    }

    [Fact]
    public void DebugTogglesSwitchChannelsROIsAndAxis()
    {
        Scene.Build(Data());
        Host.Wait(0.1);
        // Turning channel 1 off greys its icon. In mode 3 the second point, which is on channel 1,
        // is then drawn black while channel 0 keeps its colour.
        Host.Do("PointCloud.ChannelDebug Channel1Icon");
        Assert.Equal(Color.grey, Scene.Get("Channel1Icon").GetComponent<Image>().color);
        var pmi = Mode(3, 0);
        Assert.Equal(Color.black, pmi.colors[1]);
        Assert.Equal(PointCloud.Instance.ChannelColor_X[0], pmi.colors[0]);
        // A second call turns channel 1 back on.
        Host.Do("PointCloud.ChannelDebug Channel1Icon");
        Assert.Equal(PointCloud.Instance.ChannelColor_X[1], Mode(3, 0).colors[1]);
        // ROI 1 is drawn blue and its icon toggles between grey and a blue.
        Host.Do("PointCloud.ROIDebug ROI1Icon");
        // Switching ROI 1 off blacks out the second point, whose roi is 1. The next call switches
        // it back on.
        Assert.Equal(Color.black, Mode(6, 0).colors[1]);
        Host.Do("PointCloud.ROIDebug ROI1Icon");
        Color icon = Scene.Get("ROI1Icon").GetComponent<Image>().color;
        Assert.True(icon.b > icon.r);
        Host.Do("PointCloud.AxisDebug AxisZIcon");
        Assert.Equal(Global.Instance.UniversalColorSpace.Evaluate(0.1f), Mode(10, 0).colors[2]);
        Assert.Equal(Color.grey, PointCloud.Instance.AxisXIcon.color);
        // The channel group toggle swaps which group is active, from A to B.
        Host.Do("PointCloud.ChangeChannelGroup");
        Assert.True(PointCloud.Instance.ChannelGroupB.activeSelf && !PointCloud.Instance.ChannelGroupA.activeSelf);
    }

    [Fact]
    public void PointSizeIsClampedKeptAndRestored()
    {
        // The same folder is kept so that the second build reads what the first one stored.
        string data = Data();
        Scene.Build(data);
        Host.Wait(0.1);
        // A requested size of 30 is clamped to 20, and the slider follows the clamped value.
        MeshesManager.Instance.ChangePCSize(0, 30);
        Assert.Equal(20, MeshesManager.Instance.pcSize[0]);
        Assert.Equal(20, GlobalRef.Instance.PixelSizeSlider.mainSlider.value);
        Scene.Build(data);
        Host.Wait(0.1);
        // After the rebuild the size is still 20, so the size outlives the scene.
        Assert.Equal(20, MeshesManager.Instance.pcSize[0]);
        // A negative size ends up as 3.
        MeshesManager.Instance.SetPCSize(0, -10);
        Assert.Equal(3, MeshesManager.Instance.pcSize[0]);
    }

    [Fact]
    public void DecayHidesOldFramesAndClearEmpties()
    {
        Scene.Build(Data());
        Host.Wait(0.1);
        // An int is a step of 0.1 s each: 1.5 s, shown as 15 tenths on the slider.
        MeshesManager.Instance.ChangeFrameDecay(15, false);
        Assert.Equal(15, GlobalRef.Instance.DynamicPointsDecaySlider.mainSlider.value, 4);
        var first = Mode(0, 0);
        // Each draw creates a new instance rather than reusing the one shown before.
        var second = Mode(0, 0);
        Assert.NotSame(first, second);
        Assert.True(first.gameObject.activeSelf);
        // 1.7 s is past the 1.5 s decay, so the first frame is hidden while the latest stays
        // shown.
        Host.Wait(1.7);
        Assert.False(first.gameObject.activeSelf);
        Assert.True(second.gameObject.activeSelf);
        MeshesManager.Instance.ClearAllMeshData();
        Assert.Empty(second._mesh.vertices);
    }

    [Fact]
    public void SlowMotionSweepSetsUV2()
    {
        Scene.Build(Data());
        Host.Wait(0.1);
        // The toggle captures the next drawn frame.
        Host.Do("SuperSlowMotion.SwitchSuperSlowMotion true");
        // 1000 points spread along x, with four zeroed extra ints each, hence new int[4000].
        var p = new Vector3[1000];
        for (int i = 0; i < p.Length; i++) p[i] = new Vector3(i, 1, 1);
        var pmi = Draw(p, new int[1000], new int[1000], new int[4000], 1);
        Assert.Same(pmi, SuperSlowMotion.Instance.StoredFrame);
        SuperSlowMotion.Instance.PhantomMode = true;
        PointCloud.Instance.UpdateMesh(1000);
        // Tail length 200 + 18 * 10 = 380: 0.75 up to point 620, then down to 0.25 at 810.
        Vector2[] uv2 = pmi._mesh.uv2;
        Assert.Equal(new[] { 0.75f, 0.75f, 0.25f }, new[] { uv2[0].x, uv2[619].x, uv2[810].x });
        SuperSlowMotion.Instance.PhantomMode = false;
        // Without phantom mode, points before index 500 get 0 and the point at 500 gets 0.75.
        PointCloud.Instance.UpdateMesh(500);
        Assert.Equal(new[] { 0f, 0.75f }, new[] { pmi._mesh.uv2[499].x, pmi._mesh.uv2[500].x });
        // Off: the captured frame's sweep is undone.
        Host.Do("SuperSlowMotion.SwitchSuperSlowMotion false");
        // Turning slow motion off resets uv2 on the captured frame to (1, 0).
        Assert.Equal(new Vector2(1, 0), pmi._mesh.uv2[499]);
    }
}
