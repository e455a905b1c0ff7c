// Stand-in for the SharpSetup framework's SharpSetup.Prerequisites.Base library, written from the
// plug-in's calls: only the members that it uses.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SharpSetup.Prerequisites.Base
{
    /// <summary>
    /// Marks a prerequisite class; the host finds it by Id and shows Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrerequisiteIdAttribute : Attribute
    {
        public PrerequisiteIdAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }
    }

    public abstract class PrerequisiteBase
    {
        /// <summary>
        /// Set by the host; not part of the prerequisite's serialized settings.
        /// </summary>
        [XmlIgnore]
        public PrerequisiteConfiguration Configuration { get; set; }

        public abstract void Prepare();

        public abstract void Download();

        public abstract void Install();

        public abstract string Name { get; }

        public abstract PrerequisiteStatus Status { get; }

        /// <summary>
        /// A new dictionary on each call, for the prerequisite to add its own keys to.
        /// </summary>
        public virtual IDictionary<string, string> TranslatableStrings
        {
            get { return new Dictionary<string, string>(); }
        }
    }

    public enum PrerequisiteStatusType
    {
        /// <summary>
        /// Nothing was decided.
        /// </summary>
        Unknown,
        Completed,
        Failed,
    }

    public class PrerequisiteStatus
    {
        public PrerequisiteStatusType Type { get; set; }

        public string Description { get; set; }
    }
}
