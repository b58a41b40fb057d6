// Example of LaserSensorCore: connects to a sensor as MicroStudio does, then prints its firmware
// version, a few readings, a summary of a profile and the EEPROM parameters.
// Usage: SensorExample <IP address | serial port path> [sensor XML]
using System;
using System.Net;
using LaserSensorCore.Connections;
using LaserSensorCore.Sensor;

namespace SensorExample
{
    class Program
    {
        private const int PORT = 1024;

        static int Main(string[] _args)
        {
            if (_args.Length < 1)
            {
                Console.Error.WriteLine("Usage: SensorExample <IP address | serial port path> [sensor XML]");
                return 2;
            }
            string xmlFile = "MicroStudio/XML/Default.xml";
            if (_args.Length > 1)
            {
                xmlFile = _args[1];
            }
            XMLConfigurations xmlConf = new XMLConfigurations(xmlFile);

            ConnectionData conData;
            IPAddress address;
            if (IPAddress.TryParse(_args[0], out address))
            {
                conData = new ConnectionData(ConnectionType.Type_LAN, address, PORT);
            }
            else
            {
                conData = new ConnectionData(ConnectionType.Type_SERIAL, _args[0], xmlConf.BAUD_RATE);
            }

            SensorClass sensor = new SensorClass(conData);
            bool connected;
            try
            {
                connected = sensor.Connect(xmlConf.SIGNAL_READ);
            }
            catch (Exception)
            {
                // With SIGNAL_READ, Connect throws when the sensor does not answer the unlock.
                connected = false;
            }
            if (!connected)
            {
                Console.Error.WriteLine("No connection to " + _args[0]);
                return 1;
            }
            sensor.SignalLength = xmlConf.SIGNAL.Bytes;
            sensor.DataLength = xmlConf.DATA_BYTES;

            Console.WriteLine("Firmware version: " + sensor.get_FWVersion());

            Mode mode = xmlConf.Modes[xmlConf.Modes.Count - 1];
            Console.WriteLine("Mode " + mode.ModeNumber + " (" + mode.LongName + "): " + sensor.set_Mode(mode.ModeNumber));

            for (int i = 0; i < 5; i++)
            {
                SensorDataFormat data = sensor.get_1Data();
                double mm = data.MeasuredValueX / 1000.0 * xmlConf.SPIX_SIZE;
                Console.WriteLine("X: " + data.MeasuredValueX + " px, " + mm.ToString("0.000") + " mm, mode " + data.Mode + ", visible " + data.ObjectVisibleX);
            }

            // The active part of the CCD profile: its intensity range and its darkest pixel.
            byte[] profile = sensor.get_CCDProfileX();
            Signal signal = xmlConf.SIGNAL;
            int darkest = signal.FirstActivePix;
            int brightest = signal.FirstActivePix;
            for (int i = signal.FirstActivePix; i < signal.FirstActivePix + signal.NumActivePix; i++)
            {
                if (profile[i] < profile[darkest])
                {
                    darkest = i;
                }
                if (profile[i] > profile[brightest])
                {
                    brightest = i;
                }
            }
            Console.WriteLine("Profile: " + profile.Length + " bytes, " + signal.NumActivePix + " active pixels, intensity " + profile[darkest] + " to " + profile[brightest] + ", darkest at pixel " + (darkest - signal.FirstActivePix));

            // Shown as EEPanel shows them: one byte, two bytes high first, or four as an address.
            foreach (EEPROMPar par in xmlConf.EEPROM_PARS)
            {
                byte[] value = sensor.get_EEPROMData(par.Address, par.Size);
                string text = String.Join(".", value);
                if (value.Length == 2)
                {
                    text = (value[0] * 256 + value[1]).ToString();
                }
                Console.WriteLine("EEPROM " + par.Name + " at " + par.Address + ": " + text);
            }

            sensor.Disconnect();
            return 0;
        }
    }
}
