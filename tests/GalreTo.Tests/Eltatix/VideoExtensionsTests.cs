using System;
using System.Diagnostics;
using System.IO;
using ELTATIX.Extensions;
using Xunit;

namespace GalreTo.Tests.Eltatix
{
    public class VideoExtensionsTests
    {
        [Fact]
        public void IsVideoFileTellsVideosByExtension()
        {
            Assert.True(VideoExtensions.IsVideoFile("/tmp/clip.MP4"));
            Assert.False(VideoExtensions.IsVideoFile("/tmp/notes.txt"));
            Assert.False(VideoExtensions.IsVideoFile("/tmp/mp4"));
            Assert.Throws<ArgumentException>(() => VideoExtensions.IsVideoFile(" "));
        }

        [Fact]
        public void CreateThumbnailWritesJpegOfVideoAndFailsForMissingFile()
        {
            // The code runs ffmpeg.exe from the program folder; here it is Debian's ffmpeg.
            var ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe");
            if (!File.Exists(ffmpeg))
            {
                Run("ln", $"-sf /usr/bin/ffmpeg \"{ffmpeg}\"");
            }

            var dir = Path.Combine(Path.GetTempPath(), "eltatix-video-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var video = Path.Combine(dir, "clip.mp4");
            Run("/usr/bin/ffmpeg", $"-nostdin -loglevel error -f lavfi -i testsrc=duration=2:size=64x48:rate=10 \"{video}\"");

            var thumbnail = Path.Combine(dir, "clip.jpg");
            Assert.True(VideoExtensions.CreateThumbnail(video, thumbnail));
            var head = File.ReadAllBytes(thumbnail);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { head[0], head[1] });

            Assert.False(VideoExtensions.CreateThumbnail(Path.Combine(dir, "missing.mp4"), Path.Combine(dir, "missing.jpg")));
            Directory.Delete(dir, true);
        }

        private static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
