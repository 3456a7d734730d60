/*
 * Reads the executing assembly's file version, build-time attribute and location once, in a static
 * constructor, and exposes them as static properties. GetFullInfo combines version, build date and
 * build type into a text summary. GetMetadata can instead overwrite Version and BuildDate from
 * assembly metadata keys.
 */
using System.Collections.Generic;
using System.Reflection;

namespace CheckBox.FiscalDriver
{
    internal static class DriverInformations
    {
        public static string Version { get; private set; } = "0.0.0.0";
        public static string VersionShort { get; private set; } = "0.0.0";
        public static string BuildDate { get; private set; } = string.Empty;
        public static string BuildType { get; private set; } = string.Empty;
        public static string Location { get; private set; } = string.Empty;
        static DriverInformations()
        {
            var assembly = Assembly.GetExecutingAssembly();
            try
            {
                var version = new System.Version(assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version);
                Version = version.ToString();
                VersionShort = $"{version.Major}.{version.Minor}.{version.Build}";
            }
            catch
            {
                Version = "1.0.0.1";
                VersionShort = "1.0.0";
            }
            var buildTime = assembly.GetCustomAttribute<BuildTimeAttribute>();
            // Becomes null, not empty, when the assembly lacks the attribute.
            BuildDate = buildTime?.BuildDateTime;
            BuildType = GetBuildType();

            Location = assembly.Location;
        }

        /// <summary>   Gets the metadata. </summary>
        private static void GetMetadata()
        {
            //Getting the executing assembly and checking if the assembly have a tag with information.
            IEnumerable<AssemblyMetadataAttribute> asemblyMetaData = Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>();
            foreach (var data in asemblyMetaData)
            {
                // DriverName entries are skipped and unknown keys ignored; a later duplicate key
                // overwrites an earlier one.
                if (data.Key.Equals("DriverName")) continue;
                else if (data.Key.Equals("DriverVersion"))
                    Version = (data.Value);
                else if (data.Key.Equals("BuildTime"))
                    BuildDate = (data.Value);
            }
        }

        private static string GetBuildType()
        {
            return "SAB";
        }

        public static string GetFullInfo()
        {
            // Lines are joined with "\n"; VersionShort and Location are left out.
            return $"Driver Version: {Version}\nBuild Date: {BuildDate}\nBuild Type: {BuildType}";
        }
    }
}
