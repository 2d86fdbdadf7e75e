using System;
using System.IO;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Paths of the suite that the app is installed in: the app sits in its own folder inside the
    /// suite's folder.
    /// </summary>
    public static class HPSACommon
    {
        public static string ParentPath { get; } = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));

        /// <summary>
        /// From version 9 on, the suite keeps its framework assemblies in the parent folder.
        /// </summary>
        public static bool IsHPSA9OrHigher { get; } = File.Exists(Path.Combine(ParentPath, "HP.SupportFramework.Common.dll"));

        public static bool Is64BitSystem
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static string HPSFViewerPath
        {
            get { return Path.Combine(ParentPath, "HPSFViewer.exe"); }
        }

        /// <summary>
        /// The registry segment that 32-bit software uses on a 64-bit system, with its separator.
        /// </summary>
        public static string Set64BitPath()
        {
            return Is64BitSystem ? "Wow6432Node\\" : "";
        }
    }
}
