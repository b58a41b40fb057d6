using System;
using LaserSensorCore.Sensor;
using Xunit;

namespace LaserSensorCore.Tests
{
    public class EEPROMAddressTests
    {
        [Fact]
        public void FromTextSplitsIntoHighAndLowBytes()
        {
            EEPROMAddress address = new EEPROMAddress("0x12C");

            Assert.Equal(1, address.HighByte);
            Assert.Equal(0x2C, address.LowByte);
            Assert.Equal("0x12C", address.ToString());
        }

        [Fact]
        public void FromBytesGivesTheUnpaddedHexText()
        {
            Assert.Equal("0x12C", new EEPROMAddress(0x01, 0x2C).HexAddress);
            Assert.Equal("0x5", new EEPROMAddress(0x00, 0x05).HexAddress);
        }

        [Fact]
        public void TextAbove0x7FFFIsRefused()
        {
            Assert.Throws<OverflowException>(() => new EEPROMAddress("0x8000"));
        }
    }
}
