/*
 * Tests XMLConfigurations against the shipped Default.xml, a temporary XML file with a value that
 * cannot be parsed, and a missing path. It also checks that lists absent from the XML give empty
 * display strings. Each temporary file is written, loaded by the constructor, and then deleted.
 */
using System;
using System.IO;
using LaserSensorCore.Sensor;
using Xunit;

namespace LaserSensorCore.Tests
{
    public class XMLConfigurationsTests
    {
        [Fact]
        public void ReadsTheShippedDefaultXml()
        {
            XMLConfigurations conf = new XMLConfigurations("Default.xml");

            Assert.True(conf.SIGNAL_READ);
            Assert.True(conf.ETH_ENABLED);
            Assert.True(conf.EEPROM_RW);
            Assert.Equal(3, conf.DATA_BYTES);
            Assert.Equal(0.4375, conf.SPIX_SIZE);
            Assert.Equal(32767, conf.SPIX_RANGE);
            Assert.Equal(115200, conf.BAUD_RATE);
            // The active pixel window must fit inside the signal's byte count: 21 + 2048 = 2069,
            // which is within 2090.
            Assert.True(conf.SIGNAL.FirstActivePix + conf.SIGNAL.NumActivePix <= conf.SIGNAL.Bytes);
            Assert.Equal("Bytes: 2090   First Active Pixel: 21   Number of Active Pixels: 2048", conf.SIGNAL_string);
            Assert.Equal(new[] { 0, 1, 2 }, conf.Modes.ConvertAll(_mode => _mode.ModeNumber));
            // List strings join their entries with three spaces.
            Assert.Equal("STD   FAST   EDGE", conf.MODE_LIST_string);
            Assert.Equal("Sensor A   Sensor B", conf.SENSOR_LIST_string);
            Assert.Equal("DEVICE__ID   SCAN__TIME   IP__ADDRESS", conf.EEPROM_PAR_string);
            Assert.Equal(new[] { 1, 2, 4 }, conf.EEPROM_PARS.ConvertAll(_par => _par.Size));
            Assert.Equal(0x12, conf.EEPROM_PARS[1].Address.LowByte);
            Assert.Equal("0x0100", conf.USER_LOW.HexAddress);
            Assert.Equal(1, conf.USER_HIGH.HighByte);
        }

        [Fact]
        public void AValueThatFailsToParseOrAMissingFileThrowsNamingTheFile()
        {
            string file = Path.GetTempFileName();
            // SPIX_RANGE holds text that is not a number, while the other elements are well
            // formed.
            File.WriteAllText(file,
                "<SENSOR><DATA_BYTES>4</DATA_BYTES><MODE ShortName=\"A\" LongName=\"A\" Number=\"0\"/>" +
                "<SPIX_RANGE>many</SPIX_RANGE><BAUD_RATE>9600</BAUD_RATE></SENSOR>");

            Exception badValue = Assert.ThrowsAny<Exception>(() => new XMLConfigurations(file));
            // The file is deleted only after the constructor has thrown, and the message check
            // below uses the path string, not the file itself.
            File.Delete(file);
            Exception missing = Assert.ThrowsAny<Exception>(() => new XMLConfigurations("no-such-file.xml"));

            Assert.Contains(file, badValue.Message);
            Assert.Contains("no-such-file.xml", missing.Message);
        }

        [Fact]
        public void NoModesOrSensorsGiveEmptyLists()
        {
            string file = Path.GetTempFileName();
            // Only DATA_BYTES is present, so the XML has no MODE or sensor entries.
            File.WriteAllText(file, "<SENSOR><DATA_BYTES>3</DATA_BYTES></SENSOR>");

            XMLConfigurations conf = new XMLConfigurations(file);
            File.Delete(file);

            Assert.Equal("", conf.MODE_LIST_string);
            Assert.Equal("", conf.SENSOR_LIST_string);
        }
    }
}
