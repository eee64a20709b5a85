/*
 * Decides by extension whether a path names a video, and writes one still image of a video to a
 * given path. CreateThumbnail asks the Windows shell first, turning its WPF bitmap into a GDI+
 * bitmap saved as JPEG, and otherwise runs ffmpeg.exe. The methods share no state.
 */
using System.Diagnostics;

using ELTATIX.Objects.Constants;
using Microsoft.WindowsAPICodePack.Shell;

// ReSharper disable once CheckNamespace
namespace ELTATIX.Extensions;

    public static class VideoExtensions
    {
        public static bool IsVideoFile(string filePath)
        {
            // Null, empty and whitespace-only paths throw instead of returning false.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("File path cannot be null or empty.", nameof(filePath));
            }

            // Extract the file extension directly from the file path
            var extension = Path.GetExtension(filePath);

            // Check if the extension matches with the video extensions list using StringComparison.OrdinalIgnoreCase for case-insensitive comparison
            foreach (var videoExtension in GeneralConstants.VideoExtensions)
            {
                // Only the last extension counts, so "a.mp4.txt" is compared as ".txt"; the first
                // case-insensitive match returns.
                if (string.Equals(extension, videoExtension, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool CreateThumbnail(string filepath, string pathToThumbnail)
        {
            // The shell thumbnail (Windows only: it goes through WPF) is tried first, and ffmpeg
            // runs only when the shell gives no bitmap.
            return (Environment.OSVersion.Platform == PlatformID.Win32NT && ThumbnailExists(filepath, pathToThumbnail)) || MakeThumbnailFromVideo(filepath, pathToThumbnail);
        }

        private static bool MakeThumbnailFromVideo(string video, string pathToThumbnail)
        {
            // ffmpeg.exe is taken from the application's base directory; it seeks to one second
            // and writes a single frame to pathToThumbnail.
            var processInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe"),
                Arguments = $"-i \"{video}\" -ss 00:00:01 -frames:v 1 \"{pathToThumbnail}\"",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = false
            };

            using var process = new Process();
            process.StartInfo = processInfo;
            process.Start();
            // This waits with no timeout, and if ffmpeg.exe is absent, Start throws rather than
            // this method returning false.
            process.WaitForExit();
            return process.ExitCode == 0; // Returns true if FFmpeg successfully creates the thumbnail
        }

        private static bool ThumbnailExists(string videoPath, string pathToThumbnail)
        {
            using var shellObject = ShellObject.FromParsingName(videoPath);
            // Returning false here makes CreateThumbnail fall back to ffmpeg.
            if (shellObject.Thumbnail.BitmapSource == null)
            {
                return false;
            }

            var saveBitmapSource = BitmapFromSource(shellObject.Thumbnail.BitmapSource);
            // The image is written as JPEG whatever extension pathToThumbnail has.
            saveBitmapSource.Save(
                pathToThumbnail
                , System.Drawing.Imaging.ImageFormat.Jpeg);
            return true;
        }

        private static System.Drawing.Bitmap BitmapFromSource(System.Windows.Media.Imaging.BitmapSource bitmapsource)
        {
            //convert image format
            using var outStream = new MemoryStream();
            System.Windows.Media.Imaging.BitmapEncoder enc =
                new System.Windows.Media.Imaging.BmpBitmapEncoder();

            enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapsource));
            enc.Save(outStream);
            using var bitmap = new System.Drawing.Bitmap(outStream);
            // A Bitmap loaded from a stream needs that stream for its whole life, so a copy is
            // returned, which lets outStream and the first bitmap be disposed here.
            return new System.Drawing.Bitmap(bitmap);
        }
    }
