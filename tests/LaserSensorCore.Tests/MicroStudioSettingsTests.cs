/*
 * Checks three MicroStudio settings classes. XMLAppConf should round-trip its values through
 * writeXML and fall back to pixels when every unit is disabled. StreamValues thins or averages
 * readings by a factor while tracking the extremes, and MeasuredValues keeps a bounded queue of
 * the latest readings.
 */
using System.IO;
using LaserSensorCore.Sensor;
using MicroStudio.WindowSettings;
using Xunit;

namespace LaserSensorCore.Tests
{
    public class XMLAppConfTests
    {
        [Fact]
        public void WriteXMLThenANewConfReadsEveryValueBack()
        {
            string file = Path.GetTempFileName();
            // Works on a temporary copy, so writeXML leaves the settings.xml in the test folder as
            // it is; that file must be there to copy.
            File.Copy("settings.xml", file, true);
            XMLAppConf conf = new XMLAppConf(file);
            conf.DefaultIP = "127.0.0.2";
            conf.DefaultCom = "/dev/ttyS1";
            conf.PX_ACTIVE = true;
            conf.MM_ACTIVE = false;
            conf.IN_ACTIVE = true;
            conf.DefaultUnit = Units.Inches;
            conf.DefaultXML = "Other.xml";
            conf.DefaultMode = 2;
            conf.OffsetX = "-12";
            conf.SamplingRate = 312;
            conf.StreamTime = 7;
            conf.writeXML();

            XMLAppConf read = new XMLAppConf(file);
            File.Delete(file);

            Assert.Equal("127.0.0.2", read.DefaultIP);
            Assert.Equal("/dev/ttyS1", read.DefaultCom);
            // The timer values are not set above, so they are expected to come through unchanged
            // from the copied settings.xml.
            Assert.Equal(25, read.MainTimerValue);
            Assert.Equal(500, read.ProfileTimerValue);
            Assert.True(read.PX_ACTIVE);
            Assert.False(read.MM_ACTIVE);
            Assert.True(read.IN_ACTIVE);
            Assert.Equal(Units.Inches, read.DefaultUnit);
            // Written as Other.xml but expected back with the XML\ folder in front.
            Assert.Equal("XML\\Other.xml", read.DefaultXML);
            Assert.Equal(2, read.DefaultMode);
            Assert.Equal("-12", read.OffsetX);
            Assert.Equal(312, read.SamplingRate);
            Assert.Equal(7, read.StreamTime);
        }

        [Fact]
        public void UnitsAllDisabledGivePixel()
        {
            string file = Path.GetTempFileName();
            // A file holding only UNITS, with all three disabled.
            File.WriteAllText(file, "<APPLICATION><UNITS Pixel=\"Disable\" Milimeter=\"Disable\" Inch=\"Disable\"/></APPLICATION>");

            XMLAppConf conf = new XMLAppConf(file);
            File.Delete(file);

            Assert.True(conf.PX_ACTIVE);
            Assert.False(conf.MM_ACTIVE);
            Assert.False(conf.IN_ACTIVE);
        }
    }

    public class StreamValuesTests
    {
        [Fact]
        public void KeepsEveryNthReading()
        {
            // Factor 3 without averaging: of 10 to 70 the third and sixth readings, 30 and 60, are
            // kept. The seventh does not complete a group, yet Min and Max still cover all seven
            // readings.
            StreamValues values = new StreamValues(false, 3);
            for (int i = 1; i <= 7; i++)
            {
                values.addValue(i * 10);
            }

            Assert.Equal(new[] { 30, 60 }, values.getValuesA());
            Assert.Equal(10, values.Min);
            Assert.Equal(70, values.Max);
        }

        [Fact]
        public void AveragesNReadingsWhenAveragingIsOn()
        {
            StreamValues values = new StreamValues(true, 3);
            // Groups of three are averaged: (10+11+12)/3 = 11 and (20+20+23)/3 = 21.
            foreach (int reading in new[] { 10, 11, 12, 20, 20, 23 })
            {
                values.addValue(reading);
            }

            Assert.Equal(new[] { 11, 21 }, values.getValuesA());
        }

        [Fact]
        public void AveragesAtAFactorThatIsNotWholeEqualTheMeanOfTheReadings()
        {
            // 300 Hz of 2500: a factor of 8.33, so 8 readings are averaged.
            StreamValues values = new StreamValues(true, 2500 / 300.0);
            for (int i = 0; i < 16; i++)
            {
                // i / 8 is integer division, so readings 0 to 7 are 1000 and 8 to 15 are 1100,
                // giving one average for each group of eight.
                values.addValue(1000 + (i / 8) * 100);
            }

            Assert.Equal(new[] { 1000, 1100 }, values.getValuesA());
        }
    }

    public class MeasuredValuesTests
    {
        [Fact]
        public void DropsTheOldestPastItsSize()
        {
            MeasuredValues values = new MeasuredValues();
            for (int i = 0; i < 500; i++)
            {
                values.addValue(i);
            }

            // 500 values in, 456 kept: values 0 to 43 are dropped, so the oldest left is 44.
            Assert.Equal(456, values.ValueField.Count);
            Assert.Equal(44, values.ValueField.Peek());
        }
    }
}
