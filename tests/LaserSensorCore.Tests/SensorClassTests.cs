/*
 * Tests SensorClass end to end against a SimulatedSensor on a free loopback port, connecting the
 * way MainWindow does. Each test gets a fresh instance, so the constructor starts its own
 * simulated sensor and connection and Dispose tears them down afterwards. Readings are checked
 * against the simulated target's range, profiles against its fixed intensities, and EEPROM writes
 * by reading them back. Other tests use bare TcpListeners for peers that stay silent, drop the
 * connection or are absent, and one bridges a serial pseudo-terminal to the simulated sensor with
 * socat.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LaserSensorCore.Connections;
using LaserSensorCore.Sensor;
using SensorStandIn;
using Xunit;

namespace LaserSensorCore.Tests
{
    /// <summary>
    /// SensorClass as MainWindow uses it, against the sensor stand-in on a free port.
    /// </summary>
    public class SensorClassTests : IDisposable
    {
        /// <summary>
        /// Shared by the simulated sensor and the SensorClass, so record and profile lengths agree
        /// on both sides; Default.xml must be in the test folder.
        /// </summary>
        private XMLConfigurations m_xmlConf = new XMLConfigurations("Default.xml");
        private SimulatedSensor m_standIn;
        private int m_port;
        private SensorClass m_sensor;

        public SensorClassTests()
        {
            m_standIn = new SimulatedSensor(m_xmlConf);
            // Port 0 lets the listener pick a free port, so tests never clash over 1024.
            m_port = m_standIn.Start(0);
            m_sensor = connect(new ConnectionData(ConnectionType.Type_LAN, IPAddress.Loopback, m_port), m_xmlConf);
        }

        public void Dispose()
        {
            // Stops any data timer a test left running, then closes the connection and the
            // listener.
            m_sensor.stopTimer();
            m_sensor.Disconnect();
            m_standIn.Stop();
        }

        /// <summary>
        /// Connects as MainWindow.connectionDefaults and setDefaultValuesFromSensorXml do.
        /// </summary>
        public static SensorClass connect(ConnectionData _conData, XMLConfigurations _xmlConf)
        {
            SensorClass sensor = new SensorClass(_conData);
            Assert.True(sensor.Connect(_xmlConf.SIGNAL_READ));
            // Set from the same XML the simulated sensor reads, so the lengths SensorClass expects
            // match what it sends.
            sensor.SignalLength = _xmlConf.SIGNAL.Bytes;
            sensor.DataLength = _xmlConf.DATA_BYTES;
            return sensor;
        }

        public static void assertTargetReading(SensorDataFormat _data, XMLConfigurations _xmlConf)
        {
            // The simulated target moves between a quarter and three quarters of SPIX_RANGE; with
            // SPIX_RANGE 1000, X stays in 250 to 750. X is never 0, so the visible bit is always
            // set.
            Assert.InRange(_data.MeasuredValueX, _xmlConf.SPIX_RANGE / 4, _xmlConf.SPIX_RANGE * 3 / 4);
            Assert.True(_data.ObjectVisibleX);
        }

        [Fact]
        public void ConnectsWithUnlockAndReadsTheFirmwareVersion()
        {
            // The simulated sensor answers with the bytes 1 and 0x23, which are expected as this
            // text.
            Assert.Equal("1__2v3", m_sensor.get_FWVersion());
        }

        [Fact]
        public void SetModeTakesOnly0To15()
        {
            Assert.True(m_sensor.set_Mode(2));
            // The simulated sensor takes mode commands 0x30 to 0x3F only, so 16 and -1 must be
            // refused and leave mode 2 in place.
            Assert.False(m_sensor.set_Mode(16));
            Assert.False(m_sensor.set_Mode(-1));

            // Mode 2 comes back in bits 0 to 2 of the record's status byte.
            Assert.Equal(2, m_sensor.get_1Data().Mode);
        }

        [Fact]
        public void Get1DataIsDecodedAndRaisesOnMeasuredDataRecieve()
        {
            List<SensorDataFormat> received = new List<SensorDataFormat>();
            m_sensor.OnMeasuredDataRecieve += _data => received.Add(_data);

            SensorDataFormat data = m_sensor.get_1Data();

            assertTargetReading(data, m_xmlConf);
            // The event must fire exactly once, with the very object that get_1Data returns.
            Assert.Same(data, Assert.Single(received));
        }

        [Fact]
        public void TheDataTimerDeliversEachReadingOnce()
        {
            List<SensorDataFormat> received = new List<SensorDataFormat>();
            // The event comes from the timer's thread, so the list is locked on both sides.
            m_sensor.OnMeasuredDataRecieve += _data => { lock (received) { received.Add(_data); } };

            m_sensor.startTimer(TimerType.DataRecieving);
            waitFor(() => received.Count >= 10);
            m_sensor.stopTimer();

            lock (received)
            {
                foreach (SensorDataFormat data in received)
                {
                    assertTargetReading(data, m_xmlConf);
                }
                // No reading may be delivered twice.
                Assert.Equal(received.Count, received.Distinct().Count());
            }
        }

        [Fact]
        public void ProfilesHaveSignalLengthBytes()
        {
            Signal signal = m_xmlConf.SIGNAL;
            foreach (byte[] ccd in new[] { m_sensor.get_CCDProfileX(), m_sensor.get_CCDProfileY() })
            {
                Assert.Equal(signal.Bytes, ccd.Length);
                byte[] active = new ArraySegment<byte>(ccd, signal.FirstActivePix, signal.NumActivePix).ToArray();
                // Dark (20) marks the shadow within 12 pixels of the target and bright (200) the
                // rest. The target stays in the middle half, so both values lie inside the active
                // pixels.
                Assert.Contains((byte)20, active);
                Assert.Contains((byte)200, active);
            }
            foreach (byte[] thr in new[] { m_sensor.get_THRProfileX(), m_sensor.get_THRProfileY() })
            {
                Assert.Equal(signal.Bytes, thr.Length);
                // The threshold profile is a flat 100 up to the last active pixel.
                Assert.Equal(100, thr[signal.FirstActivePix + signal.NumActivePix - 1]);
            }
        }

        [Fact]
        public void EEPROMWrittenIsReadBack()
        {
            byte[] block = new byte[256];
            new Random(7).NextBytes(block);

            // 256 bytes is the most one command to the simulated sensor carries, as it sends the
            // size as size - 1 in one byte.
            m_sensor.set_EEPROMData(new EEPROMAddress("0x0100"), block);
            m_sensor.set_EEPROMData(new EEPROMAddress("0x0012"), new byte[] { 1, 44 });

            Assert.Equal(block, m_sensor.get_EEPROMData(new EEPROMAddress("0x0100"), 256));
            // Read back through the byte constructor to check that both forms name the same
            // address.
            Assert.Equal(new byte[] { 1, 44 }, m_sensor.get_EEPROMData(new EEPROMAddress(0x00, 0x12), 2));
        }

        [Fact]
        public void StreamDeliversRecordsUntilAZeroAfterStop()
        {
            m_sensor.StartStream();
            for (int i = 0; i < 50; i++)
            {
                assertTargetReading(new SensorDataFormat(m_sensor.get1StreamData()), m_xmlConf);
            }
            m_sensor.StopStream();

            // What was under way when the stream stopped, then the zero that ends it.
            int records = 0;
            // After StopStream the simulated sensor still sends the records it had already
            // batched, then a record with X 0. The 2500 bound is one second of records at its
            // stream rate.
            while (new SensorDataFormat(m_sensor.get1StreamData()).MeasuredValueX != 0)
            {
                records++;
                Assert.True(records < 2500);
            }
            // Gives any late bytes time to arrive, so a zero count shows nothing followed the
            // ending record.
            Thread.Sleep(100);
            Assert.Equal(0, m_sensor.BytesAvailable);
        }

        [Fact]
        public void APeerThatNeverAnswersGivesOnTimeoutErrorAndAnException()
        {
            // The listener's backlog completes the TCP connection, but nothing ever reads or
            // answers.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            SensorClass sensor = new SensorClass(new ConnectionData(ConnectionType.Type_LAN, IPAddress.Loopback, ((IPEndPoint)silent.LocalEndpoint).Port));
            int timeouts = 0;
            // As MainWindow's handler does, the listener stops the timer at once.
            sensor.OnTimeoutError += () => { timeouts++; sensor.stopTimer(); };

            // Connect(false) sends no unlock, so it succeeds even though the peer never replies.
            Assert.True(sensor.Connect(false));
            Exception error = Assert.Throws<Exception>(() => sensor.get_1Data());

            // The expected message is spelled timout.
            Assert.Contains("timout", error.Message);
            Assert.Equal(1, timeouts);
            sensor.Disconnect();
            silent.Stop();
        }

        [Fact]
        public void ACallAfterAFailedOneGoesAheadWithoutATimeout()
        {
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            SensorClass sensor = new SensorClass(new ConnectionData(ConnectionType.Type_LAN, IPAddress.Loopback, ((IPEndPoint)peer.LocalEndpoint).Port));
            int timeouts = 0;
            sensor.OnTimeoutError += () => timeouts++;
            Assert.True(sensor.Connect(false));

            // The peer drops the connection, as a sensor does when it is switched off.
            Socket accepted = peer.AcceptSocket();
            // A zero linger makes Close reset the connection instead of ending it gracefully.
            accepted.LingerState = new LingerOption(true, 0);
            accepted.Close();
            Thread.Sleep(100);

            Assert.Throws<Exception>(() => sensor.get_1Data());
            Assert.Throws<Exception>(() => sensor.get_FWVersion());
            // Both calls are expected to fail at once on the reset connection, without raising
            // OnTimeoutError.
            Assert.Equal(0, timeouts);
            peer.Stop();
        }

        [Fact]
        public void ConnectWhereNothingListensReturnsFalse()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // Binding and then stopping yields a port on which nothing listens.
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Assert.False(new SensorClass(new ConnectionData(ConnectionType.Type_LAN, IPAddress.Loopback, port)).Connect(false));
        }

        [Fact]
        public void ConnectsAndReadsOverASerialPseudoTerminal()
        {
            // The port in the name keeps the paths of concurrent runs apart.
            string path = Path.Combine(Path.GetTempPath(), "ttySensor" + m_port);
            // socat must be installed; it links a raw pseudo-terminal at path to the simulated
            // sensor's TCP port.
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + path + " tcp:127.0.0.1:" + m_port);
            try
            {
                waitFor(() => File.Exists(path));
                SensorClass sensor = connect(new ConnectionData(ConnectionType.Type_SERIAL, path, m_xmlConf.BAUD_RATE), m_xmlConf);

                assertTargetReading(sensor.get_1Data(), m_xmlConf);
                Assert.True(sensor.Disconnect());
            }
            finally
            {
                // Killed in finally, so a failed assertion does not leave socat running.
                socat.Kill();
            }
        }

        /// <summary>
        /// Polls every 10 ms and fails the test once 10 seconds pass without the condition.
        /// </summary>
        public static void waitFor(Func<bool> _condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!_condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 10, "Timed out");
                Thread.Sleep(10);
            }
        }
    }
}
