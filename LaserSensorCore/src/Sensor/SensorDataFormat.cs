/*
 * Decodes one measurement reply whose layout depends on its length, with each value big-endian and
 * followed by one status byte. 3 bytes hold a 16-bit X value, 4 bytes a 24-bit X value, and 5
 * bytes a 16-bit X and a 16-bit Y value. The status byte carries the mode in its low three bits
 * and flags in bits 0x20, 0x40 and 0x80. Any other length leaves every field at 0 or false. Signal
 * just carries three settable integers.
 */
using System;

namespace LaserSensorCore.Sensor
{
    public class SensorDataFormat
    {
        private int m_measuredValueX;
        private int m_measuredValueY;
        private byte m_mode;
        private bool m_averageNotValid;
        private bool m_objectVisibleX;
        private bool m_objectVisibleY;

        private byte[] m_byteArray;

        /// <summary>
        /// A null array throws a NullReferenceException at the Length check.
        /// </summary>
        public SensorDataFormat(byte[] _inputData)
        {
            if (_inputData.Length == 3)
            {
                m_byteArray = _inputData;
                // Example: {0x01, 0x02, 0xA3} gives X = 1*256 + 2 = 258 and mode 0xA3 & 0x07 = 3.
                // Both 0x20 and 0x80 are set, so AverageNotValid and ObjectVisibleX are true.
                m_measuredValueX = _inputData[0] * 256 + _inputData[1];
                byte modeByte = _inputData[2];
                m_mode = (byte)(modeByte & 0x07);
                try
                {
                    // Convert.ToBoolean treats any nonzero masked value as true.
                    m_averageNotValid = Convert.ToBoolean(modeByte & 0x20);
                }
                catch (Exception)
                {
                    m_averageNotValid = false;
                }
                try
                {
                    m_objectVisibleX = Convert.ToBoolean(modeByte & 0x80);
                }
                catch (Exception)
                {
                    m_objectVisibleX = false;
                }
            }

            // This is a separate if rather than an else-if after the 3-byte case, but the lengths
            // exclude each other, so at most one branch runs.
            if (_inputData.Length == 4)
            {
                m_byteArray = _inputData;
                // Example: {0x01, 0x00, 0x02, status} gives 65536 + 0 + 2 = 65538.
                m_measuredValueX = (_inputData[0] * 256 * 256) + (_inputData[1] * 256) + (_inputData[2]);
                byte modeByte = _inputData[3];
                m_mode = (byte)(modeByte & 0x07);
                try
                {
                    m_averageNotValid = Convert.ToBoolean(modeByte & 0x20);
                }
                catch (Exception)
                {
                    m_averageNotValid = false;
                }
                try
                {
                    m_objectVisibleX = Convert.ToBoolean(modeByte & 0x80);
                }
                catch (Exception)
                {
                    m_objectVisibleX = false;
                }
            }

            else if (_inputData.Length == 5)
            {
                
                m_byteArray = _inputData;
                m_measuredValueX = _inputData[0] * 256 + _inputData[1];
                m_measuredValueY = _inputData[2] * 256 + _inputData[3];
                byte modeByte = _inputData[4];
                m_mode = (byte)(modeByte & 0x07);
                try
                {
                    m_averageNotValid = Convert.ToBoolean(modeByte & 0x20);
                }
                catch (Exception)
                {
                    m_averageNotValid = false;
                }
                try
                {
                    m_objectVisibleX = Convert.ToBoolean(modeByte & 0x80);
                }
                catch (Exception)
                {
                    m_objectVisibleX = false;
                }
                try
                {
                    // Only the 5-byte form reads the Y visibility flag; shorter replies leave
                    // ObjectVisibleY false and MeasuredValueY at 0.
                    m_objectVisibleY = Convert.ToBoolean(modeByte & 0x40);
                }
                catch (Exception)
                {
                    m_objectVisibleY = false;
                }
            }
            
        }

        /// <summary>
        /// Writable after decoding; a new value does not change the stored raw bytes.
        /// </summary>
        public int MeasuredValueX 
        {
            get { return m_measuredValueX; }
            set { m_measuredValueX = value;}
        }

        public int MeasuredValueY
        {
            get { return m_measuredValueY; }
            set { m_measuredValueY = value; }
        }
        public byte Mode
        {
            get { return m_mode; }
        }
        public bool AverageNotValid
        {
            get { return m_averageNotValid; }
        }
        public bool ObjectVisibleX
        {
            get { return m_objectVisibleX; }
        }
        public bool ObjectVisibleY
        {
            get { return m_objectVisibleY; }
        }
        

    }

    /// <summary>
    /// Plain holder of three integers, with no checks or logic.
    /// </summary>
    public class Signal
    {
        private int m_bytes;
        private int m_firstActivePix;
        private int m_numActivePix;

        public int Bytes
        {
            get { return m_bytes; }
            set { m_bytes = value; }
        }

        public int FirstActivePix
        {
            get { return m_firstActivePix; }
            set { m_firstActivePix = value; }
        }

        public int NumActivePix
        {
            get { return m_numActivePix; }
            set { m_numActivePix = value; }
        }

        public Signal(int _bytes, int _firstActivePix, int _numActivePix)
        {
            m_bytes = _bytes;
            m_firstActivePix = _firstActivePix;
            m_numActivePix = _numActivePix;
        }
    }

}
