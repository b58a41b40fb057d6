/*
 * Loads and saves application settings in one flat XML file. These cover the default IP and COM
 * port, timer values, enabled and default units, the default XML file, mode, offset, sampling rate
 * and stream time. The constructor stores the path and reads the file at once, so any field the
 * file lacks keeps its initial value. readXML matches every element by name with no check of
 * nesting or order. writeXML rewrites the whole file under an APPLICATION root, using the element
 * names and formats that readXML expects, and both methods swallow exceptions.
 */
using System;
using System.Text;
using System.Xml;
using LaserSensorCore.Sensor;
using System.Globalization;

namespace MicroStudio.WindowSettings
{
    class XMLAppConf
    {
        private string m_defaultIP;
        private string m_defaultCom;
        private int m_mainTimerValue;
        private int m_profileTimerValue;
        private bool m_pxActive;
        private bool m_mmActive;
        private bool m_inActive;
        private Units m_defaultUnit;
        private int m_defaultMode;
        /// <summary>
        /// These initializers apply when the file has no matching element: Default.xml, offset "0"
        /// and stream time 10; the other fields start at zero, null or false.
        /// </summary>
        private string m_defaultXML = "Default.xml";
        private int m_samplingRate;
        private string m_offsetX = "0";
        private int m_streamTime = 10;

        private string m_xmlFile;
        private XmlTextReader m_reader;
        private XmlTextWriter m_writer;

        #region Set/Get
        public string DefaultIP{
            get { return m_defaultIP; }
            set { m_defaultIP = value; }
        }
        public string DefaultCom
        {
            get { return m_defaultCom; }
            set { m_defaultCom = value; }
        }
        /// <summary>
        /// MainTimerValue and ProfileTimerValue have no setter, so only readXML changes them, and
        /// writeXML saves whatever was loaded.
        /// </summary>
        public int MainTimerValue{
            get { return m_mainTimerValue; }
        }
        public int ProfileTimerValue
        {
            get { return m_profileTimerValue; }
        }
        public bool PX_ACTIVE
        {
            get { return m_pxActive; }
            set { m_pxActive = value; }
        }
        public bool MM_ACTIVE
        {
            get { return m_mmActive; }
            set { m_mmActive = value; }
        }
        public bool IN_ACTIVE
        {
            get { return m_inActive; }
            set { m_inActive = value; }
        }
        public Units DefaultUnit
        {
            get { return m_defaultUnit; }
            set { m_defaultUnit = value; }
        }
        public int DefaultMode
        {
            get { return m_defaultMode; }
            set { m_defaultMode = value; }
        }
        public string DefaultXML
        {
            // The getter adds the XML folder prefix, but the setter and writeXML use the bare
            // name, so assigning the getter's result "XML\\Default.xml" makes the next get return
            // "XML\\XML\\Default.xml".
            get { return "XML\\"+m_defaultXML; }
            set { m_defaultXML = value; }
        }
        public string OffsetX
        {
            get { return m_offsetX; }
            set { m_offsetX = value; }
        }
        public int SamplingRate
        {
            get { return m_samplingRate; }
            set { m_samplingRate = value; }
        }
        public int StreamTime
        {
            get { return m_streamTime; }
            set { m_streamTime = value; }
        }
        
        #endregion
        //CONSTRUCTOR
        public XMLAppConf(string _file)
        {
            // Reading happens here, so a missing or unreadable file leaves every setting at its
            // initial value and no exception reaches the caller.
            this.m_xmlFile = _file;
            this.readXML();
        }
        
        // F: Read XML conf file of application
        public void readXML()
        {
            try
            {
                this.m_reader = new XmlTextReader(this.m_xmlFile);
                // A null resolver stops the reader from fetching external resources such as a
                // referenced DTD.
                this.m_reader.XmlResolver = null;

                // Only element nodes are acted on, so end tags and the newline text that writeXML
                // puts between elements pass through unused; a name that appears twice is read
                // twice, and the later value wins.
                while(m_reader.Read())
                {
                    if (m_reader.NodeType == XmlNodeType.Element)
                    {
                        switch (this.m_reader.Name)
                        {
                            case "DEFAULT_IP":
                                // This reads the element's text, and an empty element gives "".
                                this.m_defaultIP = this.m_reader.ReadString();
                                break;
                            case "DEFAULT_COM":
                                this.m_defaultCom = this.m_reader.ReadString();
                                break;
                            case "MAIN_TIMER":
                                // Read steps onto the child text node so Value holds the element's
                                // text; every element below except UNITS reads this way.
                                m_reader.Read();
                                // Int32.Parse throws on bad text. The outer catch then stops
                                // reading and closes the reader, so later elements keep their
                                // defaults.
                                this.m_mainTimerValue = Int32.Parse(m_reader.Value);
                                break;
                            case "PROFILE_TIMER":
                                m_reader.Read();
                                this.m_profileTimerValue = Int32.Parse(m_reader.Value);
                                break;
                            case "UNITS":
                                // An attribute counts only when it is exactly "Enable", and a
                                // missing attribute gives null and counts as disabled;
                                // Milimeter="Enable" alone turns on millimetres only.
                                if (this.m_reader.GetAttribute("Pixel") == "Enable")
                                    this.m_pxActive = true;
                                else
                                    this.m_pxActive = false;

                                if (this.m_reader.GetAttribute("Milimeter") == "Enable")
                                    this.m_mmActive = true;
                                else
                                    this.m_mmActive = false;

                                if (this.m_reader.GetAttribute("Inch") == "Enable")
                                    this.m_inActive = true;
                                else
                                    this.m_inActive = false;

                                // When all three come out disabled, pixels are forced on, so at
                                // least one flag is true after any UNITS element.
                                if (!this.m_pxActive && !this.m_mmActive && !this.m_inActive)
                                    this.m_pxActive = true;

                                break;
                            case "DEFAULT_XML":
                                m_reader.Read();
                                this.m_defaultXML = this.m_reader.Value;
                                break;
                            case "DEFAULT_MODE":
                                m_reader.Read();
                                this.m_defaultMode = Int32.Parse(m_reader.Value);
                                break;
                            case "OFFSET_X":
                                m_reader.Read();
                                this.m_offsetX = this.m_reader.Value;
                                break;
                            case "SAMPLING_RATE":
                                m_reader.Read();
                                this.m_samplingRate = Int32.Parse(this.m_reader.Value);
                                break;
                            case "DEFAULT_UNIT":
                                m_reader.Read();
                                // Matching is exact and case-sensitive; any other text leaves the
                                // default unit unchanged.
                                if (m_reader.Value == "Inch")
                                    m_defaultUnit = Units.Inches;
                                else if(m_reader.Value == "Milimeter")
                                    m_defaultUnit = Units.Milimeters;
                                else if(m_reader.Value == "Pixel")
                                    m_defaultUnit = Units.Pixels;
                                break;

                            case "STREAM_TIME":
                                m_reader.Read();
                                this.m_streamTime = Int32.Parse(m_reader.Value);
                                break;
                            default:
                                break;
                        }
                    }
                }
                
                // The reader is closed here on success and in the catch on failure, so the file is
                // released either way.
                this.m_reader.Close();
            }
            catch (Exception)
            {
                if (this.m_reader != null)
                {
                    this.m_reader.Close();
                }
            }
        }

        public void writeXML()
        {
            // Any failure, such as an unwritable path, is caught and ignored, so callers get no
            // signal that saving failed.
            try
            {
                // Creating the writer replaces any existing file, so every setting is rewritten on
                // each call.
                this.m_writer = new XmlTextWriter(this.m_xmlFile, Encoding.UTF8);
                this.m_writer.WriteStartDocument();
                this.m_writer.WriteStartElement("APPLICATION");
                // These newline strings are text inside APPLICATION that put each setting on its
                // own line; readXML skips them because they are not elements.
                this.m_writer.WriteString(Environment.NewLine);
                {
                    //DEFAULT IP
                    this.m_writer.WriteStartElement("DEFAULT_IP");
                    // A null string writes an empty element, which reads back as "".
                    this.m_writer.WriteString(this.m_defaultIP);
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //DEFAULT COM_PORT
                    this.m_writer.WriteStartElement("DEFAULT_COM");
                    this.m_writer.WriteString(this.m_defaultCom);
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //MAIN TIMER
                    this.m_writer.WriteStartElement("MAIN_TIMER");
                    // The timers use the invariant culture, while DEFAULT_MODE, SAMPLING_RATE and
                    // STREAM_TIME use ToString() with the current culture.
                    this.m_writer.WriteString(m_mainTimerValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //PROFILE TIMER
                    this.m_writer.WriteStartElement("PROFILE_TIMER");
                    this.m_writer.WriteString(m_profileTimerValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //UNITS
                    this.m_writer.WriteStartElement("UNITS");

                    // Units are saved as three attributes on an empty UNITS element, each "Enable"
                    // or "Disable", which is the form readXML tests with GetAttribute.
                    this.m_writer.WriteStartAttribute("Pixel");
                    if(m_pxActive)
                        this.m_writer.WriteString("Enable");
                    else
                        this.m_writer.WriteString("Disable");
                    this.m_writer.WriteEndAttribute();

                    this.m_writer.WriteStartAttribute("Milimeter");
                    if (this.m_mmActive)
                        this.m_writer.WriteString("Enable");
                    else
                        this.m_writer.WriteString("Disable");
                    this.m_writer.WriteEndAttribute();

                    this.m_writer.WriteStartAttribute("Inch");
                    if (this.m_inActive)
                        this.m_writer.WriteString("Enable");
                    else
                        this.m_writer.WriteString("Disable");
                    this.m_writer.WriteEndAttribute();

                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //DEFAULT XML
                    this.m_writer.WriteStartElement("DEFAULT_XML");
                    this.m_writer.WriteString(this.m_defaultXML);
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //DEFAULT MODE 
                    this.m_writer.WriteStartElement("DEFAULT_MODE");
                    this.m_writer.WriteString(this.m_defaultMode.ToString());
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //OFFSET X
                    this.m_writer.WriteStartElement("OFFSET_X");
                    this.m_writer.WriteString(this.m_offsetX);
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //SAMPLING RATE
                    this.m_writer.WriteStartElement("SAMPLING_RATE");
                    this.m_writer.WriteString(this.m_samplingRate.ToString());
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //DEFAULT UNIT
                    this.m_writer.WriteStartElement("DEFAULT_UNIT");
                    // These are the same strings readXML compares; a unit other than these three
                    // leaves DEFAULT_UNIT empty, and reading that back changes nothing.
                    if (this.m_defaultUnit == Units.Milimeters)
                        this.m_writer.WriteString("Milimeter");
                    else if (this.m_defaultUnit == Units.Inches)
                        this.m_writer.WriteString("Inch");
                    else if (this.m_defaultUnit == Units.Pixels)
                        this.m_writer.WriteString("Pixel");
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);

                    //STREAM TIME
                    this.m_writer.WriteStartElement("STREAM_TIME");
                    this.m_writer.WriteString(this.m_streamTime.ToString());
                    this.m_writer.WriteEndElement();
                    this.m_writer.WriteString(Environment.NewLine);
                }
                // Closing the root element and then the writer flushes the finished document to
                // the file.
                this.m_writer.WriteEndElement();
                this.m_writer.Close();
            }
            catch (Exception)
            {
                
            }
        }
    }
}
