using LaserSensorCore.Sensor;

namespace LaserSensorCore.Connections
{
    /// <summary>
    /// Determines what type of connection interface we have
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// Using an Ethernet LAN
        /// </summary>
        Type_LAN,
        /// <summary>
        /// Using a Serial port
        /// </summary>
        Type_SERIAL
    }
}
