/*
 * Describes one available software release as a name and a version. It also holds the fixed set of
 * accepted software names that both parsing and lookup check against.
 */
using System;
using System.Linq;

namespace UpdateManager
{
    class Update
    {
        public static readonly string PCM = "PCM";
        public static readonly string ACM = "ACM";
        public static readonly string SLC = "SLC";
        public static readonly string SAV = "SAV";

        /// <summary>
        /// Name checks against this array are exact and case-sensitive, so "pcm" is rejected.
        /// </summary>
        private static readonly string[] softwares = 
        { 
            PCM, 
            ACM, 
            SAV,
            SLC
        };

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private Version _version;

        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public static bool ValidName(string value)
        {
            if (softwares.Contains(value))
            {
                return true;
            }
            return false;
        }

        public Update(string name, string version)
        {
            _name = name;
            // Throws for a version string that Version cannot parse, and does not check the name.
            // UpdateList validates both before building an Update.
            _version = new Version(version);
        }
    }
}
