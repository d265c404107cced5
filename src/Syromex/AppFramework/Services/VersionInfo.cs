/*
 * Holds an application version as a normalized name string plus an integer code. Versions are
 * ordered by code first and then by the dotted name. Changed is raised only when a setter or
 * Assign actually alters a value. Because this is a struct, each copy carries its own fields and
 * handler list, so changes made on a copy neither update nor notify the original.
 */
using System;

namespace Syromex.AppFramework.Services
{
    internal struct VersionInfo : IComparable, IComparable<VersionInfo>, IEquatable<VersionInfo>
    {
        private string version;
        private int code;

        public VersionInfo(string version, int versionCode)
        {
            // A struct constructor must assign every field, including the event's backing
            // delegate.
            changed = null;
            code = versionCode;
            // Commas become dots and spaces are removed, so "1, 2,3" is stored as "1.2.3"; null
            // becomes empty.
            if (!string.IsNullOrEmpty(version))
                this.version = version.Replace(',', '.').Replace(" ", "");
            else
                this.version = string.Empty;
        }

        public string Name
        {
            get { return version; }
            // Unlike the constructor, the setter stores the value without normalizing it;
            // CompareTo normalizes both names again when comparing.
            set
            {
                if (value != version)
                {
                    version = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }
        public int Code
        {
            get { return code; }
            set
            {
                if (value != code)
                {
                    code = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        public void Assign(VersionInfo newVersion)
        {
            if (newVersion.Name != version ||
                newVersion.code != code)
            {
                version = newVersion.Name;
                code = newVersion.Code;
                OnChanged(EventArgs.Empty);
            }
        }

        public void Assign(string newVersion, int newVersionCode)
        {
            if (newVersion != version ||
                newVersionCode != code)
            {
                version = newVersion;
                code = newVersionCode;
                OnChanged(EventArgs.Empty);
            }
        }

        private event EventHandler changed;
        public event EventHandler Changed
        {
            add { changed += value; }
            remove { changed -= value; }
        }
        private void OnChanged(EventArgs e)
        {
            if (changed != null)
                changed(this, e);
        }

        public int CompareTo(object obj)
        {
            // The cast throws when obj is null or not a VersionInfo.
            return CompareTo((VersionInfo)obj);
        }

        public int CompareTo(VersionInfo other)
        {
            return CompareTo(other.Name, other.Code);
        }

        public int CompareTo(string otherVersion, int otherVersionCode)
        {
            // The code decides first: code 3 outranks code 2 whatever the names say.
            int result = code.CompareTo(otherVersionCode);
            if (result != 0)
                return result;

            if (!string.IsNullOrEmpty(version) && !string.IsNullOrEmpty(otherVersion))
            {
                otherVersion = otherVersion.Replace(',', '.').Replace(" ", "");
                // System.Version compares each part numerically, so "1.2.3" vs "1.2.10" gives -1
                // because 3 < 10, and "1.2" sorts below "1.2.0". It throws on text it cannot
                // parse, such as the single number "7".
                Version vx = new Version(version.Replace(',', '.').Replace(" ", ""));
                Version vy = new Version(otherVersion);
                return vx.CompareTo(vy);
            }
            else if (!string.IsNullOrEmpty(version))
                return 1;
            else if (!string.IsNullOrEmpty(otherVersion))
                return -1;
            else
                return 0;
        }

        public bool Equals(VersionInfo other)
        {
            // Equality follows the ordering, so names "1.2.0" and "1.2" with the same code are not
            // equal.
            return CompareTo(other) == 0;
        }
    }
}
