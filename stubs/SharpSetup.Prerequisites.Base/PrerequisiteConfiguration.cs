// Stand-in for the SharpSetup framework's SharpSetup.Prerequisites.Base library, written from the
// plug-in's calls: only the members that it uses.
using System.Collections.Generic;
using System.Xml;

namespace SharpSetup.Prerequisites.Base
{
    /// <summary>
    /// What the host hands a prerequisite: its name, its serialized settings, where the setup's
    /// archive is and the translations that the host set.
    /// </summary>
    public class PrerequisiteConfiguration
    {
        private readonly PrerequisiteBase _prerequisite;

        public PrerequisiteConfiguration(PrerequisiteBase prerequisite)
        {
            _prerequisite = prerequisite;
            Context = new PrerequisiteContext();
            Translations = new Dictionary<string, string>();
        }

        public string Name { get; set; }

        public XmlDocument Xml { get; set; }

        public PrerequisiteContext Context { get; private set; }

        public IDictionary<string, string> Translations { get; private set; }

        /// <summary>
        /// The host's translation of the key, else the prerequisite's own default.
        /// </summary>
        public string GetTranslationOrDefault(string key)
        {
            string translation;
            return Translations.TryGetValue(key, out translation) ? translation : _prerequisite.TranslatableStrings[key];
        }
    }

    public class PrerequisiteContext
    {
        public string ArchiveDirectory { get; set; }
    }
}
