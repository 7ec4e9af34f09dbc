using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;
using Cv = OpenCvSharp;

/// <summary>
/// A fact skipped, with the reason, where OpenCV's native runtime cannot load (e.g. on Arm).
/// </summary>
public sealed class OpenCvFactAttribute : FactAttribute
{
    public OpenCvFactAttribute()
    {
        try
        {
            new Cv.Mat(1, 1, Cv.MatType.CV_8UC1).Dispose();
        }
        catch (Exception e)
        {
            Skip = "OpenCV runtime cannot load: " + (e.InnerException ?? e).Message;
        }
    }
}

/// <summary>
/// Camera settings saved and restored, calibration files, the undistorted stream on the points.
/// </summary>
public class CameraFusionTests
{
    const string Intrinsics = "{\"cameraMatrix\": [[60.0, 0, 32.5], [0, 62.0, 24.5], [0, 0, 1]], \"distCoeffs\": [-0.3, 0.1, 0.001, 0.002, -0.02]}";

    /// <summary>
    /// A temp data folder holding a copy of the shipped settings file (beside this file's folder).
    /// </summary>
    static string Data([CallerFilePath] string here = "")
    {
        string dir = DrawingTests.Data();
        File.Copy(Path.Combine(Path.GetDirectoryName(here), "..", "StreamingAssets", "Config.json"), Path.Combine(dir, "Config.json"));
        return dir;
    }

    static void Start(string data)
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Scene.Build(data);
        Host.Wait(1.1);
    }

    static void Choose(string method, string path)
    {
        Host.Do("CamViewConfig." + method);
        Host.Do("choose " + path);
    }

    [OpenCvFact]
    public void FieldsAndSlidersAreSavedAndRestored()
    {
        string data = Data();
        Start(data);
        Host.Do("type CamViewConfig.RelativeXPInputField 1.5");
        Host.Do("type CamViewConfig.RelativeZRInputField 30");
        // Dragging 150 px to the right adds 150 * 0.1 * 0.1.
        Host.Do("CamViewConfig.OnBeginDrag RelativeZRInputField");
        Host.Do("mouse 100 0");
        Host.Do("mouse 150 0");
        Host.Do("CamViewConfig.OnEndDrag");
        Host.Do("slide CamViewConfig.CamFOVSlider 60");
        Host.Do("slide CamViewConfig.LiDARFrameRateSlider 10");
        Host.Do("slide CamViewConfig.DelaySyncSlider -0.5");
        Host.Do("type CamViewConfig.PixelWidthInputField 320");
        // An empty field is set to 0 and not applied or saved.
        Host.Do("type CamViewConfig.PixelWidthInputField ");
        var view = CamViewConfig.Instance;
        Assert.Equal("0", view.PixelWidthInputField.text);
        Assert.Equal(320, view.CamWidth);
        Assert.Equal(5, view.PointCloudDelay);
        var saved = LitJson.JsonMapper.ToObject(File.ReadAllText(Path.Combine(data, "Config.json")));
        Assert.Equal("1.5//", (string)saved["WebCamPosition"]);
        Assert.Equal("//31.500", (string)saved["WebCamRotation"]);
        Assert.Equal("320/1080", (string)saved["WebCamWH"]);

        // Only X was typed: the empty Y and Z read as 0 at the next start.
        Start(data);
        view = CamViewConfig.Instance;
        Assert.Equal(new Vector3(0, -1.5f, 0), view.LiDARCamera.transform.position);
        Assert.Equal(31.5f, view.LiDARCamera.transform.localEulerAngles.z, 3);
        Assert.Equal("31.5", view.RelativeZRInputField.text);
        Assert.Equal(60, view.LiDARCamera.fieldOfView);
        Assert.Equal("320", view.PixelWidthInputField.text);
        Assert.Equal(5, view.PointCloudDelay);
    }

    [OpenCvFact]
    public void CalibrationFilesFillTheMatrices()
    {
        string data = Data();
        Start(data);
        var view = CamViewConfig.Instance;
        File.WriteAllText(Path.Combine(data, "intrinsics.json"), Intrinsics);
        Choose("UI_SelectInternalFile", Path.Combine(data, "intrinsics.json"));
        Assert.Equal("intrinsics.json", view.CaliDataName.text);
        Assert.Equal(62.0, view.camMatrix.cvMat.Get<double>(1, 1));
        Assert.Equal(32.5, view.camMatrix.cvMat.Get<double>(0, 2));
        Assert.Equal(0.002, view.distCoeffs.cvMat.Get<double>(3, 0));

        // A cancel changes nothing; a malformed file shows its name, logs the error, keeps the matrices.
        var matrix = view.camMatrix;
        Choose("UI_SelectInternalFile", "");
        Assert.Equal("intrinsics.json", view.CaliDataName.text);
        File.WriteAllText(Path.Combine(data, "bad.json"), "{\"cameraMatrix\": [[1, 2");
        Choose("UI_SelectInternalFile", Path.Combine(data, "bad.json"));
        Assert.Equal("bad.json", view.CaliDataName.text);
        Assert.Same(matrix, view.camMatrix);

        File.WriteAllText(Path.Combine(data, "extrinsics.json"), "{\"rvecs\": [0.1, 0.2, 0.3], \"tvecs\": [1, 2, 3]}");
        Choose("UI_SelectExternalFile", Path.Combine(data, "extrinsics.json"));
        Assert.Equal(new[] { 1.0, 2, 3 }, view.CaliData.tvecs);
        Assert.Same(matrix, view.camMatrix);
    }

    [OpenCvFact]
    public void StreamIsUndistortedOntoThePoints()
    {
        string data = Data();
        Start(data);
        var view = CamViewConfig.Instance;
        var points = MeshesManager.Instance.pointsMaterial[0];
        Host.Do("CamViewConfig.OnPlayerImageReady");
        Assert.Same(view.NoSignal, points.GetTexture("_RainbowTex"));

        // A 64x48 grid with a red disc, as the camera's only frame.
        var image = new Cv.Mat(48, 64, Cv.MatType.CV_8UC3, Cv.Scalar.White);
        for (int i = 0; i < 64; i += 8)
        {
            Cv.Cv2.Line(image, new Cv.Point(i, 0), new Cv.Point(i, 47), Cv.Scalar.Black);
            Cv.Cv2.Line(image, new Cv.Point(0, i), new Cv.Point(63, i), Cv.Scalar.Black);
        }
        Cv.Cv2.Circle(image, new Cv.Point(40, 20), 9, Cv.Scalar.Red, -1);
        string png = Path.Combine(data, "frame.png");
        Cv.Cv2.ImWrite(png, image);
        File.WriteAllText(Path.Combine(data, "intrinsics.json"), Intrinsics);
        Choose("UI_SelectInternalFile", Path.Combine(data, "intrinsics.json"));
        Host.Do("type CamViewConfig.WebCamLinkInputField " + png);
        Host.Wait(0.6);

        var expected = new Cv.Mat();
        Cv.Cv2.Undistort(image, expected, Cv.Mat.FromPixelData(3, 3, Cv.MatType.CV_64FC1, new[] { 60.0, 0, 32.5, 0, 62, 24.5, 0, 0, 1 }),
            Cv.Mat.FromPixelData(5, 1, Cv.MatType.CV_64FC1, new[] { -0.3, 0.1, 0.001, 0.002, -0.02 }));
        void AssertUndistorted()
        {
            var texture = (Texture2D)points.GetTexture("_RainbowTex");
            Assert.Same(texture, view.ImageAfter.material.mainTexture);
            Color32[] pixels = texture.GetPixels32();
            for (int y = 0; y < 48; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    var bgr = expected.At<Cv.Vec3b>(47 - y, x);
                    Color32 c = pixels[y * 64 + x];
                    Assert.Equal((bgr.Item2, bgr.Item1, bgr.Item0), (c.r, c.g, c.b));
                }
            }
        }
        Host.Do("CamViewConfig.OnPlayerImageReady");
        AssertUndistorted();

        // Colour mode 4: PointCloud hands each frame to the undistort loop and shows the one it finished.
        points.SetTexture("_RainbowTex", null);
        Global.Instance.ColorMode = 4;
        var p = new[] { new Vector3(0, 0, 5) };
        // The loop runs on its own thread: frames are drawn until it has finished one (5 s at most).
        for (var end = DateTime.Now.AddSeconds(5); points.GetTexture("_RainbowTex") == null && DateTime.Now < end; Thread.Sleep(50))
        {
            DrawingTests.Draw(p, new[] { 1 }, new[] { 1 }, new[] { 0, 0, 0, 0 }, 1);
        }
        AssertUndistorted();
        // The points are projected with the camera that the typed pose and the FOV slider move.
        Host.Do("type CamViewConfig.RelativeXPInputField 0.5");
        Host.Do("slide CamViewConfig.CamFOVSlider 45");
        var uv = DrawingTests.Draw(p, new[] { 1 }, new[] { 1 }, new[] { 0, 0, 0, 0 }, 1).uvs[0];
        Assert.Equal((0.3793, 0.5), (Math.Round(uv.x, 4), Math.Round(uv.y, 4)));

        // The preview toggles from the sixth click on.
        for (int i = 0; i < 5; i++)
        {
            Host.Do("CamViewConfig.UI_ShowImageAfter");
        }
        Assert.True(view.ImageAfter.gameObject.activeSelf);
        Host.Do("CamViewConfig.UI_ShowImageAfter");
        Assert.False(view.ImageAfter.gameObject.activeSelf);
        // Ends the undistort loop.
        PlayerLoopStandIn.Quit();
    }
}
