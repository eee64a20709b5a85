// Stand-in for Microsoft.WindowsAPICodePack.Shell.ShellThumbnail: the shell's thumbnail of a video is
// taken here as the frame at one second, extracted by ffmpeg (ffmpeg.exe beside the program) and read by WPF.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellThumbnail
    {
        private readonly string path;

        internal ShellThumbnail(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Null when the item has no thumbnail: the file is missing or ffmpeg can read no frame from it.
        /// </summary>
        public BitmapSource BitmapSource
        {
            get
            {
                if (!File.Exists(this.path))
                {
                    return null;
                }

                var frame = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe"),
                    "-nostdin -loglevel error -i \"" + this.path + "\" -ss 00:00:01 -frames:v 1 \"" + frame + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                try
                {
                    using (var process = Process.Start(info))
                    {
                        process.WaitForExit();
                    }

                    if (!File.Exists(frame))
                    {
                        return null;
                    }

                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(frame);
                    bitmap.EndInit();
                    bitmap.Freeze();
                    return bitmap;
                }
                finally
                {
                    File.Delete(frame);
                }
            }
        }
    }
}
