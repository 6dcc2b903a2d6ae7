/*
 * Tests XMLExtractor, which reads an AIF platform file and groups platforms by a key.
 * CreateExtractor writes the file into the folder the extractor searches, builds an extractor
 * whose notifications are collected in a list, and selects the file. LoadPlatforms feeds it the
 * test data file and returns the grouped result. Later tests check the actuator and encoding
 * descriptions and how each failure is reported through the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using telneno.XMLConfigExtractor;
using Xunit;

namespace telneno.Tests
{
    /// <summary>
    /// Jobs X1 and X2: the AIF XML file is put where XMLExtractor looks for it,
    /// &lt;parent of the assembly's folder&gt;/Configuration.
    /// </summary>
    public class XMLConfigExtractorTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this list starts empty every time.
        /// </summary>
        private readonly List<string> m_cNotifications = new List<string>();

        private XMLExtractor CreateExtractor(string sName, string sContent)
        {
            // For an assembly in C:\a\bin\Debug the folder is C:\a\bin\Configuration.
            string sFolder = Path.Combine(Directory.GetParent(Path.GetDirectoryName(typeof(XMLExtractor).Assembly.Location)).FullName, "Configuration");
            Directory.CreateDirectory(sFolder);
            File.WriteAllText(Path.Combine(sFolder, sName), sContent);
            // Only the message is kept; the indentation argument is ignored.
            XMLExtractor oExtractor = new XMLExtractor((sNotification, nIndentation) => m_cNotifications.Add(sNotification));
            Assert.True(oExtractor.SetConfigurationFile(sName));
            return oExtractor;
        }

        private Dictionary<AifConfigurationKey, List<AifConfigurationData>> LoadPlatforms()
        {
            // The data file ships next to the test assembly and is copied unchanged into the
            // search folder.
            XMLExtractor oExtractor = CreateExtractor("Platforms.xml", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Platforms.xml")));
            Dictionary<AifConfigurationKey, List<AifConfigurationData>> cPlatforms = new Dictionary<AifConfigurationKey, List<AifConfigurationData>>();
            // The result dictionary is filled through the ref argument, and the method returns
            // true on success.
            Assert.True(oExtractor.ConfigurationUpdate(ref cPlatforms));
            return cPlatforms;
        }

        [Fact]
        public void ConfigurationUpdate_GroupsPlatformsWithTheirMasksSlotsAndActuators()
        {
            Dictionary<AifConfigurationKey, List<AifConfigurationData>> cPlatforms = LoadPlatforms();

            // NumACMs 2, Nb Actuators 4, axes R + H = 5: both platforms share one key.
            KeyValuePair<AifConfigurationKey, List<AifConfigurationData>> oGroup = Assert.Single(cPlatforms);
            Assert.Equal(new AifConfigurationKey(2, 4, 5), oGroup.Key);
            // Both configurations land in one list, with ids 7 and 8 in that order.
            Assert.Equal(new[] { 7, 8 }, oGroup.Value.Select(oData => oData.m_nConfigurationId));

            AifConfigurationData oFirst = oGroup.Value[0];
            Assert.Equal("Two ACM front", oFirst.m_sDescription);
            Assert.Equal(new[] { "R", "H" }, oFirst.m_cAxisData.Keys);
            // 43 is binary 101011, whose set bits 0, 1, 3 and 5 are exactly the positions whose
            // channel is not -1.
            Assert.Equal(43, oFirst.m_nMotorMask);      // channels 0 1 -1 2 -1 3
            // 53 is binary 110101, whose set bits 0, 2, 4 and 5 are exactly the positions whose
            // encoder value is not 0.
            Assert.Equal(53, oFirst.m_nEncoderMask);    // ACM 0: 1 0 2, ACM 1: 0 2 1
            Assert.Equal(new[] { "1", "2", "3" }, oFirst.m_cSlots);
            Assert.Equal(new[] { AifConfigurationData.ActLocation.FrontLeft, AifConfigurationData.ActLocation.FrontRight }, oFirst.m_cGraphicData.Keys.ToArray());
            Assert.Equal(new[] { new KeyValuePair<int, int>(0, 0), new KeyValuePair<int, int>(0, 1), new KeyValuePair<int, int>(1, 0), new KeyValuePair<int, int>(1, 2) }, oFirst.m_cActuatorData.Keys);
            // Actuator numbers follow the key order above, from 0 to 3.
            Assert.Equal(new[] { 0, 1, 2, 3 }, oFirst.m_cActuatorData.Values.Select(oActuator => oActuator.m_nNumber));
            Assert.Empty(m_cNotifications);
        }

        [Fact]
        public void Descriptions_AssignationPositionEncoderAndTag()
        {
            List<AifConfigurationData> cGroup = LoadPlatforms().Single().Value;
            Dictionary<KeyValuePair<int, int>, AifActuatorData> cActuators = cGroup[0].m_cActuatorData;

            // Descriptions are listed in the same actuator order as the keys, so the fourth
            // actuator has the assignation "Pitch" and the position "N/A".
            Assert.Equal(new[] { "Roll, Heave", "Pedal", "Seat Mover", "Pitch" }, cActuators.Values.Select(oActuator => oActuator.GetAssignationDescription()));
            Assert.Equal(new[] { "Front Right", "Rear Left (inverted)", "Undefined", "N/A" }, cActuators.Values.Select(oActuator => oActuator.GetPositionDescription()));
            // An actuator built from a number alone has no assignation and describes itself as
            // "N/A".
            Assert.Equal("N/A", new AifActuatorData(4).GetAssignationDescription());

            Assert.Equal(AifConfigurationData.EncoderType.Mix, cGroup[0].AcmEncoding);
            Assert.Equal(AifConfigurationData.EncoderType.Relative, cGroup[1].AcmEncoding);
            // These two calls differ only in the sixth argument, 3 versus -1, and give Absolute
            // and Undefined.
            Assert.Equal(AifConfigurationData.EncoderType.Absolute, new AifConfigurationData(1, "", null, null, 3, 3, null).AcmEncoding);
            Assert.Equal(AifConfigurationData.EncoderType.Undefined, new AifConfigurationData(1, "", null, null, 3, -1, null).AcmEncoding);

            // A null callback is enough here, since this lookup reports nothing.
            XMLExtractor oExtractor = new XMLExtractor(null);
            Assert.Equal("Sw", oExtractor.GetKeyByValue(AifConfigurationData.ActLocation.Sway));
            // An enum value with no name in the map gives null.
            Assert.Null(oExtractor.GetKeyByValue((AifConfigurationData.ActLocation)42));
        }

        [Fact]
        public void FailuresAreReportedThroughTheCallback()
        {
            XMLExtractor oMissing = new XMLExtractor((sNotification, nIndentation) => m_cNotifications.Add(sNotification));
            // A missing file fails the selection and leaves no file name set.
            Assert.False(oMissing.SetConfigurationFile("NoSuchFile.xml"));
            Assert.Null(oMissing.GetConfigurationFilename());
            Assert.False(oMissing.SetConfigurationFile(""));

            Dictionary<AifConfigurationKey, List<AifConfigurationData>> cPlatforms = new Dictionary<AifConfigurationKey, List<AifConfigurationData>>();
            // With no file selected the update fails.
            Assert.False(oMissing.ConfigurationUpdate(ref cPlatforms));

            // Replace changes every "-1" channel value to "x", so parsing fails partway through.
            string sBadChannel = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Platforms.xml")).Replace("<Val>-1</Val>", "<Val>x</Val>");
            Assert.False(CreateExtractor("BadChannel.xml", sBadChannel).ConfigurationUpdate(ref cPlatforms));
            // A failed update leaves the caller's dictionary empty.
            Assert.Empty(cPlatforms);

            // The messages keep the order they were raised in, starting with the missing-file
            // report.
            Assert.Equal(4, m_cNotifications.Count);
            Assert.Contains("NoSuchFile.xml does not exist", m_cNotifications[0]);
            Assert.Equal("Configuration file not available", m_cNotifications[1]);
            Assert.StartsWith("Failed to load configuration file", m_cNotifications[2]);
            Assert.StartsWith("Parsing exception in configuration file", m_cNotifications[3]);
        }
    }
}
