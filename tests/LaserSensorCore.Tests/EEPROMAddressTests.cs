/*
 * Checks EEPROMAddress built from hex text or from a high and a low byte: the text splits into the
 * two bytes, the bytes give hex text without leading zeros, and text above 16 bits is refused.
 */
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
        public void TextTakesTheWhole16BitRangeAndRefusesMore()
        {
            Assert.Equal(0x80, new EEPROMAddress("0x8000").HighByte);
            // 0x10000 is one past 0xFFFF, so it is expected to throw rather than wrap to a high
            // byte of 0.
            Assert.Throws<OverflowException>(() => new EEPROMAddress("0x10000"));
        }
    }
}
