using System;

namespace LaserSensorCore.Sensor
{
    /// <summary>
    /// Types of timer requests
    /// </summary>
    public enum TimerType
    {
        /// <summary>
        /// Type of request is image collection
        /// </summary>
        DataRecieving,
        /// <summary>
        /// Timer is monitoring a Profile X collection
        /// </summary>
        ProfileXRecieving,
        /// <summary>
        /// Timer is monitoring a Profile Y collection
        /// </summary>
        ProfileYRecieving
    }
}
