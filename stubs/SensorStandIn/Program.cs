// Starts the sensor stand-in (see SimulatedSensor.cs).
// Usage: SensorStandIn [port] [sensor XML]; by default port 1024 and MicroStudio/XML/Default.xml.
using System;
using System.Threading;
using LaserSensorCore.Sensor;

namespace SensorStandIn
{
    class Program
    {
        static int Main(string[] _args)
        {
            int port = 1024;
            string xmlFile = "MicroStudio/XML/Default.xml";
            if (_args.Length > 0)
            {
                port = Int32.Parse(_args[0]);
            }
            if (_args.Length > 1)
            {
                xmlFile = _args[1];
            }

            XMLConfigurations xmlConf = new XMLConfigurations(xmlFile);
            if (xmlConf.SIGNAL == null)
            {
                Console.Error.WriteLine("No SIGNAL read from " + xmlFile);
                return 1;
            }

            SimulatedSensor sensor = new SimulatedSensor(xmlConf);
            port = sensor.Start(port);
            Console.WriteLine("Sensor stand-in on 127.0.0.1:" + port + " with " + xmlFile);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
