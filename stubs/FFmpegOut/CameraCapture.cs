// Stand-in for FFmpegOut (FFmpeg video capture for Unity): CameraCapture pipes blank frames of its size to ffmpeg and writes an .mp4.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FFmpegOut
{
    public class CameraCapture : MonoBehaviour
    {
        [SerializeField] private int _width = 1920;
        [SerializeField] private int _height = 1080;
        [SerializeField] private float _frameRate = 30;

        [NonSerialized] private Process ffmpeg;
        [NonSerialized] private string sessionName;
        [NonSerialized] private byte[] frame;
        [NonSerialized] private int lastFrameSent = -1;
        [NonSerialized] private string errorTail = "";

        public int width
        {
            get => _width;
            set => _width = value;
        }

        public int height
        {
            get => _height;
            set => _height = value;
        }

        public string LastFileName { get; private set; }

        // Sends this frame to the file named fileName (in the clips folder), opening it if needed; remember makes it LastFileName.
        public void Capturing(string fileName, bool remember)
        {
            if (!enabled)
                return;
            if (ffmpeg != null && sessionName != fileName)
                Close();
            if (ffmpeg == null)
                Open(fileName);
            if (remember)
                LastFileName = fileName + ".mp4";
            PushFrame();
        }

        private void LateUpdate()
        {
            if (ffmpeg == null)
            {
                Open(gameObject.name + DateTime.Now.ToString(" yyyy-MM-dd HH-mm-ss"));
                LastFileName = sessionName + ".mp4";
            }
            PushFrame();
        }

        private void OnDisable() => Close();

        private void OnDestroy() => Close();

        internal static string ClipsFolder()
        {
            var videos = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos, Environment.SpecialFolderOption.DoNotVerify);
            if (string.IsNullOrEmpty(videos))
                videos = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", "Videos");
            return Path.Combine(videos, "JJClips");
        }

        private void Open(string name)
        {
            // The video has the capture's size (the aspect ratio's), whatever its camera draws into.
            var w = Math.Max(2, _width & ~1);
            var h = Math.Max(2, _height & ~1);
            var rate = Time.captureFramerate > 0 ? Time.captureFramerate : _frameRate;
            var folder = ClipsFolder();
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name + ".mp4");
            var info = new ProcessStartInfo("ffmpeg")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            foreach (var arg in new[]
                     {
                         "-y", "-hide_banner", "-loglevel", "error", "-f", "rawvideo", "-pix_fmt", "gray",
                         "-s", w + "x" + h, "-r", rate.ToString(System.Globalization.CultureInfo.InvariantCulture),
                         "-i", "-", "-c:v", "libx264", "-preset", "ultrafast", "-pix_fmt", "yuv420p", path
                     })
                info.ArgumentList.Add(arg);
            try
            {
                ffmpeg = Process.Start(info);
            }
            catch (Exception e)
            {
                Debug.LogError("FFmpegOut: cannot start ffmpeg: " + e.Message);
                return;
            }
            errorTail = "";
            ffmpeg.ErrorDataReceived += (_, e) =>
            {
                if (e.Data != null)
                    errorTail = e.Data;
            };
            ffmpeg.BeginErrorReadLine();
            ffmpeg.BeginOutputReadLine();
            sessionName = name;
            frame = new byte[w * h];
            lastFrameSent = -1;
        }

        // One blank frame per engine frame: nothing renders, so the picture is black.
        private void PushFrame()
        {
            // Exactly one frame goes out per engine frame, however much time has passed.
            // FFmpegOut's CameraCapture instead compares the elapsed time with the frame interval,
            // and skips or repeats frames to keep the video's frame rate.
            if (ffmpeg == null || lastFrameSent == Time.frameCount)
                return;
            lastFrameSent = Time.frameCount;
            try
            {
                ffmpeg.StandardInput.BaseStream.Write(frame, 0, frame.Length);
            }
            catch (IOException e)
            {
                Debug.LogError("FFmpegOut: ffmpeg stopped: " + e.Message + " " + errorTail);
                Close();
            }
        }

        private void Close()
        {
            if (ffmpeg == null)
                return;
            var process = ffmpeg;
            ffmpeg = null;
            try
            {
                process.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            process.WaitForExit();
            if (process.ExitCode != 0)
                Debug.LogError("FFmpegOut: ffmpeg failed for " + sessionName + ": " + errorTail);
            process.Dispose();
            frame = null;
        }
    }
}
