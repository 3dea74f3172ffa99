/*
 * Checks SensorSpecificStorage: an XML write and read back, reading older or damaged XML,
 * member-wise Equals, the tool-change counters and the default-position check. Taught fills many
 * members with values that differ from a new storage, so a member dropped by writing, reading or
 * Equals makes a test fail. ReadFrom moves the reader onto the root element before ReadXml, while
 * the writing test writes the wrapping element itself around WriteXml.
 */
using System.IO;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace CondorSigma.Tests.Program
{
    /// <summary>
    /// The positions, offsets and tool counter kept per sensor (SensorSpecificStorage).
    /// </summary>
    public class SensorSpecificStorageTests
    {
        private static SensorSpecificStorage Taught()
        {
            // CalibrationMaxWorkAreaZ has 14 significant digits, so writing it as text must keep
            // the double exact for the later equality check.
            var storage = new SensorSpecificStorage
            {
                EnableWarningAfterNrOfTests = true,
                AllowedNrOfTests = 1000,
                WarningMargin = 50,
                NrOfTests = 321,
                CalibrationMaxWorkAreaZ = 12.345678901234,
                CleanToolProcedureParameters = CleanToolProcedureParameters.GetDefault(10, 2.5, 0.1),
            };
            // Single components are set, including a negative p, so offsets are compared component
            // by component.
            storage.OffsetFromToolToCameraLeft.x = 1.5;
            storage.OffsetFromToolToCameraRightRight.p = -0.25;
            // Only InitialPosition is enabled, so Enabled must be written and read per position.
            storage.InitialPosition.Enabled = true;
            storage.InitialPosition.Vector.x = 10.1;
            storage.UnloadPosition.Vector.y = -20.2;
            storage.CleanPosition.Vector.z = 3.3;
            storage.TouchdownTestPosition.Vector.x = 4.4;
            return storage;
        }

        private static SensorSpecificStorage ReadFrom(string xml)
        {
            var storage = new SensorSpecificStorage();
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // MoveToContent skips the declaration and whitespace; the root's name is not
                // checked, as the "<S>" roots in the other tests show.
                reader.MoveToContent();
                storage.ReadXml(reader);
            }
            return storage;
        }

        [Fact]
        public void SensorSpecificStorageWrittenThenReadBackIsEqual()
        {
            var written = Taught();
            var text = new StringWriter();
            // Indent puts whitespace nodes between the elements, so ReadXml must cope with them.
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("SensorSpecificStorage");
                written.WriteXml(writer);
                writer.WriteEndElement();
            }

            var read = ReadFrom(text.ToString());

            Assert.Equal(written, read);
            // Equal storages must give equal hash codes for use as dictionary values or keys.
            Assert.Equal(written.GetHashCode(), read.GetHashCode());
        }

        [Fact]
        public void SensorSpecificStorageReadsOlderFiles()
        {
            // Older element names, dropped elements, an unknown element and an empty element.
            var read = ReadFrom("<S><AllowedNrOfTest>500</AllowedNrOfTest><WarnAfterNrOfTests>20</WarnAfterNrOfTests>"
                + "<ToolWidth>1.5</ToolWidth><Unknown><Deep>1</Deep></Unknown><NrOfTests/><EnableWarningAfterNrOfTests>true</EnableWarningAfterNrOfTests></S>");

            // The old name AllowedNrOfTest still fills AllowedNrOfTests, and WarnAfterNrOfTests
            // fills WarningMargin.
            Assert.Equal(500, read.AllowedNrOfTests);
            Assert.Equal(20, read.WarningMargin);
            // The empty NrOfTests element leaves the count at 0.
            Assert.Equal(0, read.NrOfTests);
            // This element follows the unknown nested element, so the reader must skip that whole
            // subtree.
            Assert.True(read.EnableWarningAfterNrOfTests);
        }

        [Fact]
        public void SensorSpecificStorageReadingGoesOnAfterABadValue()
        {
            // As PCConfig.Load reads it: without whitespace nodes between the elements.
            var read = ReadFrom("<S><WarningMargin>x</WarningMargin><InitialPosition><Enabled>True</Enabled><x>bad</x><y>2</y><z>3</z></InitialPosition>"
                + "<UnloadPosition><Enabled>True</Enabled><x>7</x><y>0</y><z>0</z></UnloadPosition>"
                + "<AllowedNrOfTests>900</AllowedNrOfTests><NrOfTests>42</NrOfTests></S>");

            // "x" leaves WarningMargin at 0 and "bad" in InitialPosition does not stop reading:
            // UnloadPosition x is 7 and the later counts are 900 and 42. The boxed types must
            // match, 7.0 as a double.
            Assert.Equal(new object[] { 0, 7.0, 900, 42 }, new object[] { read.WarningMargin, read.UnloadPosition.Vector.x, read.AllowedNrOfTests, read.NrOfTests });
        }

        [Fact]
        public void SensorSpecificStorageEqualsComparesEveryMember()
        {
            var storage = Taught();
            var other = Taught();
            Assert.True(storage.Equals(other));
            Assert.False(storage.Equals((object)null));

            // The Enabled flag alone makes two storages unequal.
            other.CleanPosition.Enabled = true;
            Assert.False(storage.Equals(other));

            other = Taught();
            other.CleanToolProcedureParameters = null;
            Assert.False(storage.Equals(other));
            // A null CleanToolProcedureParameters on only one side is unequal from either side;
            // both null at 210 is equal.
            Assert.False(other.Equals(storage));
            storage.CleanToolProcedureParameters = null;
            Assert.True(storage.Equals(other));
        }

        [Fact]
        public void ToolChangeWarningStartsAtTheMarginAndChangeIsNeededAtTheLimit()
        {
            // The warning starts at AllowedNrOfTests minus WarningMargin, 1000 − 50 = 950, so 949
            // is one short.
            var storage = new SensorSpecificStorage { EnableWarningAfterNrOfTests = true, AllowedNrOfTests = 1000, WarningMargin = 50, NrOfTests = 949 };
            Assert.False(storage.ShouldShowToolChangeWarning);

            storage.NrOfTests = 950;
            Assert.True(storage.ShouldShowToolChangeWarning);
            Assert.False(storage.ToolChangeNeeded);

            storage.NrOfTests = 1000;
            // At 1000, equal to AllowedNrOfTests, a change is needed.
            Assert.True(storage.ToolChangeNeeded);

            storage.EnableWarningAfterNrOfTests = false;
            // With the warning disabled, neither flag is set, whatever the count.
            Assert.False(storage.ShouldShowToolChangeWarning);
            Assert.False(storage.ToolChangeNeeded);
        }

        [Fact]
        public void InitialAndUnloadPositionHaveDefaultValuesUntilOneIsTaught()
        {
            var storage = new SensorSpecificStorage();
            // A taught CleanPosition does not count; only initial and unload positions matter.
            storage.CleanPosition.Vector.x = 5;
            Assert.True(storage.InitialAndUnloadPositionHaveDefaultValues());

            storage.UnloadPosition.Vector.z = 1;
            Assert.False(storage.InitialAndUnloadPositionHaveDefaultValues());

            storage = new SensorSpecificStorage();
            // Setting Enabled alone, with all components still 0, counts as taught.
            storage.InitialPosition.Enabled = true;
            Assert.False(storage.InitialAndUnloadPositionHaveDefaultValues());
        }
    }
}
