// Stand-in for Silverlight's sllauncher.exe: no Silverlight runtime exists here, so it only checks its command
// line (/uninstall /origin:<url>, or /emulate:<xap file> [/overwrite] /origin:<url>) and says what it would do.
using System;
using System.IO;
using System.Linq;

namespace SilverlightLauncher
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var origin = Value(args, "/origin:");
            var xap = Value(args, "/emulate:");
            if (origin == null || (xap == null && !args.Contains("/uninstall")))
            {
                Console.Error.WriteLine("sllauncher: usage: /uninstall /origin:<url> | /emulate:<xap file> [/overwrite] /origin:<url>");
                return 2;
            }

            if (xap == null)
            {
                Console.WriteLine("sllauncher: uninstall " + origin);
                return 0;
            }

            if (!File.Exists(xap))
            {
                Console.Error.WriteLine("sllauncher: no application file " + xap);
                return 1;
            }

            Console.WriteLine("sllauncher: run " + xap + " (" + new FileInfo(xap).Length + " bytes) from " + origin);
            return 0;
        }

        private static string Value(string[] args, string name) =>
            args.Where(x => x.StartsWith(name, StringComparison.OrdinalIgnoreCase)).Select(x => x.Substring(name.Length)).FirstOrDefault();
    }
}
