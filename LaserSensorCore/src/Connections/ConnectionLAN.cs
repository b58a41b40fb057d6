/*
 * Talks to the sensor over TCP and defines the timeout exception that both connection kinds throw.
 * Connect first pings the address and opens the socket only if the ping succeeds. ExecuteCommand
 * then writes an optional command byte and payload to the stream and spins until the requested
 * number of reply bytes is buffered, giving up after about three seconds. BytesAvailable and
 * Disconnect work on the same TcpClient and stream fields, which are null before Connect and after
 * Disconnect.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Globalization;

namespace LaserSensorCore.Connections
{
    /// <summary>
    /// The command code is appended in decimal, so a timeout on command 12 produces a message
    /// ending in "error 12".
    /// </summary>
    public class SensorTimeoutException : SystemException
    {
        public SensorTimeoutException(String _message)
            :base("Network timout error " + _message)
        {
        }
    }
    public class ConnectionLAN : Connection
    {
        /// <summary>
        /// Milliseconds each ping waits for a reply, so Connect to an unreachable host fails after
        /// about this long.
        /// </summary>
        const int PING_DELAY = 500;
        const int SLEEP_DELAY = 1;
        /// <summary>
        /// Whole seconds compared with TimeSpan.Seconds in ExecuteCommand; the test is strictly
        /// greater, so the wait ends once 3 full seconds have passed.
        /// </summary>
        const int TIMEOUT_ERROR_DELAY = 2;

        private IPAddress m_ipAddress;
        private int m_port;
        private TcpClient m_tcpClient;
        private NetworkStream m_netStream;
        public ConnectionLAN(ConnectionData _connectionData)
        {
            m_ipAddress = _connectionData.IpAddress;
            m_port = _connectionData.Port;
        }

        /// <summary>
        /// Bytes already received and waiting to be read; 0 when no client exists, so callers can
        /// poll before Connect or after Disconnect.
        /// </summary>
        public override int BytesAvailable
        {
            get
            {
                if(m_tcpClient != null)
                {
                    return m_tcpClient.Available;
                }

                return 0;
            }
        }

        /// <summary>
        /// Sends a single ping that waits up to PING_DELAY milliseconds. Any exception counts as
        /// unreachable.
        /// </summary>
        public bool testConnection()
        {
                try
                {
                    using Ping pingSender = new Ping();
                    PingReply pingReply = pingSender.Send(m_ipAddress, PING_DELAY);
                            
                    if (pingReply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
        }

        /// <summary>
        /// The ping check comes first so an unreachable sensor fails within PING_DELAY instead of
        /// blocking on the TCP connect. Any exception, including a refused connection, becomes
        /// false.
        /// </summary>
        public override bool Connect()
        {
            try
            {
                if (testConnection())
                {
                    m_tcpClient = new TcpClient();
                    m_tcpClient.Connect(m_ipAddress, m_port);
                    m_netStream = m_tcpClient.GetStream();
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Without a prior Connect the null client throws, and the catch turns that into false.
        /// Nulling both fields makes BytesAvailable report 0 afterwards.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                m_tcpClient.Close();
                m_netStream.Close();
                m_tcpClient = null;
                m_netStream = null;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same ping check as testConnection, provided as the override of the base member.
        /// </summary>
        public override bool TestConnection()
        {
            try
            {
                using Ping pingSender = new Ping();
                PingReply pingReply = pingSender.Send(m_ipAddress, PING_DELAY);

                if (pingReply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false; 
            }
        }

        /// <summary>
        /// A zero command byte sends nothing before _data, so callers can send raw payloads such as
        /// EEPROM headers; a null _data sends only the command. With _respondSize 0 or less nothing
        /// is read and null is returned.
        /// </summary>
        public override byte[] ExecuteCommand(byte _command, byte[] _data, int _respondSize)
        {
            try
            {
                if (_command != 0)
                {
                    m_netStream.Write(new byte[] { _command }, 0, 1);
                }

                if (_data != null)
                {
                    m_netStream.Write(_data, 0, _data.Length);
                }

                if (_respondSize > 0)
                {
                    DateTime startTime = DateTime.Now;
                    // Busy-polls the socket without sleeping; the Read below runs only once at
                    // least _respondSize bytes are reported available.
                    while (m_tcpClient.Available < _respondSize)
                    {
                        DateTime newTime = DateTime.Now;
                        TimeSpan deltaTime = newTime - startTime;
                        // TimeSpan.Seconds is the whole-seconds part: at 2.9 s it is 2 and the
                        // loop keeps waiting, and at 3.0 s it is 3 and the call times out.
                        if (deltaTime.Seconds > TIMEOUT_ERROR_DELAY)
                        {
                            // Listeners are notified before the throw, so a handler learns of the
                            // timeout even if the caller swallows the exception.
                            OnTimeoutError(EventArgs.Empty);
                            throw new SensorTimeoutException(_command + "");
                            
                        }
                    }
                    byte[] respond = new byte[_respondSize];

                    m_netStream.Read(respond, 0, respond.Length);
                    

                    return respond;
                }
                else
                {
                    return null;
                }
            }
            catch (TimeoutException)
            {
                // A TimeoutException from the stream is raised again as the same
                // SensorTimeoutException that the polling loop throws.
                throw new SensorTimeoutException(_command + "");
            }

            catch (SensorTimeoutException)
            {
                
                // SensorTimeoutException derives from SystemException, not TimeoutException.
                // Without this clause, the timeout thrown above would fall into the general catch
                // and lose its type.
                throw new SensorTimeoutException(_command + "");
            }
            
            catch (Exception exp)
            {
                // Every other failure, such as writing to a null stream before Connect, is wrapped
                // in a plain Exception carrying the command number and the original message.
                throw new Exception("Error executing command: " + _command.ToString(CultureInfo.InvariantCulture) + " " + exp.Message);
            }
        }
    }
}
