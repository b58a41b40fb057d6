using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

namespace LaserSensorCore.Sensor
{
    /// <summary>
    /// Provides utilities for reading in the sensor XML configuration file
    /// </summary>
    public class XMLConfigurations
    {
        private List<string> m_sensorList;
        private List<EEPROMPar> m_eepromPars;
        private bool m_signalRead; //Has signal information stored
        private int m_dataBytes; //How many bytes per image read
        private double m_pixelSize; //The pixel size (UM)
        private int m_pixelRange; //How many pixels are avaialbe from 0
        /// <summary>
        /// Stays at 115200 whenever the file has no BAUD_RATE element.
        /// </summary>
        private int m_baudRate = 115200; //What is the default baud rate of the system
        private Signal m_signal; //The signal of the current mode (assumed to
        //be mode 0)
        private bool m_ethEnabled; //Is ethernet port ready
        private bool m_eepromRW; //Can we read/write to the eeprom
        private EEPROMAddress m_lowAddress; //Low EEPROM Customization Address
        private EEPROMAddress m_highAddress; //High EEPROM Customization Address
        private List<Mode> m_modes; //List of modes
        private XmlTextReader m_reader; //XML Reader
        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="_xmlFile">The XML configuration file to read</param>
        public XMLConfigurations(string _xmlFile)
        {
            // Everything is parsed inside this try, so the first bad value or missing attribute,
            // or a file that cannot be opened, ends the read there with an exception that names
            // the file. The reader is closed either way.
            try{
                m_reader = new XmlTextReader(_xmlFile);
                m_reader.MoveToContent(); //Opens the file, up to the root element
                m_modes = new List<Mode>();
                m_sensorList = new List<string>();
                m_eepromPars = new List<EEPROMPar>();
                //Loop through the physical contents of the XML file
                while (m_reader.Read())
                {
                    //Determine if we are dealing with an "Element"
                    if (m_reader.NodeType == XmlNodeType.Element)
                    {
                        // Switch between all of the elements which we recognize
                        switch (m_reader.Name)
                        {
                            case "SENSOR_LIST":
                                // Read() moves from the element to its text node, and that node's
                                // Value is the element's content. An empty element such as
                                // <DATA_BYTES/> has no text node, so the next node's value is read
                                // instead, and a numeric parse of it throws.
                                m_reader.Read(); //Go to the value
                                // Each SENSOR_LIST element adds one name, in file order, and
                                // duplicates are kept.
                                m_sensorList.Add(m_reader.Value);
                                break;
                            case "SIGNAL_READ":
                                m_reader.Read();
                                // The match is exact and case-sensitive. Any other text, including
                                // "enable", turns the flag off.
                                if (m_reader.Value == "Enable")
                                {
                                    m_signalRead = true;
                                }
                                else
                                {
                                    m_signalRead = false;
                                }
                                break;
                            case "ETH_ACTIVE":
                                m_reader.Read();
                                if (m_reader.Value == "Enable")
                                {
                                    m_ethEnabled = true;
                                }
                                else
                                {
                                    m_ethEnabled = false;
                                }
                                break;
                            case "DATA_BYTES":
                                m_reader.Read();
                                // Int32.Parse uses the current culture, while SPIX_SIZE below is
                                // parsed with the invariant culture.
                                m_dataBytes = Int32.Parse(m_reader.Value);
                                break;
                            case "SIGNAL":
                                // Only one signal is held, so a later SIGNAL element replaces an
                                // earlier one. A missing attribute gives null to Int32.Parse,
                                // which throws and ends the read.
                                m_signal = new Signal( //Add a signal to the list
                                Int32.Parse(m_reader.GetAttribute("Bytes")),
                                Int32.Parse(m_reader.GetAttribute("FirstActivePix")),
                                Int32.Parse(m_reader.GetAttribute("NumActivePix")));
                                break;
                            case "MODE":
                                // Modes are appended in file order. The Number attribute is stored
                                // as written and is not checked against the list position.
                                m_modes.Add(new Mode( //Add a mode to the list
                                m_reader.GetAttribute("ShortName"),
                                m_reader.GetAttribute("LongName"),
                                Int32.Parse(m_reader.GetAttribute("Number"))));
                                break;
                            case "SPIX_SIZE":
                                m_reader.Read();
                                // The invariant culture makes "0.5" parse the same way on machines
                                // whose locale uses a comma as the decimal separator.
                                m_pixelSize = Double.Parse(m_reader.Value, 
                                    CultureInfo.InvariantCulture);
                                break;
                            case "SPIX_RANGE":
                                m_reader.Read();
                                m_pixelRange = Int32.Parse(m_reader.Value);
                                break;
                            case "BAUD_RATE":
                                m_reader.Read();
                                // This overrides the 115200 default, and a later BAUD_RATE element
                                // overrides an earlier one.
                                m_baudRate = Int32.Parse(m_reader.Value);
                                break;
                            case "EEPROM_RW":
                                m_reader.Read();
                                if (m_reader.Value == "Enable")
                                {
                                    m_eepromRW = true;
                                }
                                else
                                {
                                    m_eepromRW = false;
                                }
                                break;
                            case "EEPROM_PARAM":
                                // Every EEPROM_PARAM is kept, including repeated names.
                                m_eepromPars.Add(new EEPROMPar(
                                    m_reader.GetAttribute("Name"),
                                    new EEPROMAddress(m_reader.GetAttribute("Address")),
                                    Int32.Parse(m_reader.GetAttribute("Size"))));
                                break;
                            case "EEPROM_USER":
                                // Both ends of the user range come from the one EEPROM_USER
                                // element, so they are replaced together.
                                m_lowAddress = new EEPROMAddress(
                                    m_reader.GetAttribute("StartAddress"));
                                m_highAddress = new EEPROMAddress(
                                    m_reader.GetAttribute("EndAddress"));
                                break;
                        }
                    }
                }
            } catch (Exception exp)
            {
                throw new Exception("Error reading " + _xmlFile + " " + exp.Message);
            }
            finally
            {
                if (m_reader != null)
                {
                    m_reader.Close();
                }
            }
        }

        //PUBLIC MEMBERS
        /// <summary>
        /// Sensors Available
        /// </summary>
        public List<string> SENSOR_LIST { get { return m_sensorList; } }

        /// <summary>
        /// EEPROM Parameters available
        /// </summary>
        public List<EEPROMPar> EEPROM_PARS { get { return m_eepromPars; } }

        /// <summary>
        /// Is signal information contained for the configuration?
        /// </summary>
        public bool SIGNAL_READ { get { return m_signalRead; } }

        /// <summary>
        /// How many bytes per image read
        /// </summary>
        public int DATA_BYTES { get { return m_dataBytes; } }

        /// <summary>
        /// The soft pixel size of the current configuration (microns)
        /// </summary>
        public double SPIX_SIZE { get { return m_pixelSize; } }

        /// <summary>
        /// The soft pixel range maxiumum of the sensor
        /// </summary>
        public int SPIX_RANGE { get { return m_pixelRange; } }

        /// <summary>
        /// The baud rate
        /// </summary>
        public int BAUD_RATE { set { m_baudRate = value; } get { return m_baudRate; } }

        /// <summary>
        /// The current signal information
        /// </summary>
        public Signal SIGNAL { get { return m_signal; } }

        /// <summary>
        /// Is the Ethernet port enabled
        /// </summary>
        public bool ETH_ENABLED { set { m_ethEnabled = value; } get { return m_ethEnabled; } }

        /// <summary>
        /// Is Read Write EEPROM enabled
        /// </summary>
        public bool EEPROM_RW { set { m_eepromRW = value; } get { return m_eepromRW; } }

        /// <summary>
        /// The address of the lowest User Customization Parameter Address
        /// </summary>
        public EEPROMAddress USER_LOW { set { m_lowAddress = value; } get { return m_lowAddress; } }

        /// <summary>
        /// The address of the highest User Customization Parameter Address
        /// </summary>
        public EEPROMAddress USER_HIGH { set { m_highAddress = value; } get { return m_highAddress; } }

        /// <summary>
        /// Returns a string of all the mode short names
        /// </summary>
        public String MODE_LIST_string
        {
            get
            {
                // Short names are joined by three spaces, with none after the last. For example,
                // modes "A", "B" and "C" give "A   B   C". With no modes, the string is empty.
                string str = "";
                //This covers if there is only one item
                if (m_modes.Count == 1)
                {
                    str += m_modes[0].ShortName;
                }
                else if (m_modes.Count > 1) //this covers multiple items
                {
                    //This covers the first  set of items
                    for (int i = 0; i < (this.m_modes.Count-1); i++)
                    {
                        str = str + m_modes[i].ShortName + "   ";
                    }
                //This covers the last item
                str += m_modes[this.m_modes.Count - 1].ShortName;
                }
                return str;
            }
        }

        /// <summary>
        /// Returns a string of all the sensor names
        /// </summary>
        public String SENSOR_LIST_string
        {
            get
            {
                // Uses the same three-space join as MODE_LIST_string. For example, "S1" and "S2"
                // give "S1   S2", and no sensors give an empty string.
                string str = "";
                //This covers if there is only one item
                if (m_sensorList.Count == 1)
                {
                    str += m_sensorList[0];
                }
                else if (m_sensorList.Count > 1) //this covers multiple items
                {
                    //This covers the first  set of items
                    for (int i = 0; i < (this.m_sensorList.Count - 1); i++)
                    {
                        str = str + m_sensorList[i] + "   ";
                    }
                    //This covers the last item
                    str += m_sensorList[this.m_sensorList.Count - 1];
                }
                return str;
            }
        }

        /// <summary>
        /// Returns a list of the modes
        /// </summary>
        public List<Mode> Modes { get { return m_modes; } }

        /// <summary>
        /// Returns a string of EEPROM PARS, replaces _ with __ so it can be displayed in a combox.
        /// </summary>
        public String EEPROM_PAR_string
        {
            get
            {
                try
                {
                    // With no parameters, the last-item index is -1. The exception from that is
                    // caught below, so an empty list returns null rather than "".
                    string str = "";
                    //This covers if there is only one item
                    if (m_eepromPars.Count == 1)
                    {
                        str += m_eepromPars[0].Name;
                    }
                    else //this covers multiple items
                    {
                        //This covers the first  set of items
                        for (int i = 0; i < (this.m_eepromPars.Count - 1); i++)
                        {
                            str = str + m_eepromPars[i].Name + "   ";
                        }
                        //This covers the last item
                        str += m_eepromPars[this.m_eepromPars.Count - 1].Name;
                    }
                    // Replace _ with __ so that it displays in combo box.
                    string outputString = "";

                    // Each underscore is doubled. For example, "GAIN_X   OFFSET" becomes "GAIN__X
                    // OFFSET". The three-space separators are unaffected.
                    foreach (char p in str)
                    {
                        if (p == '_')
                        {
                            outputString = outputString + "__";
                        }
                        else
                        {
                            outputString = outputString + p;
                        }
                    }

                    return outputString;
                }
                catch (Exception)
                {
                    // Callers get null rather than an exception, so they must check for it before
                    // display.
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the current SIGNAL information string
        /// </summary>
        public String SIGNAL_string_short
        {
            get
            {
                // Throws if no SIGNAL element was read, because m_signal is still null.
                return
                    "Bytes: " + m_signal.Bytes +
                    "   First Active Pixel: " + m_signal.FirstActivePix +
                    "   Active Pixels: " + m_signal.NumActivePix;
            }
        }
        /// <summary>
        /// This differs from SIGNAL_string_short only in the wording of the last label. It also
        /// needs a SIGNAL element to have been read.
        /// </summary>
        public String SIGNAL_string
        {
            get
            {
                return
                    "Bytes: " + m_signal.Bytes +
                    "   First Active Pixel: " + m_signal.FirstActivePix +
                    "   Number of Active Pixels: " + m_signal.NumActivePix;
            }
        }
    }
}
