using System;

namespace NorraTia
{
    /// <summary>
    /// The version of a board driver class, read by BoardPlugin into BoardBase.Version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class VersionAttribute : Attribute
    {
        public VersionAttribute(string version)
        {
            Version = version;
        }

        public string Version { get; private set; }
    }
}
