/*
 * Reads the operating system's caption and version string from WMI and splits the version into
 * major, minor and build numbers. The parameterless constructor queries WMI through Init, which
 * ends by calling ParseVersion whether or not the query worked. The string constructor skips WMI
 * and parses the given text directly. A failed query leaves name and version null and all three
 * numbers zero, and the Name and Version properties report null as an empty string.
 */
using System;
using System.Linq;
using System.Management;

namespace BelviLix.Telemetry.Client.Extensions.BelviLix
{
    class SystemVersionWMI
    {
        protected string name;
        protected string version;
        protected int major;
        protected int minor;
        protected int build;

        public SystemVersionWMI()
        {
            //default values
            name = null;
            version = null;
            major = 0;
            minor = 0;
            build = 0;

            Init();
        }

        /// <summary>
        /// Parses the given text without touching WMI, e.g. "10.0.19045" gives major 10, minor 0,
        /// build 19045.
        /// </summary>
        public SystemVersionWMI(string testVersion)
        {
            //default values
            name = null;
            version = null;
            major = 0;
            minor = 0;
            build = 0;

            version = testVersion;

            ParseVersion();
        }

        public string Name
        {
            get
            {
                if (name == null)
                    return string.Empty;
                return name;
            }
        }

        public string Version
        {
            get
            {
                if (version == null)
                    return string.Empty;
                return version;
            }
        }

        public int Major
        {
            get { return major; }
        }

        public int Minor
        {
            get { return minor; }
        }

        public int Build
        {
            get { return build; }
        }

        protected void Init()
        {
            try
            {
                // Queries the Win32_OperatingSystem class in the local machine's root\cimv2
                // namespace.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(@"\\" + System.Environment.MachineName + @"\root\cimv2"), new ObjectQuery("SELECT * FROM Win32_OperatingSystem")))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject mObject in results)
                    {
                        // Disposes each result object; both paths below break, so only the first
                        // non-null result is read.
                        using (mObject)
                        {
                            if (mObject != null)
                            {
                                object val = mObject.GetPropertyValue("Version");
                                if (val != null)
                                    version = val.ToString() ?? string.Empty;
                                val = mObject.GetPropertyValue("Caption");
                                // A missing Caption keeps any version already read but leaves name
                                // null.
                                if (val == null)
                                    break;
                                name = val.ToString() ?? string.Empty;
                                break;
                            }
                        }
                    }
                }
            }
                catch (Exception)
                {
                    //set defaults...something went wrong
                    name = null;
                    version = null;
                }
                // Runs after the catch as well, so after a failure the numbers are reset to zero
                // from the null version.
                ParseVersion(); //parse version to get major, minor, and build from system version
        }

        /// <summary>
        /// Resets the numbers first, so any part that is missing or not an integer stays zero.
        /// </summary>
        protected void ParseVersion()
        {
            //set defaults (used for failure)
            major = 0;
            minor = 0;
            build = 0;
            if (string.IsNullOrEmpty(version))
                return;

            char delimiter = FindSeparator(version);
            // No separator means the whole text is parsed as major, e.g. "10" gives 10, while
            // "v1.2" starts with a non-digit, fails TryParse and gives 0.
            if (delimiter == (char)0)
            {
                if (!Int32.TryParse(version, out major))
                    major = 0;
                return;
            }
            // Parts after the third are ignored, e.g. "6.1.7601.1" gives 6, 1, 7601.
            string[] parts = version.Split(delimiter);
            string majorText = (parts.Length >= 1) ? parts[0] : null;
            string minorText = (parts.Length >= 2) ? parts[1] : null;
            string buildText = (parts.Length >= 3) ? parts[2] : null;

            if (!string.IsNullOrEmpty(majorText))
                if (!Int32.TryParse(majorText, out major))
                    major = 0;
            if (!string.IsNullOrEmpty(minorText))
                if (!Int32.TryParse(minorText, out minor))
                    minor = 0;
            if (!string.IsNullOrEmpty(buildText))
                if (!Int32.TryParse(buildText, out build))
                    build = 0;
        }

        /// <summary>
        /// Returns the first non-digit character as the separator, or (char)0 when the text is
        /// empty, starts with a non-digit or is all digits.
        /// </summary>
        protected char FindSeparator(string version)
        {
            if (string.IsNullOrEmpty(version)) return (char)0;
            if (!char.IsDigit(version[0])) return (char)0;
            foreach (char c in version)
            {
                if (!char.IsDigit(c))
                    return c;
            }
            return (char)0;
        }
    }
}
