// STAND-IN for the laser measuring sensor, a device that is not here. It is not the sensor's
// firmware: it listens on TCP 127.0.0.1, reads a sensor XML for DATA_BYTES, SIGNAL and SPIX_RANGE,
// simulates one target that moves within SPIX_RANGE, and answers the commands that SensorClass
// sends. A serial port is tried by bridging a pseudo-terminal to it with socat.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LaserSensorCore.Sensor;

namespace SensorStandIn
{
    public class SimulatedSensor
    {
        private const int STREAM_RATE = 2500; //Records a second while streaming
        private const double TARGET_PERIOD = 8.0; //Seconds for the target to move to and fro
        private const int SHADOW_PIX = 12; //Dark pixels on each side of the target's pixel
        private const byte BRIGHT = 200;
        private const byte DARK = 20;
        private const byte THRESHOLD = 100;
        private const byte ACK = 0x06;
        private static readonly byte[] FW_VERSION = new byte[] { 1, 0x23 };

        private XMLConfigurations m_xmlConf;
        private TcpListener m_listener;
        private byte[] m_eeprom = new byte[65536];
        private int m_mode;
        private Stopwatch m_clock = Stopwatch.StartNew();

        public SimulatedSensor(XMLConfigurations _xmlConf)
        {
            m_xmlConf = _xmlConf;
        }

        /// <summary>
        /// Listens on 127.0.0.1 and returns the port, which is a free one when _port is 0.
        /// </summary>
        public int Start(int _port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, _port);
            m_listener.Start();
            Thread acceptThread = new Thread(acceptClients);
            acceptThread.IsBackground = true;
            acceptThread.Start();
            return ((IPEndPoint)m_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            m_listener.Stop();
        }

        /// <summary>
        /// Each client gets its own thread: after a timeout the program connects again while its old
        /// socket is still open.
        /// </summary>
        private void acceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    Thread clientThread = new Thread(() => serveClient(client));
                    clientThread.IsBackground = true;
                    clientThread.Start();
                }
            }
            catch (Exception)
            {
                // Stopped
            }
        }

        private void serveClient(TcpClient _client)
        {
            NetworkStream stream = _client.GetStream();
            CancellationTokenSource streaming = null;
            Thread streamThread = null;
            try
            {
                int command;
                while ((command = stream.ReadByte()) >= 0)
                {
                    if (command == 0x00)
                    {
                        // The raw unlock password, four 0x00 bytes
                        readBytes(stream, 3);
                        stream.WriteByte(ACK);
                    }
                    else if (command == 0x10)
                    {
                        byte[] record = get_Record(get_TargetX(m_clock.Elapsed.TotalSeconds));
                        stream.Write(record, 0, record.Length);
                    }
                    else if ((command == 0x21) && (streamThread == null))
                    {
                        streaming = new CancellationTokenSource();
                        CancellationToken token = streaming.Token;
                        streamThread = new Thread(() => streamRecords(stream, token));
                        streamThread.IsBackground = true;
                        streamThread.Start();
                    }
                    else if ((command == 0x20) && (streamThread != null))
                    {
                        streaming.Cancel();
                        streamThread.Join();
                        streamThread = null;
                        // A zero after data ends the stream for the reader.
                        byte[] record = get_Record(0);
                        stream.Write(record, 0, record.Length);
                    }
                    else if ((command >= 0x30) && (command <= 0x3F))
                    {
                        m_mode = command - 0x30;
                        stream.WriteByte((byte)command);
                    }
                    else if ((command >= 0xD0) && (command <= 0xD3))
                    {
                        // 0xD0 and 0xD2 are the CCD profiles, 0xD1 and 0xD3 the threshold ones.
                        byte[] profile = get_Profile((command & 0x01) == 1);
                        stream.Write(profile, 0, profile.Length);
                    }
                    else if (command == 0xF0)
                    {
                        stream.Write(FW_VERSION, 0, FW_VERSION.Length);
                    }
                    else if ((command == 0xA0) || (command == 0xB0))
                    {
                        stream.WriteByte((byte)command);
                        // Address high, address low, size - 1
                        byte[] header = readBytes(stream, 3);
                        int address = header[0] * 256 + header[1];
                        int size = header[2] + 1;
                        byte[] data;
                        if (command == 0xA0)
                        {
                            data = new byte[size];
                            lock (m_eeprom)
                            {
                                for (int i = 0; i < size; i++)
                                {
                                    data[i] = m_eeprom[(address + i) % m_eeprom.Length];
                                }
                            }
                            stream.Write(data, 0, size);
                        }
                        else
                        {
                            data = readBytes(stream, size);
                            lock (m_eeprom)
                            {
                                for (int i = 0; i < size; i++)
                                {
                                    m_eeprom[(address + i) % m_eeprom.Length] = data[i];
                                }
                            }
                            stream.WriteByte(ACK);
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The client went away
            }
            finally
            {
                if (streaming != null)
                {
                    streaming.Cancel();
                }
                _client.Close();
            }
        }

        private static byte[] readBytes(Stream _stream, int _count)
        {
            byte[] data = new byte[_count];
            _stream.ReadExactly(data, 0, _count);
            return data;
        }

        /// <summary>
        /// Sends records at STREAM_RATE a second, each with the target's position at its own time.
        /// </summary>
        private void streamRecords(Stream _stream, CancellationToken _token)
        {
            double startTime = m_clock.Elapsed.TotalSeconds;
            Stopwatch streamClock = Stopwatch.StartNew();
            long sent = 0;
            try
            {
                while (!_token.IsCancellationRequested)
                {
                    long due = (long)(streamClock.Elapsed.TotalSeconds * STREAM_RATE);
                    MemoryStream batch = new MemoryStream();
                    for (; sent < due; sent++)
                    {
                        batch.Write(get_Record(get_TargetX(startTime + (double)sent / STREAM_RATE)));
                    }
                    _stream.Write(batch.GetBuffer(), 0, (int)batch.Length);
                    Thread.Sleep(2);
                }
            }
            catch (IOException)
            {
                // The client went away
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// The target moves to and fro between a quarter and three quarters of SPIX_RANGE, so its X
        /// is never 0.
        /// </summary>
        private int get_TargetX(double _seconds)
        {
            double phase = Math.Sin(2 * Math.PI * _seconds / TARGET_PERIOD);
            return (int)(m_xmlConf.SPIX_RANGE * (0.5 + 0.25 * phase));
        }

        /// <summary>
        /// One record of DATA_BYTES bytes in SensorDataFormat's layout: X high byte first, then the
        /// status byte with the mode in bits 0-2 and object visible in bit 7.
        /// </summary>
        private byte[] get_Record(int _x)
        {
            byte status = (byte)(m_mode & 0x07);
            if (_x != 0)
            {
                status |= 0x80;
            }
            if (m_xmlConf.DATA_BYTES == 4)
            {
                return new byte[] { (byte)(_x >> 16), (byte)(_x >> 8), (byte)_x, status };
            }
            if (m_xmlConf.DATA_BYTES == 5)
            {
                return new byte[] { (byte)(_x >> 8), (byte)_x, 0, 0, status };
            }
            return new byte[] { (byte)(_x >> 8), (byte)_x, status };
        }

        /// <summary>
        /// SIGNAL Bytes of intensity: the active pixels are bright but dark around the target's
        /// pixel; or, for the threshold profile, a flat threshold over the active pixels.
        /// </summary>
        private byte[] get_Profile(bool _threshold)
        {
            Signal signal = m_xmlConf.SIGNAL;
            byte[] profile = new byte[signal.Bytes];
            long targetX = get_TargetX(m_clock.Elapsed.TotalSeconds);
            int targetPix = signal.FirstActivePix + (int)(targetX * signal.NumActivePix / (m_xmlConf.SPIX_RANGE + 1));
            for (int i = signal.FirstActivePix; i < signal.FirstActivePix + signal.NumActivePix; i++)
            {
                if (_threshold)
                {
                    profile[i] = THRESHOLD;
                }
                else if (Math.Abs(i - targetPix) <= SHADOW_PIX)
                {
                    profile[i] = DARK;
                }
                else
                {
                    profile[i] = BRIGHT;
                }
            }
            return profile;
        }
    }
}
