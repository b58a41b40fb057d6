/*
 * Carries the settings for one sensor link: either a network address and port or a serial port
 * name and baud rate, depending on which constructor is used. SensorClass reads ConnectionType to
 * pick the matching connection, and that connection reads only the fields of its own kind.
 */
using System.Net;

namespace LaserSensorCore.Connections
{
    public class ConnectionData
    {
        private ConnectionType connectionType;
        private IPAddress ipAddress;
        private int port;
        private string comPort;
        private int baudSpeed;

        /// <summary>
        /// The serial fields stay null and 0 here. The type passed in is not checked against the
        /// constructor that was chosen.
        /// </summary>
        public ConnectionData(ConnectionType _connectionType, IPAddress _ipAddress, int _port)
        {
            connectionType = _connectionType;
            ipAddress = _ipAddress;
            port = _port;
        }

        public ConnectionData(ConnectionType _connectionType, string _comPort, int _baudSpeed)
        {
            connectionType = _connectionType;
            comPort = _comPort;
            baudSpeed = _baudSpeed;
        }
        public ConnectionType ConnectionType
        {
            get{return connectionType;}
        }
        public IPAddress IpAddress 
        {
            get { return ipAddress; }
        }

        public int Port
        {
            get{return port;}
        }

        public string ComPort
        {
            get{return comPort;}
        }

        public int BaudSpeed
        {
            get{return baudSpeed;}
        }
    }
}
