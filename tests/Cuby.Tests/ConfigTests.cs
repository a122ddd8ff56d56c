/*
 * Checks the XML config round trip: a settings class whose fields carry ConfigVariable, a helper
 * that registers this test assembly with an XmlConfigManager and then has ObjectManager build the
 * object, and tests that read the generated file, edit it and build again. Each test works in its
 * own temporary folder named by a fresh GUID and deletes it afterwards. The tests cover defaults
 * written for a missing file, edits read back, a changed object saved with WriteObject, a float
 * under a comma-decimal culture, and NoGeneration leaving the disk untouched.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using dalbeVia.Config;
using dalbeVia.Core;
using Xunit;

namespace Cuby.Tests
{
    public class ConfigTestSettings : IConfigClass
    {
        [ConfigVariable] public int Volume;
        /// <summary>
        /// Group puts the value in a child element named after the group, so Mode is stored as
        /// Video/Mode, which is where the first test reads it.
        /// </summary>
        [ConfigVariable(Group = "Video")] public string Mode;
        /// <summary>
        /// An array is stored as one Ports element per item rather than as a single value.
        /// </summary>
        [ConfigVariable] public int[] Ports;
        [ConfigVariable] public float Scale;

        /// <summary>
        /// Supplies the values a new object starts with; they are also what lands in a generated
        /// file, which is why Volume 5 reads back as the text "5".
        /// </summary>
        public void SetConfigDefaults<T>(ConfigManager<T> InManager) where T : ConfigVariableBase
        {
            Volume = 5;
            Mode = "Window";
            Ports = new[] { 24250, 24251 };
            Scale = 0.5f;
        }
    }

    public class ConfigTests
    {
        private static ConfigTestSettings Create(string InDir, bool InNoGeneration = false)
        {
            // As SharedCore.SetupConfig: a manager per assembly, the object made by the ObjectManager.
            using (var Manager = new XmlConfigManager<ConfigVariable>(InDir) { NoGeneration = InNoGeneration })
            {
                // Registration has to come before CreateInstance. Each call makes a new manager
                // and disposes it once the object exists, so a later call sees any edits saved in
                // between.
                Manager.RegisterAssembly(typeof(ConfigTests).Assembly);
                return ObjectManager.CreateInstance<ConfigTestSettings>();
            }
        }

        [Fact]
        public void MissingFileGetsDefaultsAndEditedValuesAreReadBack()
        {
            // Dir ends in a slash because file names are appended to it by plain concatenation, as
            // on the file name line below.
            string Dir = Path.Combine(Path.GetTempPath(), "CubyConfig" + Guid.NewGuid().ToString("N")) + "/";
            try
            {
                ConfigTestSettings First = Create(Dir);
                Assert.Equal(5, First.Volume);
                // The file is named after the registered assembly and holds one element per
                // settings class.
                string FileName = Dir + typeof(ConfigTests).Assembly.GetName().Name + ".xml";
                XDocument Doc = XDocument.Load(FileName);
                XElement Section = Doc.Root.Element(nameof(ConfigTestSettings));
                Assert.Equal("5", Section.Element("Volume").Value);
                Assert.Equal("Window", Section.Element("Video").Element("Mode").Value);
                Assert.Equal(new[] { "24250", "24251" }, Section.Elements("Ports").Select(InE => InE.Value));

                Section.Element("Volume").Value = "9";
                Section.Element("Video").Element("Mode").Value = "Fullscreen";
                Doc.Save(FileName);

                ConfigTestSettings Second = Create(Dir);
                Assert.Equal(9, Second.Volume);
                Assert.Equal("Fullscreen", Second.Mode);
                // Ports were not edited, so they come back as the defaults.
                Assert.Equal(new[] { 24250, 24251 }, Second.Ports);

                // The settings form path: a changed object written back and read by a new manager.
                using (var Manager = new XmlConfigManager<ConfigVariable>(Dir))
                {
                    Manager.RegisterAssembly(typeof(ConfigTests).Assembly);
                    Second.Volume = 2;
                    // Writes the object's current values over the file; the next Create reading 2
                    // shows that the write reached disk.
                    Manager.WriteObject(Second);
                }
                Assert.Equal(2, Create(Dir).Volume);
            }
            finally
            {
                if (Directory.Exists(Dir))
                    Directory.Delete(Dir, true);
            }
        }

        [Fact]
        public void FractionalValueIsReadBackUnderACommaDecimalCulture()
        {
            string Dir = Path.Combine(Path.GetTempPath(), "CubyConfig" + Guid.NewGuid().ToString("N")) + "/";
            CultureInfo Culture = CultureInfo.CurrentCulture;
            try
            {
                // The first Create generates the file and the second reads it, so under de-DE,
                // where 0.5 is written "0,5", Scale only comes back as 0.5 if writing and reading
                // agree on the decimal separator.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Create(Dir);
                ConfigTestSettings Second = Create(Dir);
                Assert.Equal(0.5f, Second.Scale);

                // Console and admin text goes through the same invariant conversion.
                Assert.True(typeof(float).TryConvert("1.5", out object Value));
                Assert.Equal(1.5f, Value);
            }
            finally
            {
                // Restored here because otherwise the changed culture stays in effect for other
                // tests on this thread.
                CultureInfo.CurrentCulture = Culture;
                if (Directory.Exists(Dir))
                    Directory.Delete(Dir, true);
            }
        }

        [Fact]
        public void NoGenerationLeavesMissingFileAloneAndKeepsDefaults()
        {
            // The language manager runs with NoGeneration: a missing file must not be written.
            string Dir = Path.Combine(Path.GetTempPath(), "CubyConfig" + Guid.NewGuid().ToString("N")) + "/";
            ConfigTestSettings Settings = Create(Dir, true);
            Assert.Equal(5, Settings.Volume);
            // The folder is never created, so there is nothing to delete and no finally block is
            // needed.
            Assert.False(Directory.Exists(Dir));
        }
    }
}
