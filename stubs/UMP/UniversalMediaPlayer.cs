// Stands in for UMP's media player (UMP.UniversalMediaPlayer): plays Path (a video or image file, or a stream URL)
// with OpenCvSharp's VideoCapture and copies each frame into the _MainTex of its RenderingObjects' materials.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using OpenCVForUnity.UnityUtils;
using UnityEngine;
using Cv = OpenCvSharp;
using Debug = UnityEngine.Debug;

namespace UMP
{
    /// <summary>
    /// A media player: a reader thread decodes frames; Update shows each one once it is older than the network
    /// caching time.
    /// </summary>
    public class UniversalMediaPlayer : MonoBehaviour
    {
        /// <summary>
        /// The media: a file path or a stream URL.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Objects whose renderer's material gets each frame as _MainTex.
        /// </summary>
        public GameObject[] RenderingObjects { get; set; } = new GameObject[0];

        private int networkCaching = 300;
        private CancellationTokenSource playing;
        private ConcurrentQueue<(long time, Cv.Mat frame)> frames = new ConcurrentQueue<(long, Cv.Mat)>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private Texture2D texture;

        /// <summary>
        /// Sets the delay of shown frames, in milliseconds.
        /// </summary>
        public void Change_desktopNetworkCaching(int milliseconds)
        {
            networkCaching = milliseconds;
        }

        /// <summary>
        /// Opens Path and starts playing it from the start.
        /// </summary>
        public void Play()
        {
            Release();
            playing = new CancellationTokenSource();
            string path = Path;
            var token = playing.Token;
            var queue = frames;
            new Thread(() => Read(path, token, queue)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops playing and drops the frames not yet shown.
        /// </summary>
        public void Release()
        {
            playing?.Cancel();
            playing = null;
            frames = new ConcurrentQueue<(long, Cv.Mat)>();
        }

        private void Read(string path, CancellationToken token, ConcurrentQueue<(long time, Cv.Mat frame)> queue)
        {
            try
            {
                using (var capture = new Cv.VideoCapture(path))
                {
                    if (!capture.IsOpened())
                    {
                        Debug.LogError("UniversalMediaPlayer: cannot open " + path);
                        return;
                    }
                    // A file is read at its own frame rate; a stream gives frames as they come.
                    double fps = File.Exists(path) ? capture.Fps : 0;
                    long start = clock.ElapsedMilliseconds;
                    for (int i = 1; !token.IsCancellationRequested; i++)
                    {
                        var frame = new Cv.Mat();
                        if (!capture.Read(frame) || frame.Empty())
                        {
                            frame.Dispose();
                            break;
                        }
                        queue.Enqueue((clock.ElapsedMilliseconds, frame));
                        long wait = fps > 0 ? start + (long)(i * 1000 / fps) - clock.ElapsedMilliseconds : 0;
                        if (wait > 0) Thread.Sleep((int)wait);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("UniversalMediaPlayer: " + e.Message);
            }
        }

        private void Update()
        {
            Cv.Mat latest = null;
            long now = clock.ElapsedMilliseconds;
            while (frames.TryPeek(out var item) && now - item.time >= networkCaching && frames.TryDequeue(out item))
            {
                latest?.Dispose();
                latest = item.frame;
            }
            if (latest == null)
            {
                return;
            }
            using (latest)
            using (var rgba = new Cv.Mat())
            {
                Cv.Cv2.CvtColor(latest, rgba, Cv.ColorConversionCodes.BGR2RGBA);
                if (texture == null || texture.width != rgba.Cols || texture.height != rgba.Rows)
                {
                    texture = new Texture2D(rgba.Cols, rgba.Rows, TextureFormat.RGBA32, false);
                }
                Utils.CopyToTexture(rgba, texture);
            }
            foreach (GameObject go in RenderingObjects)
            {
                go.GetComponent<Renderer>().material.SetTexture("_MainTex", texture);
            }
        }

        private void OnDestroy()
        {
            Release();
        }
    }
}
