/*
 * Declares an installer prerequisite that does not install anything: it checks the registry and
 * reports whether the version chosen in VersionRequired, or a newer one, is already installed.
 * Status reads the subkey names under the key it opens in HKEY_LOCAL_MACHINE. It keeps only those
 * subkeys that have a Personel child with a non-empty ProgramDizini value, then compares their
 * names with fixed version strings. Name and the status descriptions fill translatable templates
 * whose keys TranslatableStrings registers, including one hr_ entry per version taken from
 * _versionNames. Prepare copies the configuration and this assembly into the archive directory.
 */
using Microsoft.Win32;
using SharpSetup.Prerequisites.Base;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Hr
{
    /// <summary>
    /// Instances serialize under the prerequisiteObject root element, and PrerequisiteId registers
    /// the type under the id "hr".
    /// </summary>
    [XmlRoot("prerequisiteObject", Namespace = "http://sharpsetup.eu/schemas/prerequisite/2011")]
    [PrerequisiteId("hr", "Netsis Personel Kurulumu")]
    public class HrPrerequisite : PrerequisiteBase
    {
        /// <summary>
        /// Shown in a property grid under the Check category, with its values converted by the
        /// nested converter declared at the end of the class.
        /// </summary>
        [TypeConverter(typeof (DescriptionAttributeEnumTypeConverter_HrVersion))]
        [Category("Check")]
        [Description("Version of Netsis Personel to check for.")]
        public HrVersion VersionRequired { get; set; }

        /// <summary>
        /// Filled in the constructor and read only by TranslatableStrings, which turns each entry
        /// into a key such as hr_Hr70.
        /// </summary>
        private Dictionary<HrVersion, string> _versionNames = new Dictionary<HrVersion, string>();

        /// <summary>
        /// Each of the four HrVersion members gets one entry, so every value VersionRequired can
        /// take has an hr_ translation key.
        /// </summary>
        public HrPrerequisite()
        {
            _versionNames.Add(HrVersion.Hr50, "Netsis Personel 5.0");
            _versionNames.Add(HrVersion.Hr70, "Netsis Personel 7.0");
            _versionNames.Add(HrVersion.Hr80, "Netsis Personel 8.0");
            _versionNames.Add(HrVersion.Hr90, "Netsis Personel 9.0");
        }

        public override void Prepare()
        {
            // The configuration XML lands in the archive directory as the configuration name plus
            // ".sspf".
            Configuration.Xml.Save(Path.Combine(Configuration.Context.ArchiveDirectory, Configuration.Name + ".sspf"));
            // File.Copy is called without overwrite, so it throws IOException when a file with the
            // assembly's name already exists in the archive directory.
            File.Copy(Assembly.GetExecutingAssembly().Location, Path.Combine(Configuration.Context.ArchiveDirectory, Path.GetFileName(Assembly.GetExecutingAssembly().Location)));
        }

        /// <summary>
        /// Download and Install are left empty, so this prerequisite does nothing beyond reporting
        /// Status.
        /// </summary>
        public override void Download()
        {
        }

        public override void Install()
        {
        }

        /// <summary>
        /// Hidden from the property grid. The text fills the Min_Hr_Version template with the
        /// translation of "hr_" plus the enum name, for example hr_Hr80.
        /// </summary>
        [Browsable(false)]
        public override string Name
        {
            get
            {
                return string.Format(Configuration.GetTranslationOrDefault("Min_Hr_Version"),
                    Configuration.GetTranslationOrDefault("hr_" + VersionRequired));
            }
        }

        [Browsable(false)]
        public override PrerequisiteStatus Status
        {
            get
            {
                using RegistryKey netsisKey = Registry.LocalMachine.OpenSubKey(@"Software\Netsis");
                // When the key is missing, a one-element array holding an empty name is used
                // instead. installedVersions then gets a single null slot, so every case below
                // fails.
                string[] versionKeyNames = netsisKey != null ? netsisKey.GetSubKeyNames() : new string[] { string.Empty };
                // Holds at least one slot. A slot stays null unless that version's subkey has a
                // Personel key with a non-empty ProgramDizini, and slot indexes match
                // versionKeyNames.
                string[] installedVersions = new string[versionKeyNames.Length != 0 ? versionKeyNames.Length : 1];
                if (netsisKey != null)
                {
                    for (int index = 0; index < versionKeyNames.Length; ++index)
                    {
                        using RegistryKey versionKey = netsisKey.OpenSubKey(versionKeyNames[index]);
                        if (versionKey != null)
                        {
                            // Only version subkeys listing a Personel child, matched regardless of
                            // case, are opened further.
                            if (!(versionKey.GetSubKeyNames().Where(t => t.Equals("Personel", StringComparison.InvariantCultureIgnoreCase)).Count() > 0))
                                continue;

                            using RegistryKey personelKey = versionKey.OpenSubKey("Personel");
                            if (personelKey == null)
                                continue;
                            // A missing value reads as the empty string, which leaves that slot
                            // null.
                            string programDizini = personelKey.GetValue("ProgramDizini", string.Empty).ToString();
                            if (!string.IsNullOrEmpty(programDizini))
                                installedVersions[index] = versionKeyNames[index];
                        }
                    }
                }
                // There is no default case, so a VersionRequired outside the four members returns
                // this object with its initial Type and Description.
                var prerequisiteStatus = new PrerequisiteStatus();
                switch (VersionRequired)
                {
                    case HrVersion.Hr50:
                        // Matching is exact and case-sensitive on the subkey name. The required
                        // version or any newer one passes.
                        if (!(installedVersions.Contains("5.0") || installedVersions.Contains("7.0") || installedVersions.Contains("8.0") || installedVersions.Contains("9.0")))
                        {
                            // This failure text reuses the Min_Hr_Version template that Name uses,
                            // while the other cases use Min_Required_Version.
                            prerequisiteStatus.Type = PrerequisiteStatusType.Failed;
                            prerequisiteStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Min_Hr_Version"),
                                Configuration.GetTranslationOrDefault("hr_" + VersionRequired));
                            break;
                        }
                        // The reported version is the highest one found. The final "5.0" branch is
                        // reached only when "5.0" itself matched above. Example: with "7.0" and
                        // "9.0" installed, it reports 9.0.
                        prerequisiteStatus.Type = PrerequisiteStatusType.Completed;
                        prerequisiteStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Hr_AlreadyInstalled"),
                            string.Format("Netsis Personel {0}", installedVersions.Contains("9.0") ? "9.0" : (installedVersions.Contains("8.0") ? "8.0" : (installedVersions.Contains("7.0") ? "7.0" : "5.0"))));
                        break;
                    // This case follows the Hr50 pattern without "5.0". An installation with only
                    // "8.0" passes and reports 8.0, while one with only "5.0" fails.
                    case HrVersion.Hr70:
                        if (!(installedVersions.Contains("7.0") || installedVersions.Contains("8.0") || installedVersions.Contains("9.0")))
                        {
                            prerequisiteStatus.Type = PrerequisiteStatusType.Failed;
                            prerequisiteStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Min_Required_Version"),
                                Configuration.GetTranslationOrDefault("hr_" + VersionRequired));
                            break;
                        }
                        prerequisiteStatus.Type = PrerequisiteStatusType.Completed;
                        prerequisiteStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Hr_AlreadyInstalled"),
                            string.Format("Netsis Personel {0}", installedVersions.Contains("9.0") ? "9.0" : (installedVersions.Contains("8.0") ? "8.0" : "7.0")));
                        break;
                    // Here only "8.0" or "9.0" passes, and "9.0" is reported whenever both are
                    // present.
                    case HrVersion.Hr80:
                        if (!(installedVersions.Contains("8.0") || installedVersions.Contains("9.0")))
                        {
                            prerequisiteStatus.Type = PrerequisiteStatusType.Failed;
                            prerequisiteStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Min_Required_Version"),
                                Configuration.GetTranslationOrDefault("hr_" + VersionRequired));
                            break;
                        }
                        prerequisiteStatus.Type = PrerequisiteStatusType.Completed;
                        prerequisiteStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Hr_AlreadyInstalled"),
                            string.Format("Netsis Personel {0}", installedVersions.Contains("9.0") ? "9.0" : "8.0"));
                        break;
                    // The only case that needs no search for a higher version, because "9.0" is
                    // the last one listed.
                    case HrVersion.Hr90:
                        if (!installedVersions.Contains("9.0"))
                        {
                            prerequisiteStatus.Type = PrerequisiteStatusType.Failed;
                            prerequisiteStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Min_Required_Version"),
                                Configuration.GetTranslationOrDefault("hr_" + VersionRequired));
                            break;
                        }
                        prerequisiteStatus.Type = PrerequisiteStatusType.Completed;
                        prerequisiteStatus.Description = string.Format(Configuration.GetTranslationOrDefault("Hr_AlreadyInstalled"), "Netsis Personel 9.0");
                        break;
                }
                return prerequisiteStatus;
            }
        }

        [Browsable(false)]
        public override IDictionary<string, string> TranslatableStrings
        {
            get
            {
                // Starts from the dictionary returned by the base class and adds this
                // prerequisite's templates to it.
                IDictionary<string, string> translations = base.TranslatableStrings;

                // Indexer assignment replaces an existing entry with the same key instead of
                // throwing.
                translations["Hr_AlreadyInstalled"] = "{0} is already installed on this computer.";
                translations["Min_Hr_Version"] = "Minumun required Netsis Personel Version ({0})";
                translations["Min_Required_Version"] = "This program requires at least {0}.";
                foreach (var version in _versionNames)
                {
                    // Unlike the indexer lines above, Add throws ArgumentException if an hr_ key
                    // is already in the dictionary returned by base.TranslatableStrings.
                    translations.Add("hr_" + version.Key, version.Value);
                }

                return translations;
            }
        }

        /// <summary>
        /// Closes the generic converter over HrVersion. The TypeConverter attribute on
        /// VersionRequired refers to this class.
        /// </summary>
        private class DescriptionAttributeEnumTypeConverter_HrVersion : DescriptionAttributeEnumTypeConverter<HrVersion>
        {
            public DescriptionAttributeEnumTypeConverter_HrVersion() { }
        }
    }
}
