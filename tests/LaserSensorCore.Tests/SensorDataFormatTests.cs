/*
 * Checks how SensorDataFormat splits a raw frame by its length: three bytes give a 16-bit X plus a
 * status byte, four give a 24-bit X, and five give X and Y, while other lengths keep the defaults.
 */
using LaserSensorCore.Sensor;
using Xunit;

namespace LaserSensorCore.Tests
{
    public class SensorDataFormatTests
    {
        [Fact]
        public void ThreeBytesAreA16BitXAndTheStatusByte()
        {
            // High byte first: 0x01, 0x2C is 0x012C = 300, and the status byte 0xA5 holds mode 5
            // in its low bits plus two flags.
            SensorDataFormat data = new SensorDataFormat(new byte[] { 0x01, 0x2C, 0x80 | 0x20 | 0x05 });

            Assert.Equal(300, data.MeasuredValueX);
            Assert.Equal(5, data.Mode);
            Assert.True(data.AverageNotValid);
            Assert.True(data.ObjectVisibleX);
            Assert.False(data.ObjectVisibleY);
        }

        [Fact]
        public void FourBytesAreA24BitX()
        {
            // 0x01, 0x00, 0x10 read big-endian is 0x010010 = 65552, and status 0x02 sets no flag
            // bits.
            SensorDataFormat data = new SensorDataFormat(new byte[] { 0x01, 0x00, 0x10, 0x02 });

            Assert.Equal(65552, data.MeasuredValueX);
            Assert.Equal(2, data.Mode);
            Assert.False(data.AverageNotValid);
            Assert.False(data.ObjectVisibleX);
        }

        [Fact]
        public void FiveBytesAreXAndYWithTheirVisibleBits()
        {
            // X is 0x0010 = 16 and Y is 0x0200 = 512, and the 0x40 bit sets only the Y visibility
            // flag.
            SensorDataFormat data = new SensorDataFormat(new byte[] { 0x00, 0x10, 0x02, 0x00, 0x40 | 0x07 });

            Assert.Equal(16, data.MeasuredValueX);
            Assert.Equal(512, data.MeasuredValueY);
            Assert.Equal(7, data.Mode);
            Assert.False(data.ObjectVisibleX);
            Assert.True(data.ObjectVisibleY);
        }

        [Fact]
        public void AnyOtherLengthLeavesTheDefaults()
        {
            SensorDataFormat data = new SensorDataFormat(new byte[] { 0xFF, 0xFF });

            Assert.Equal(0, data.MeasuredValueX);
            Assert.False(data.ObjectVisibleX);
        }
    }
}
