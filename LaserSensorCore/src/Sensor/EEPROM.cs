/*
 * Describes sensor EEPROM locations: an address held both as two bytes and as a hex string, and a
 * named parameter that pairs an address with a size. Each address constructor fills all three
 * fields from one form. The setters change one field at a time and leave the others unchanged.
 */
using System;

namespace LaserSensorCore.Sensor
{
    public class EEPROMAddress
    {
        private string m_hexAddress;
        private byte m_lowByte;
        private byte m_highByte;

        public string HexAddress
        {
            get { return m_hexAddress; }
            set { m_hexAddress = value; }
        }
        public byte LowByte
        {
            get { return m_lowByte;}
            set { m_lowByte = value;}
        }
        public byte HighByte
        {
            get { return m_highByte;}
            set { m_highByte = value;}
        }

        public EEPROMAddress(byte _highByte, byte _lowByte)
        {
            // Example: high 0x12 and low 0x0A give 4618, shown as "0x120A". ToString("X") adds no
            // padding, so high 0 and low 0x0A give "0xA".
            int address = (_highByte << 8) + _lowByte;
            m_lowByte = _lowByte;
            m_highByte = _highByte;
            m_hexAddress = "0x" + address.ToString("X");
        }

        /// <summary>
        /// Convert.ToUInt16 accepts a "0x" prefix and the whole range 0x0000 to 0xFFFF; a larger
        /// value throws.
        /// </summary>
        public EEPROMAddress(string _hexAddress)
        {
            int address = Convert.ToUInt16(_hexAddress, 16);
            // The input string is kept as given, so "0x00ff" stays that way while the bytes become
            // 0x00 and 0xFF.
            m_hexAddress = _hexAddress;
            m_lowByte = Convert.ToByte(address%256);
            m_highByte = Convert.ToByte(address / 256);
        }
        public override string ToString()
        {
            return m_hexAddress;
        }
    }

    public class EEPROMPar
    {
        private string m_name;
        private EEPROMAddress m_address;
        private int m_size;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public EEPROMAddress Address
        {
            get { return m_address; }
            set { m_address = value; }
        }

        public int Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public EEPROMPar(string _name, EEPROMAddress _address, int _size)
        {
            m_name = _name;
            m_address = _address;
            m_size = _size;
        }
    }

}
