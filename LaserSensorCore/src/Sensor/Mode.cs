/*
 * Holds a fixed description of one sensor mode: a short name, a long name and its number, all set
 * once by the constructor and read-only afterwards.
 */
namespace LaserSensorCore.Sensor
{
    public class Mode
    {
        private string m_shortName;
        private string m_longName;
        private int m_modeNumber;

        public string ShortName
        {
            get { return m_shortName; }
        }

        public string LongName
        {
            get { return m_longName; }
        }

        public int ModeNumber
        {
            get { return m_modeNumber; }
        }

        public Mode(string _shortName, string _longName, int _modeNumber)
        {
            m_shortName = _shortName;
            m_longName = _longName;
            m_modeNumber = _modeNumber;
        }
    }
}
