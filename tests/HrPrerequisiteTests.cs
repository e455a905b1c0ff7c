/*
 * Tests HrPrerequisite against a private registry store, checking how Status reads version
 * subkeys, how Name and TranslatableStrings use the host's translations, how VersionRequired
 * converts through its descriptions, and what Prepare writes to the archive folder. Create builds
 * every prerequisite with a configuration named "hr", and Register writes the keys that Status
 * reads. The registry store is shared by all tests in the class, so keys one test writes stay for
 * the others.
 */
using Microsoft.Win32;
using SharpSetup.Prerequisites.Base;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace Hr.Tests
{
    public class HrPrerequisiteTests
    {
        /// <summary>
        /// A static constructor runs once before the first instance is created, so the variable is
        /// set before any test touches Registry.
        /// </summary>
        static HrPrerequisiteTests()
        {
            // Mono's registry store goes to a fresh folder, never the machine's own.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        private static string NewFolder()
        {
            // A new Guid name gives an empty folder on each call.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        private static HrPrerequisite Create(HrVersion version)
        {
            var prerequisite = new HrPrerequisite { VersionRequired = version };
            // The configuration holds the prerequisite so GetTranslationOrDefault can fall back to
            // its TranslatableStrings.
            prerequisite.Configuration = new PrerequisiteConfiguration(prerequisite) { Name = "hr" };
            return prerequisite;
        }

        private static void Register(string version, string programDizini)
        {
            // CreateSubKey opens an existing key, so registering a version again overwrites its
            // value; null leaves the key with no ProgramDizini.
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Netsis\" + version + @"\Personel"))
            {
                if (programDizini != null)
                    key.SetValue("ProgramDizini", programDizini);
            }
        }

        [Fact]
        public void Status_CountsVersionsWithAProgramDizini_TheRequiredOneOrNewer()
        {
            // 7.0 has a value, 8.0 an empty one and 9.0 none; Hr80 and Hr90 must fail while Hr50
            // passes, so only 7.0 counts.
            Register("7.0", @"C:\Netsis");
            Register("8.0", "");
            Register("9.0", null);

            var status = Create(HrVersion.Hr80).Status;
            Assert.Equal(PrerequisiteStatusType.Failed, status.Type);
            Assert.Equal("This program requires at least Netsis Personel 8.0.", status.Description);
            Assert.Equal(PrerequisiteStatusType.Failed, Create(HrVersion.Hr90).Status.Type);
            Assert.Equal(PrerequisiteStatusType.Completed, Create(HrVersion.Hr50).Status.Type);

            // With 7.0 gone and 9.0 given a value, Hr70 passes and names 9.0, so a newer version
            // meets an older requirement.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Netsis\7.0");
            Register("9.0", @"C:\Netsis9");
            status = Create(HrVersion.Hr70).Status;
            Assert.Equal(PrerequisiteStatusType.Completed, status.Type);
            Assert.Equal("Netsis Personel 9.0 is already installed on this computer.", status.Description);

            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Netsis");
            Assert.Equal(PrerequisiteStatusType.Failed, Create(HrVersion.Hr70).Status.Type);
        }

        [Fact]
        public void Name_ShowsTheRequiredVersion_InTheHostsTranslation()
        {
            var prerequisite = Create(HrVersion.Hr70);
            Assert.Equal("Minumun required Netsis Personel Version (Netsis Personel 7.0)", prerequisite.Name);
            // The host's entry replaces only the version part of the text.
            prerequisite.Configuration.Translations["hr_Hr70"] = "Personel 7";
            Assert.Equal("Minumun required Netsis Personel Version (Personel 7)", prerequisite.Name);
        }

        [Fact]
        public void TranslatableStrings_CanBeReadTwice()
        {
            var prerequisite = Create(HrVersion.Hr90);
            Assert.Equal("Netsis Personel 9.0", prerequisite.TranslatableStrings["hr_Hr90"]);
            // Reading the property a second time must give the full set again.
            Assert.Equal(7, prerequisite.TranslatableStrings.Count);
        }

        [Fact]
        public void VersionRequired_IsPickedByItsDescription()
        {
            var prerequisite = Create(HrVersion.Hr50);
            var property = TypeDescriptor.GetProperties(prerequisite)["VersionRequired"];
            // ConvertFromString goes through the converter, which the test expects to match the
            // text against each member's description.
            property.SetValue(prerequisite, property.Converter.ConvertFromString("Netsis Personel 8.0"));
            Assert.Equal(HrVersion.Hr80, prerequisite.VersionRequired);
            Assert.Equal("Netsis Personel 8.0", property.Converter.ConvertToString(prerequisite.VersionRequired));
        }

        [Fact]
        public void Prepare_PutsTheConfigurationAndTheAssemblyIntoTheArchive()
        {
            var prerequisite = Create(HrVersion.Hr80);
            var serializer = new XmlSerializer(typeof(HrPrerequisite));
            prerequisite.Configuration.Xml = new XmlDocument();
            // The writer must be closed before Xml is used, so the serialized content is committed
            // to the document.
            using (var writer = prerequisite.Configuration.Xml.CreateNavigator().AppendChild())
                serializer.Serialize(writer, prerequisite);
            var archive = prerequisite.Configuration.Context.ArchiveDirectory = NewFolder();

            prerequisite.Prepare();

            Assert.True(File.Exists(Path.Combine(archive, "Hr.dll")));
            var document = new XmlDocument();
            document.Load(Path.Combine(archive, "hr.sspf"));
            // Root name and namespace are checked, then the file is deserialized to show the
            // setting survives.
            Assert.Equal("prerequisiteObject", document.DocumentElement.LocalName);
            Assert.Equal("http://sharpsetup.eu/schemas/prerequisite/2011", document.DocumentElement.NamespaceURI);
            using (var reader = new XmlNodeReader(document))
                Assert.Equal(HrVersion.Hr80, ((HrPrerequisite)serializer.Deserialize(reader)).VersionRequired);
        }
    }
}
