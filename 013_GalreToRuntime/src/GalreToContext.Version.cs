/*
 * Reports static facts about the running runtime and its host. The executing assembly's
 * informational version is split into four integers, and the host's process bitness, elevation and
 * unattended status are also exposed. All four number properties read through GalreToVersion, so
 * they share its cached string.
 */
using System;
using System.Reflection;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime
{
    public partial class GalreToContext
    {
        static string _galreToVersion;

        public static string GalreToVersion
        {
            get
            {
                // Read once and cached; the number properties still re-split it on every call.
                if (_galreToVersion == null)
                {
                    // The static field is filled without a lock, so two threads reading it first
                    // may each compute the string; both get the same value.
                    _galreToVersion = AssemblyUtilities.GetInformationalVersion(Assembly.GetExecutingAssembly());
                }
                
                return _galreToVersion;
            }
        }

        public static bool Is64BitsProcess
        {
            get { return SystemUtilities.Is64BitsProcess; }
        }

        public static bool IsWow64
        {
            // True only for a 32-bit process running on a 64-bit operating system.
            get { return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess; }
        }

        public static System.Reflection.ProcessorArchitecture SystemProcessorArchitecture
        {
            // Derived only from the operating system's bitness: a 64-bit OS gives Amd64 even in a
            // 32-bit process, otherwise X86.
            get { return Environment.Is64BitOperatingSystem ? System.Reflection.ProcessorArchitecture.Amd64 : System.Reflection.ProcessorArchitecture.X86; }
        }

        public static bool IsAutomated
        {
            // True for a non-interactive process, or whenever the CI environment variable exists,
            // whatever its value.
            get { return !Environment.UserInteractive || Environment.GetEnvironmentVariable("CI") != null; }
        }

        public static TokenElevationType GetTokenElevationType()
        {
            return SystemUtilities.GetTokenElevationType();
        }

        public static string BitnessDescription
        {
            get { return SystemUtilities.BitnessDescription; }
        }

        public static int GalreToMajorVersion
        {
            get
            {
                // Expects at least four dot-separated integer parts, e.g. "4.2.1500.1230" gives 4,
                // 2, 1500, 1230; fewer parts throw IndexOutOfRangeException, a non-numeric part
                // FormatException.
                return Convert.ToInt32(GalreToVersion.Split('.')[0]);
            }
        }

        public static int GalreToMinorVersion
        {
            get
            {
                return Convert.ToInt32(GalreToVersion.Split('.')[1]);
            }
        }

        public static int GalreToBuildNumber
        {
            get
            {
                return Convert.ToInt32(GalreToVersion.Split('.')[2]);
            }
        }

        public static int GalreToBuildTime
        {
            get
            {
                // Takes the fourth dot-separated part, for example 1230 from "4.2.1500.1230".
                return Convert.ToInt32(GalreToVersion.Split('.')[3]);
            }
        }        
    }
}
