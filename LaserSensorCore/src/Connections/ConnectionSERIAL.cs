/*
 * Talks to the sensor over a serial port through the same command interface as the network
 * connection. TestConnection only checks that the port can be opened. Connect opens it with the
 * stored baud rate, no parity, 8 data bits and one stop bit. ExecuteCommand writes an optional
 * command byte and payload, then polls every 10 ms until the requested reply length is buffered or
 * about three seconds pass, and reads exactly that many bytes.
 */
using System;
using System.IO.Ports;
using System.Globalization;
using System.Threading;

namespace LaserSensorCore.Connections
{
    public class ConnectionSERIAL : Connection
    {
        /// <summary>
        /// Milliseconds slept between polls of BytesToRead, so the wait does not spin the CPU.
        /// </summary>
        static int SLEEP_TIME = 10;
        /// <summary>
        /// Whole seconds, tested with TimeSpan.Seconds and a strict greater-than; a reply gets up
        /// to 3 full seconds, counted from before the write.
        /// </summary>
        static int TIMEOUT = 2;
        private SerialPort m_serialPort;
        private string m_comPort;
        private int m_baudSpeed;
        
        public ConnectionSERIAL(ConnectionData _connectionData)
        {
            m_comPort = _connectionData.ComPort;
            m_baudSpeed = _connectionData.BaudSpeed;
        }

        public override int BytesAvailable
        {           
            get
            {
                if(m_serialPort != null)
                {
                    return m_serialPort.BytesToRead;
                }

                return 0;
            }
        }

        /// <summary>
        /// Opens the port with default settings and closes it again. Success means the port name
        /// exists and can be opened, not that a sensor answers. The handler is attached to the port
        /// object created here, which Connect later replaces with a new one.
        /// </summary>
        public override bool TestConnection()
        {
                try
                {
                    m_serialPort = new SerialPort(m_comPort);
                    m_serialPort.Open();
                    m_serialPort.Close();
                    m_serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(m_serialPort_DataReceived);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
        }

        /// <summary>
        /// When the end-of-file character arrives, reads and drops whatever is buffered. SerialPort
        /// raises this event on its own thread, not the caller's.
        /// </summary>
        void m_serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (e.EventType == SerialData.Eof)
            {
                byte[] test = new byte[m_serialPort.BytesToRead];
                m_serialPort.Read(test, 0, m_serialPort.BytesToRead);
            }
        }

        public override bool Connect()
        {
            
            try
            {
                m_serialPort = new SerialPort(m_comPort, m_baudSpeed, Parity.None, 8, StopBits.One);
                m_serialPort.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool Disconnect()
        {
            try
            {
                // Throws on a null port if Connect never ran, and the catch reports that as false.
                m_serialPort.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override byte[] ExecuteCommand(byte _command, byte[] _data, int _respondSize)
        {
            try
            {
                // Taken before the writes, so the time spent writing counts toward TIMEOUT.
                DateTime startTime = DateTime.Now;
                if (_command != 0)
                {
                    m_serialPort.Write(new byte[] { _command }, 0, 1);
                }
                if (_data != null)
                {
                    m_serialPort.Write(_data, 0, _data.Length);
                }

                // With _respondSize 0 the loop never runs and an empty array is returned, whereas
                // the network version returns null.
                while (m_serialPort.BytesToRead < _respondSize)
                {
                    DateTime newTime = DateTime.Now;
                    TimeSpan deltaTime = newTime - startTime;
                    if (deltaTime.Seconds > TIMEOUT)
                    {
                        OnTimeoutError(EventArgs.Empty);
                        throw new SensorTimeoutException(_command + "");
                    }

                    Thread.Sleep(SLEEP_TIME);
                }

                
                    byte[] respond = new byte[_respondSize];
                    m_serialPort.Read(respond, 0, respond.Length);
                    return respond;
                                
            }
            catch (TimeoutException)
            {

                throw new SensorTimeoutException (_command + "");
            }

            catch (SensorTimeoutException)
            {

                throw new SensorTimeoutException(_command + "");
            }
            catch (Exception exp)
            {
                // Here any other failure also notifies timeout listeners before the wrapped
                // exception is thrown.
                OnTimeoutError(EventArgs.Empty);
                throw new Exception("Error executing command: " + _command.ToString(CultureInfo.InvariantCulture) + " " + exp.Message);
            }

            
        }
    }
}
