// Stands in for the SharpSetup host, which can't be had here: it loads a prerequisite plug-in from
// its assembly, prepares it into a setup's archive, and checks it as the setup does.
using SharpSetup.Prerequisites.Base;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Dispatches on the exact argument count and verb. Any other input prints usage and
        /// returns 2. Prepare returns 0, and Check returns 0 only if every prerequisite is
        /// completed, else 1.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 4 && args[0] == "prepare")
                return Prepare(args[1], args[2], args[3]);
            if (args.Length == 2 && args[0] == "check")
                return Check(args[1]);
            Console.Error.WriteLine("usage: Example.exe prepare <plugin.dll> <archive-dir> <version text>");
            Console.Error.WriteLine("       Example.exe check <archive-dir>");
            return 2;
        }

        /// <summary>
        /// The designer's and build's part: the prerequisite, set up as in a property grid, goes into the archive.
        /// </summary>
        private static int Prepare(string plugin, string archive, string version)
        {
            // Takes the first type marked with PrerequisiteIdAttribute; First throws
            // InvalidOperationException if the assembly has none.
            var type = Assembly.LoadFrom(plugin).GetTypes().First(t => IdOf(t) != null);
            var id = IdOf(type);
            var prerequisite = (PrerequisiteBase)Activator.CreateInstance(type);
            // Sets VersionRequired through TypeDescriptor so the property's own TypeConverter
            // parses the text, as a property grid would; a description-based enum converter, for
            // instance, maps the shown text back to its member.
            var property = TypeDescriptor.GetProperties(prerequisite)["VersionRequired"];
            property.SetValue(prerequisite, property.Converter.ConvertFromString(version));

            var xml = new XmlDocument();
            // The writer must be disposed, as the using does, before xml holds the whole
            // serialized element that Configure hands over.
            using (var writer = xml.CreateNavigator().AppendChild())
                new XmlSerializer(type).Serialize(writer, prerequisite);
            // Runs before Prepare, so Prepare finds Configuration already holding the Id as Name,
            // the settings XML and the archive's full path.
            Configure(prerequisite, id.Id, xml, Directory.CreateDirectory(archive).FullName);
            prerequisite.Prepare();
            Console.WriteLine(id.Name);
            Console.WriteLine(prerequisite.Name);
            return 0;
        }

        /// <summary>
        /// The setup's part on the target machine: each prerequisite in the archive is checked.
        /// </summary>
        private static int Check(string archive)
        {
            // Loads every assembly in the archive and keeps only the types that carry the Id
            // attribute.
            var types = Directory.GetFiles(archive, "*.dll").SelectMany(dll => Assembly.LoadFrom(dll).GetTypes())
                .Where(t => IdOf(t) != null).ToList();
            var completed = true;
            foreach (var file in Directory.GetFiles(archive, "*.sspf"))
            {
                // The file name is the Id: "Foo.sspf" selects the type whose Id is "Foo", and
                // First throws if none matches.
                var id = Path.GetFileNameWithoutExtension(file);
                var type = types.First(t => IdOf(t).Id == id);
                var xml = new XmlDocument();
                xml.Load(file);
                PrerequisiteBase prerequisite;
                using (var reader = new XmlNodeReader(xml))
                    prerequisite = (PrerequisiteBase)new XmlSerializer(type).Deserialize(reader);
                // Repeats Prepare's setup, but with the archive path as given rather than made
                // absolute.
                Configure(prerequisite, id, xml, archive);

                var status = prerequisite.Status;
                Console.WriteLine(prerequisite.Name);
                Console.WriteLine(status.Type);
                Console.WriteLine(status.Description);
                // Once any status is not Completed, completed stays false; an archive without
                // .sspf files still returns 0.
                completed &= status.Type == PrerequisiteStatusType.Completed;
            }
            return completed ? 0 : 1;
        }

        private static PrerequisiteIdAttribute IdOf(Type type)
        {
            return (PrerequisiteIdAttribute)Attribute.GetCustomAttribute(type, typeof(PrerequisiteIdAttribute));
        }

        private static void Configure(PrerequisiteBase prerequisite, string name, XmlDocument xml, string archive)
        {
            // Each call makes a fresh configuration with empty Translations, so
            // GetTranslationOrDefault falls back to the prerequisite's own strings.
            prerequisite.Configuration = new PrerequisiteConfiguration(prerequisite) { Name = name, Xml = xml };
            prerequisite.Configuration.Context.ArchiveDirectory = archive;
        }
    }
}
