/*
 * Drives a laser sensor through one network or serial connection, picked from the connection
 * settings. Each guarded command claims the shared busyStatus flag through waitForNotBusy, sends
 * its request through ExecuteCommand and clears the flag again, on failure as well. A repeating
 * timer, started with startTimer, polls either single measurements or X or Y profiles and hands
 * each result to the matching event. Callers construct the class, Connect (optionally unlocking
 * the sensor), then issue commands or start the timer; stopTimer waits out the command in
 * progress.
 */
using System;
using System.Linq;
using System.Timers;
using System.Threading;
using LaserSensorCore.Connections;
using System.Globalization;

namespace LaserSensorCore.Sensor
{
    /// <summary>
    /// Sensor command layer over one connection. Calls are kept apart by the busyStatus flag, which
    /// waitForNotBusy tests and sets in one step, so the timer callback and callers on other
    /// threads cannot both pass it at the same moment.
    /// </summary>
    public class SensorClass
    {
        /// <summary>
        /// Whole seconds, compared with TimeSpan.Seconds and a strict greater-than, so
        /// waitForNotBusy gives up after 3 full seconds.
        /// </summary>
        const int TIMEOUT_DELAY = 2;
        public delegate void onMeasuredDataRecieve(SensorDataFormat _sensorData);
        public event onMeasuredDataRecieve OnMeasuredDataRecieve;

        public delegate void onProfileRecieve(byte[] _profile);
        public event onProfileRecieve OnProfileRecieve;

        public delegate void onTimeoutErrorHandler();
        public event onTimeoutErrorHandler OnTimeoutError;

        private System.Timers.Timer m_mainTimer;
        /// <summary>
        /// Milliseconds between polls while reading measurements; the constructor also sets the
        /// timer to this value.
        /// </summary>
        private int m_mainTimerInterval = 25;
        /// <summary>
        /// Milliseconds between polls, used for both profile timer types.
        /// </summary>
        private int m_profileTImerInterval = 500;

        private Connection m_con;

        private byte[] Unlock_Password = new byte[] { 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Supplies the random 0 to 9 ms sleeps in waitForNotBusy, so two waiting threads do not
        /// retry in lockstep.
        /// </summary>
        private Random rd = new Random();
        /// <summary>
        /// Reply length for single measurements. SensorDataFormat decodes 3, 4 or 5 bytes, and any
        /// other length leaves its fields at their defaults.
        /// </summary>
        public int DataLength
        {
            get
            {
                return m_dataLength;
            }
            set
            {
                m_dataLength = value;
            }
        }

        /// <summary>
        /// Reply length in bytes for every profile command; only the write-only setter can change
        /// it.
        /// </summary>
        private int m_signalLength = 2090;
        public int SignalLength 
        { 
            set
            {
                m_signalLength = value;
            }
        }

        private int m_dataLength = 3;

        /// <summary>
        /// Read only by startTimer, so a new value takes effect at the next start, not on a running
        /// timer.
        /// </summary>
        public int MainTimerInterval 
        {
            get
            {
                return m_mainTimerInterval;
            }
            set
            {
                m_mainTimerInterval = value;
            }
        }

        /// <summary>
        /// Also applied only when startTimer runs.
        /// </summary>
        public int ProfileTImerInterval
        {
            get
            {
                return m_profileTImerInterval;
            }
            set
            {
                m_profileTImerInterval = value;
            }
        }

        /// <summary>
        /// Passes through the connection's count, which is 0 before Connect; the value is never
        /// null.
        /// </summary>
        public int? BytesAvailable
        {
           get
            {
                return m_con.BytesAvailable;
            }
        }

        /// <summary>
        /// Waits until busyStatus clears and sets it again for the caller. After more than
        /// TIMEOUT_DELAY whole seconds it stops polling, clears the flag by force and reports a
        /// timeout, which lets the waiting call go ahead even if the other call is still running.
        /// </summary>
        private void waitForNotBusy()
        {
            try
            {
                DateTime timeBefore = DateTime.Now;
                // CompareExchange returns the old value. True means another call holds the flag,
                // so the loop waits; false means the flag was free and is now set for this caller.
                while (Interlocked.CompareExchange(ref busyStatus, true, false))
                {
                    DateTime timeNow = DateTime.Now;
                    if ((timeNow - timeBefore).Seconds > TIMEOUT_DELAY)
                    {
                        // Stopping the timer keeps it from issuing more polls while the connection
                        // seems stuck. Once the flag is cleared, the next pass of the loop can
                        // claim it.
                        m_mainTimer.Stop();
                        busyStatus = false;
                        if (OnTimeoutError != null)
                        {
                            OnTimeoutError();
                        }
                    }
                    Thread.Sleep(rd.Next(0, 10));
                }
            }
            catch (Exception)
            {
                // Any failure here, such as a timeout listener that throws, stops the timer and
                // ends the wait early.
                m_mainTimer.Stop();
            }
        }

        public SensorClass(ConnectionData _connectionData)
        {
            // Any other connection type leaves m_con null, so the event subscription below throws
            // a NullReferenceException.
            if (_connectionData.ConnectionType == ConnectionType.Type_LAN)
            {
                m_con = new ConnectionLAN(_connectionData);
            }
            else if (_connectionData.ConnectionType == ConnectionType.Type_SERIAL)
            {
                m_con = new ConnectionSERIAL(_connectionData);
            }
            m_con.TimeoutError += new EventHandler(m_con_TimeoutError);
            // A System.Timers.Timer repeats by default and runs Elapsed on pool threads, so
            // callbacks can run alongside caller threads; busyStatus keeps them apart.
            m_mainTimer = new System.Timers.Timer();
            m_mainTimer.Elapsed += new ElapsedEventHandler(mainTimer_Elapsed);
            m_mainTimer.Interval = m_mainTimerInterval;        
        }

        void m_con_TimeoutError(object sender, EventArgs e)
        {
            // The command that timed out has failed, so its busyStatus is cleared before the
            // listeners hear of it; a listener that stops the timer then does not wait for it.
            busyStatus = false;
            if (OnTimeoutError != null)
            {
                OnTimeoutError();
            }
        }

        void mainTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Errors are swallowed here; the timer keeps firing and later ticks try again.
            try
            {
                // A tick that finds the flag set is skipped rather than queued, so a slow reply
                // drops polls instead of piling them up.
                if (!busyStatus)
                {
                    if (m_activeTimerType == TimerType.DataRecieving)
                    {
                        // Nothing is requested while no one listens for the result.
                        if (OnMeasuredDataRecieve != null)
                        {
                           

                                // get_1Data raises OnMeasuredDataRecieve itself, as the profile
                                // getters below raise OnProfileRecieve.
                                get_1Data();
                           
                        }
                    }
                    else if (m_activeTimerType == TimerType.ProfileXRecieving)
                    {
                        if (OnProfileRecieve != null)
                        {
                            get_CCDProfileX();
                        }
                    }
                    else if (m_activeTimerType == TimerType.ProfileYRecieving)
                    {
                        if (OnProfileRecieve != null)
                        {
                            get_CCDProfileY();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private TimerType m_activeTimerType;

        public void startTimer(TimerType _timerType)
        {
            try
            {
                // Set before the interval so the next tick already polls the new kind.
                // DataRecieving uses MainTimerInterval, and every other type uses
                // ProfileTImerInterval.
                m_activeTimerType = _timerType;
                if (_timerType == TimerType.DataRecieving)
                {
                    m_mainTimer.Interval = m_mainTimerInterval;
                }
                else
                {
                    m_mainTimer.Interval = m_profileTImerInterval;
                }
                // Setting Interval on a running timer restarts its count, and Start has no effect
                // if the timer is already running.
                m_mainTimer.Start();
            }
            catch (Exception)
            {
                
            }
        }

        public void stopTimer()
        {
            // Waits for the request in progress so the timer does not stop halfway through a
            // command, and clears the flag that the wait has set.
            waitForNotBusy();
            m_mainTimer.Stop();
            busyStatus = false;
        }

        /// <summary>
        /// The unlock is sent only when the connection succeeded. If the sensor does not answer it,
        /// its exception comes out of Connect.
        /// </summary>
        public bool Connect(bool _unlockEnabled)
        {
            bool result = m_con.Connect();
            if (result && _unlockEnabled)
            {
                set_UnlockSensor();
            }
            return result;
        }

        public bool Disconnect()
        {
            return m_con.Disconnect();
        }

        /// <summary>
        /// Shared by the timer thread and callers, and true while a command is in flight.
        /// waitForNotBusy sets it atomically, and every guarded method clears it on both success
        /// and failure.
        /// </summary>
        bool busyStatus = false;

        /// <summary>
        /// If ExecuteCommand throws, the catch clears busyStatus before passing the error on. The
        /// same holds for every busy-guarded method below.
        /// </summary>
        public SensorDataFormat get_1Data()
        {
            try
            {
                waitForNotBusy();
                busyStatus = true;
                
                SensorDataFormat result = new SensorDataFormat( m_con.ExecuteCommand((byte)CommandProtocol.Get_1Data, null, DataLength));
                // Cleared before the event fires, so a handler can issue another command without
                // waiting on its own call.
                busyStatus = false;
                if (OnMeasuredDataRecieve != null)
                {
                    OnMeasuredDataRecieve(result);
                }
                return result;
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error getting data from sensor " + exp.Message);
            }
        }

        public byte[] get1StreamData()
        {
            // Command 0 sends nothing, so this only waits for and reads DataLength bytes that the
            // sensor streams on its own. Unlike the guarded methods, it leaves busyStatus alone.
            return m_con.ExecuteCommand(0, null, DataLength);

        }
        public void StartStream()
        {
            // A reply size of 0 makes ExecuteCommand return without reading anything.
            m_con.ExecuteCommand((byte)CommandProtocol.Stream_Start, null, 0);
        }

        public void StopStream()
        {
            m_con.ExecuteCommand((byte)CommandProtocol.Stream_Stop, null, 0);
        }

        public void clearStream()
        {
            // Reads exactly the bytes already buffered and drops them. With none buffered, the
            // network connection returns null and the serial one returns an empty array.
            m_con.ExecuteCommand(0, null, m_con.BytesAvailable);
        }

        public byte[] set_UnlockSensor()
        {
            try
            {
                waitForNotBusy();
                busyStatus = true;

                // The password goes out as raw payload with no command byte, and the one-byte
                // reply is returned without being checked.
                byte[] result = m_con.ExecuteCommand(0, Unlock_Password, 1);
                busyStatus = false;
                return result;
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error unlocking sensor " + exp.Message);
            }
        }

        public byte[] get_CCDProfileX()
        {
            try
            {
                waitForNotBusy();
                busyStatus = true;

                // The reply length comes from SignalLength; with the default of 2090, a full
                // profile must arrive within the connection's timeout.
                byte[] result = m_con.ExecuteCommand((byte)CommandProtocol.Get_CCDProfileX, null, m_signalLength);
                busyStatus = false;
                if (OnProfileRecieve != null)
                {
                    OnProfileRecieve(result);
                }
                return result;
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error getting CCD profile " + exp.Message);
            }
        }
        public byte[] get_CCDProfileY()
        {
            try
            {
                waitForNotBusy();
                busyStatus = true;

                byte[] result = m_con.ExecuteCommand((byte)CommandProtocol.Get_CCDProfileY, null, m_signalLength);
                busyStatus = false;
                if (OnProfileRecieve != null)
                {
                    OnProfileRecieve(result);
                }
                return result;
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error getting CCD profile " + exp.Message);
            }
        }

        public byte[] get_THRProfileX()
        {
            try
            {
                waitForNotBusy();
                busyStatus = true;

                // Unlike the CCD profile getters, the THR getters raise no event, and the timer
                // never requests them.
                byte[] result = m_con.ExecuteCommand((byte)CommandProtocol.Get_THRProfileX, null, m_signalLength);
                busyStatus = false;
                return result;
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error getting THR profile " + exp.Message);
            }
        }
        public byte[] get_THRProfileY()
        {
            try
            {
                waitForNotBusy();
                busyStatus = true;

                byte[] result = m_con.ExecuteCommand((byte)CommandProtocol.Get_THRProfileY, null, m_signalLength);
                busyStatus = false;
                return result;
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error getting THR profile " + exp.Message);
            }
        }

        /// <summary>
        /// Not guarded by busyStatus itself, because set_Mode calls it while already holding the
        /// flag. The one-byte reply is discarded and any exception becomes false.
        /// </summary>
        private bool setModePattern(CommandProtocol _com)
        {
            try
            {
                m_con.ExecuteCommand((byte)_com, null, 1);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        public bool set_Mode(int _mode)
        {
            try
            {
                waitForNotBusy();

                busyStatus = true;
                bool result = false;
                // Outside 0 to 15 nothing is sent and false is returned; each valid number maps to
                // its own Set_Mode command.
                if ((_mode < 0) || (_mode > 15))
                {
                    result = false;
                }
                else
                {
                    switch (_mode)
                    {
                        case 0:
                            result = setModePattern(CommandProtocol.Set_Mode0);
                            break;
                        case 1:
                            result = setModePattern(CommandProtocol.Set_Mode1);
                            break;
                        case 2:
                            result = setModePattern(CommandProtocol.Set_Mode2);
                            break;
                        case 3:
                            result = setModePattern(CommandProtocol.Set_Mode3);
                            break;
                        case 4:
                            result = setModePattern(CommandProtocol.Set_Mode4);
                            break;
                        case 5:
                            result = setModePattern(CommandProtocol.Set_Mode5);
                            break;
                        case 6:
                            result = setModePattern(CommandProtocol.Set_Mode6);
                            break;
                        case 7:
                            result = setModePattern(CommandProtocol.Set_Mode7);
                            break;
                        case 8:
                            result = setModePattern(CommandProtocol.Set_Mode8);
                            break;
                        case 9:
                            result = setModePattern(CommandProtocol.Set_Mode9);
                            break;
                        case 10:
                            result = setModePattern(CommandProtocol.Set_Mode10);
                            break;
                        case 11:
                            result = setModePattern(CommandProtocol.Set_Mode11);
                            break;
                        case 12:
                            result = setModePattern(CommandProtocol.Set_Mode12);
                            break;
                        case 13:
                            result = setModePattern(CommandProtocol.Set_Mode13);
                            break;
                        case 14:
                            result = setModePattern(CommandProtocol.Set_Mode14);
                            break;
                        case 15:
                            result = setModePattern(CommandProtocol.Set_Mode15);
                            break;
                        default:
                            result = setModePattern(CommandProtocol.Set_Mode0);
                            break;

                    }
                }
            
                busyStatus = false;
                return result;
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error setting mode " + exp.Message);
            }
        }


        public string get_FWVersion()
        {
            try
            {
                waitForNotBusy();

                busyStatus = true;
                // Example: a reply of {3, 0x25} yields "3__2v5", because 0x25 >> 4 is 2 and 0x25 &
                // 0x0F is 5.
                byte[] fwInformationArray = m_con.ExecuteCommand((byte)CommandProtocol.Get_FWVersion, null, 2);
                byte partOne = fwInformationArray[1];
                byte partTwo = fwInformationArray[1];
                partOne >>= 4;
                partTwo &= 0x0F;
                busyStatus = false;
                return (fwInformationArray[0].ToString(CultureInfo.InvariantCulture) + "__" + partOne.ToString(CultureInfo.InvariantCulture) + "v" + partTwo.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error getting FW version " + exp.Message);
            }
        }

        public byte[] get_EEPROMData( EEPROMAddress _address, int _size)
        {
            try
            {
                waitForNotBusy();

                busyStatus = true;
                // The loop keeps sending the request until the sensor echoes the command code as
                // its one-byte reply. Any other reply repeats the request, and a timeout throws
                // out of the loop.
                byte[] addressAck = new byte[1];
                while (addressAck[0] != (byte)CommandProtocol.Get_EEPROMData)
                {
                    addressAck = m_con.ExecuteCommand((byte)CommandProtocol.Get_EEPROMData, null, 1);
                }

                // The header is high byte, low byte, then length minus one, sent without a command
                // byte. Example: 16 bytes from 0x0100 sends {0x01, 0x00, 15} and waits for 16
                // bytes. The byte cast keeps only the low 8 bits, so the length fits 1 to 256.
                byte[] result = m_con.ExecuteCommand(0x00, new byte[] { _address.HighByte, _address.LowByte, (byte)(_size - 1) }, _size);
                busyStatus = false;

 
                return result;
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error getting EEPROM " + exp.Message);
            }
        }

        public void set_EEPROMData(EEPROMAddress _address, byte[] _data)
        {
            try
            {
            waitForNotBusy();

            busyStatus = true;
            // Same echo handshake as get_EEPROMData, using the Set_EEPROMData code.
            byte[] addressAck = new byte[1];
            while (addressAck[0] != (byte)CommandProtocol.Set_EEPROMData)
            {
                addressAck = m_con.ExecuteCommand((byte)CommandProtocol.Set_EEPROMData, null, 1);
            }

            // The header expects no reply. The data write then waits for one byte, which is read
            // and dropped, so the call returns only after the sensor answers.
            m_con.ExecuteCommand(0x00, new byte[] { _address.HighByte, _address.LowByte, (byte)(_data.Length - 1) }, 0);
            m_con.ExecuteCommand(0x00, _data, 1);
            busyStatus = false;
            }
            catch (Exception exp)
            {
                busyStatus = false;
                throw new Exception("Error setting EEPROM " + exp.Message);
            }

        }
    }
}
