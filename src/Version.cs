namespace telmeren.Tools.Diagnostic
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A version number of four numeric parts, Major.Minor.Build.Revision, ordered part by part.
    /// </summary>
    public class Version : IComparable<Version>
    {
        /// <summary>Constructor. Json.NET also builds a Version through it, by the parameter names.</summary>
        public Version(int major, int minor, int build, int revision)
        {
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.Revision = revision;
        }

        public int Major { get; }

        public int Minor { get; }

        public int Build { get; }

        public int Revision { get; }

        /// <summary>Reads "1", "1.2", "1.2.3" or "1.2.3.4"; parts left out are 0. Any other text throws.</summary>
        public static Version Parse(string text)
        {
            var parts = text.Split('.');
            if (parts.Length > 4)
                throw new FormatException("A version has at most four parts: " + text);
            var numbers = new int[4];
            for (int i = 0; i < parts.Length; i++)
                numbers[i] = int.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture);
            return new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
        }

        public int CompareTo(Version other)
        {
            if (other == null)
                return 1;
            int ret = this.Major.CompareTo(other.Major);
            if (ret == 0)
                ret = this.Minor.CompareTo(other.Minor);
            if (ret == 0)
                ret = this.Build.CompareTo(other.Build);
            if (ret == 0)
                ret = this.Revision.CompareTo(other.Revision);
            return ret;
        }

        /// <summary>All four parts, e.g. "1.2.0.0"; with shortForm the revision is left out.</summary>
        public string ToString(bool shortForm)
        {
            var ret = $"{this.Major}.{this.Minor}.{this.Build}";
            return shortForm ? ret : ret + "." + this.Revision;
        }

        public override string ToString()
        {
            return this.ToString(false);
        }
    }
}
