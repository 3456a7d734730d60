using System;

namespace CheckBox.FiscalDriver
{
    /// <summary>
    /// The time the assembly was built, stamped by the project file and read by DriverInformations.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class BuildTimeAttribute : Attribute
    {
        public string BuildDateTime { get; }

        public BuildTimeAttribute(string buildDateTime)
        {
            BuildDateTime = buildDateTime;
        }
    }
}
