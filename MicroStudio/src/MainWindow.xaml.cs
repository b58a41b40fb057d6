/*
 * Drives the window of a laser distance sensor tool. It connects a SensorClass over serial or
 * Ethernet, applies a sensor XML configuration and an application settings file, and shows live
 * readings, profiles, EEPROM values and recorded streams. Sensor events and System.Timers ticks
 * arrive off the UI thread and pass through Dispatcher.Invoke before any control is touched.
 * Positions are held in whole sensor pixels, with m_offsetX added to each reading, and are
 * converted to millimetres or inches only for display and parsing. A stream runs a
 * BackgroundWorker that fills m_streamValuesX while two timers copy values into an Excel sheet and
 * redraw the stream graph; the stop handler waits on m_processingDone before the final redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using LaserSensorCore.Sensor;
using Excel = Microsoft.Office.Interop.Excel; // excel
using LaserSensorCore.Components;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;
using LaserSensorCore.Connections;
using System.IO.Ports;
using System.ComponentModel;
using System.IO;
using MicroStudio.WindowSettings;
using Timer = System.Timers.Timer;

namespace MicroStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //****************** VARIABLES *****************

        // ** IT
        private const int PORT = 1024;
        /// <summary>
        /// Count of oldest history readings that btnLimitsStart_Click skips when it measures the
        /// span of m_values for auto limits.
        /// </summary>
        private const int IGNORED_VALUES = 5;

        /// <summary>
        /// Stream refresh periods in milliseconds: 20 when no Excel sheet is filled, 100 once
        /// createExcel opens one, and 300 for the statistics and graph timer. These are timer
        /// intervals, not sample rates.
        /// </summary>
        private static int TIMER_STREAM_INTERVAL_NOEXCEL = 20;
        private static int TIMER_STREAM_INTERVAL_EXCEL = 100;
        private static int TIMER_STREAM_INTERVAL_GRAPH = 300;
        /// <summary>
        /// At or above this many stored stream values, the periodic graph redraw is skipped and
        /// lblStreamTooLarge is shown instead; the stop handler still draws the full set once.
        /// </summary>
        private static int STREAM_VALUES_SIZE = 15000;
        /// <summary>
        /// Highest stream sample rate accepted, in samples per second. Requested rates divide it,
        /// so only rates of the form SAMPLE_RATE / n are actually used.
        /// </summary>
        private static int SAMPLE_RATE = 2500;

        // ** Sensor Objects
        private SensorClass m_sensor;
        /// <summary>
        /// Connection settings handed to SensorClass by connectionDefaults; the serial or Ethernet
        /// connect handler sets it just before that call.
        /// </summary>
        private ConnectionData m_conData;

        // ** Class Objects
        private WindowSettings.MeasuredValues m_values;
        /// <summary>
        /// Sensor description loaded from the chosen XML file. It supplies pixel size, range, the
        /// active pixel window, record length and the feature flags used throughout.
        /// </summary>
        private LaserSensorCore.Sensor.XMLConfigurations m_xmlConf;
        /// <summary>
        /// Application settings read from settings.xml and written back with writeXML after each
        /// change of unit, offset, mode, port, IP, stream time or rate.
        /// </summary>
        private WindowSettings.XMLAppConf m_xmlAppConf;

        // ** Other
        private bool m_connectedStatus = false;
        /// <summary>
        /// Last reading received, already including the offset.
        /// </summary>
        private SensorDataFormat m_actualData;
        /// <summary>
        /// Unit for every displayed and typed value; values held in code stay in pixels.
        /// </summary>
        private LaserSensorCore.Sensor.Units m_activeUnit = Units.Milimeters;

        /// <summary>
        /// Running extremes of readings with the offset applied. The sentinels let the first
        /// reading set both; resetMinMax or a click on either label restores them.
        /// </summary>
        private int MinX = int.MaxValue;
        private int MaxX = int.MinValue;

        /// <summary>
        /// Application settings file, opened relative to the working directory.
        /// </summary>
        private string m_defaultAppXmlFile = "settings.xml";

        // ** Limits
        private Timer m_TimerAnimation = new Timer();
        /// <summary>
        /// True while auto limits are on; toggled by btnLimitsStart_Click.
        /// </summary>
        private bool m_activeLimits = false;
        /// <summary>
        /// Live limits in pixels. Readings are compared with them for colouring, and they are shown
        /// in the limit text boxes. The wide defaults flag nothing until a tab change or a limit
        /// action sets them.
        /// </summary>
        private int m_lowLimit = int.MinValue;
        private int m_highLimit = int.MaxValue;
        /// <summary>
        /// Text colours for the limit boxes: red for a rejected or unparsable pair, white for an
        /// accepted one.
        /// </summary>
        private Brush m_limitsErrorBrush = new SolidColorBrush(Colors.Red);
        private Brush m_limitsNoErrorBrush = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Per-step rise of the low graph limit and per-step fall of the high limit, in pixels, for
        /// the 101-step animation started by btnLimitsStart_Click; m_animation_i counts the steps.
        /// </summary>
        private double m_animation_min;
        private double m_animation_max;
        private int m_animation_i;
        /// <summary>
        /// Zoom step in pixels for the zoom buttons. setDefaultValuesFromSensorXml replaces the
        /// starting value with 10 / SPIX_SIZE.
        /// </summary>
        private double m_defaultOffsetJump = 22.857142857142858;
        /// <summary>
        /// One EEPROM editor per parameter of the current sensor XML, kept so the old set can be
        /// taken off gridEEPROM when another XML is applied.
        /// </summary>
        private List<LaserSensorCore.Components.EEPanel> m_ePanels;

        // ** USB
        private int m_offsetX = 0;

        /// <summary>
        /// Set when the limit animation starts and cleared when it reaches its last step; animation
        /// ticks only move the graph limits while it is set.
        /// </summary>
        private bool m_timerAnimationRunning = false;

        // Excel
        private Excel.Application m_excel;
        /// <summary>
        /// Stream Excel objects kept across streams; each stream adds a new sheet to m_workbook
        /// through handleStreamSheets.
        /// </summary>
        private Excel.Workbook m_workbook;
        private Excel.Sheets m_sheets;
        private Excel.Worksheet m_activeSheet;
        private Excel.Range m_range;
        private Excel.ChartObjects m_chartObjects;
        private Excel.ChartObject m_chartObject;
        private Excel.Chart m_chart;

        // Excel - Measure
        private Excel.Application m_excelM;
        private Excel.Workbook m_workbookM;
        private Excel.Sheets m_sheetsM;
        private Excel.Worksheet m_activeSheetM;
        private Excel.Range m_rangeM;
        /// <summary>
        /// Next row for a saved measurement; row 1 holds the headers.
        /// </summary>
        private int m_excelMeasurePosition = 2;

        /// <summary>
        /// False until the first save click opens the measurement workbook.
        /// </summary>
        private bool m_excelMeasureCreated = false;

        // Stream Excel
        private bool m_excelStreamCreated = false;
        /// <summary>
        /// Loop flag for bwStream_DoWork. It is set before the worker starts and cleared by
        /// btnStreamStop_Click.
        /// </summary>
        private bool m_StreamActive = false;
        private BackgroundWorker bwStream;
        /// <summary>
        /// Values collected by the stream worker and read by both refresh timers; a new instance is
        /// made on each start.
        /// </summary>
        private WindowSettings.StreamValues m_streamValuesX = null;
        /// <summary>
        /// Ratio SAMPLE_RATE / requested rate, e.g. 2.5 for 1000. Its integer part picks the rate
        /// actually used.
        /// </summary>
        private double m_streamSamplRate = 1;
        /// <summary>
        /// Sheet row last written by stream_refreshValues; handleStreamSheets resets it to 1.
        /// </summary>
        private int m_streamCounter = 1;
        private Timer m_streamTimer;
        private Timer m_streamTimer_graph;
        /// <summary>
        /// Position of the record from which stream values are kept. Records before it are dropped
        /// once input begins, and m_streamOmmitCount counts toward it.
        /// </summary>
        private int m_streamOmmit = 1;
        private int m_streamOmmitCount = 1;
        /// <summary>
        /// Suffix for the next stream sheet name; it keeps growing across streams in the same
        /// workbook.
        /// </summary>
        private int m_sheetCounter = 1;
        /// <summary>
        /// Set by the stream worker once it has left its loop and discarded the buffered records.
        /// It is volatile because the UI thread spins on it in btnStreamStop_Click.
        /// </summary>
        private volatile bool m_processingDone = false;
        /// <summary>
        /// Turns true at the first nonzero record, so leading zero records are not stored.
        /// </summary>
        private bool m_streamActiveInput = false;
        /// <summary>
        /// Seconds between stored samples (1 / used rate), used for the Time column.
        /// </summary>
        private double m_streamMulConstant;
        /// <summary>
        /// Stored sample count at which the worker ends the stream: used rate times seconds.
        /// </summary>
        private int m_streamTimeMax;

        /// <summary>
        /// Latest decoded stream record, offset included; only the worker writes it.
        /// </summary>
        private int m_xData;
        private int m_yData;

        public MainWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Startup order matters. settings.xml is read first because it names the sensor XML and
        /// gives the default mode that setDefaultValuesFromSensorXml reads. The chooser receives
        /// the loaded configuration before the first file request. The stream timers are created
        /// here but started only by the stream start button, and the rest draws the empty stream
        /// graph frame.
        /// </summary>
        private void windowsMain_Loaded(object sender, RoutedEventArgs e)
        {
            m_values = new WindowSettings.MeasuredValues();
            profileGraph.MaxValue = 256;
            serialConnector.ComPorts = SerialPort.GetPortNames();
            // Paths come back prefixed with the XML folder, as in XML\\name.xml. The chooser click
            // handler strips these four characters before saving the default.
            string[] files = Directory.GetFiles("XML");
            xmlFileChooser.Files = files;
            // Analysis tabs stay disabled until a connection succeeds.
            disableTabs();

            setDefaultValuesFromAppXml();
            m_xmlConf = new LaserSensorCore.Sensor.XMLConfigurations(m_xmlAppConf.DefaultXML);

            setDefaultValuesFromSensorXml();

            // The chooser falls back to the default file when the saved name is not among the
            // listed paths.
            if (files.Contains(m_xmlAppConf.DefaultXML))
            {
                xmlFileChooser.SelectedFile = m_xmlAppConf.DefaultXML;
            }
            else
            {
                xmlFileChooser.SelectedFile = "XML\\Default.xml";

            }
            xmlFileChooser.XMLValues = m_xmlConf;
            xmlFileChooser.requestFileClick();


            // Stream Excel
            bwStream = new BackgroundWorker();
            // The worker runs the stream read loop. It has no completion handler; the stop handler
            // learns that it has finished through m_processingDone.
            bwStream.DoWork +=new DoWorkEventHandler(bwStream_DoWork);

            m_streamTimer = new Timer();
            m_streamTimer.Interval = TIMER_STREAM_INTERVAL_NOEXCEL;
            // Elapsed fires on a thread-pool thread, so each handler stops its timer, does its
            // work and restarts it, which keeps ticks from overlapping.
            m_streamTimer.Elapsed +=new System.Timers.ElapsedEventHandler(m_streamTimer_Elapsed);

            m_streamTimer_graph = new Timer();
            m_streamTimer_graph.Interval = TIMER_STREAM_INTERVAL_GRAPH;
            m_streamTimer_graph.Elapsed += new System.Timers.ElapsedEventHandler(m_streamTimer_graph_Elapsed);

            // Draw
            Polyline pRimMain = new Polyline();
            // A white closed outline around the stream area; processStreamValues draws the same
            // frame again after clearing the grid.
            PointCollection pCollectionMain = new PointCollection();

            pRimMain.Stroke = Brushes.White;
            pRimMain.StrokeThickness = 1;

            pCollectionMain.Add(new Point(0, 0));
            pCollectionMain.Add(new Point(gridStreamValues.Width, 0));
            pCollectionMain.Add(new Point(gridStreamValues.Width, gridStreamValues.Height));
            pCollectionMain.Add(new Point(0, gridStreamValues.Height));
            pCollectionMain.Add(new Point(0, 0));


            pRimMain.Points = pCollectionMain;

            gridStreamValues.Children.Add(pRimMain);

            // Gray grid with horizontal lines every 85 units from the top and vertical lines every
            // 250. processStreamValues later replaces these with the 3-by-4 grid from
            // drawGrid_stream.
            for (int i = 0; i < gridStreamValues.Height; i += 85)
            {
                Line l = new Line();
                l.StrokeThickness = 1;
                l.Stroke = Brushes.Gray;
                l.X1 = 0;
                l.X2 = gridStreamValues.Width;
                l.Y1 = i;
                l.Y2 = i;

                gridStreamValues.Children.Add(l);
            }

            for (int i = 0; i < gridStreamValues.Width; i += 250)
            {
                Line l = new Line();
                l.StrokeThickness = 1;
                l.Stroke = Brushes.Gray;
                l.X1 = i;
                l.X2 = i;
                l.Y1 = 0;
                l.Y2 = gridStreamValues.Height;

                gridStreamValues.Children.Add(l);
            }

            // OFFSET_X holds pixels; once the sensor XML gives SPIX_SIZE, the offset box shows it
            // in the saved unit, as after a unit change.
            afterUnitChange();
        }

        //**************** EVENTS ***************

        //**************** CUSTOM EVENTS ***************
        private void m_sensor_OnMeasuredDataRecieve(SensorDataFormat _sensorData)
        {
            // The offset is added on the sensor's thread before marshalling, so min, max, limits
            // and history all see values with the offset applied.
            _sensorData.MeasuredValueX = _sensorData.MeasuredValueX + m_offsetX;

            // Invoke blocks the sensor thread until the UI has handled the reading, so readings
            // are shown one at a time in arrival order.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    m_actualData = _sensorData;

                    if (_sensorData.MeasuredValueX > MaxX)
                    {
                        MaxX = _sensorData.MeasuredValueX;
                    }
                    if (_sensorData.MeasuredValueX < MinX)
                    {
                        MinX = _sensorData.MeasuredValueX;
                    }
                    // Colour choice: not visible gives the not-detected brush; visible gives the
                    // detected brush. The later checks repaint it with the error brush when the
                    // reading is below m_lowLimit or above m_highLimit, so with limits 390..490 a
                    // visible 500 ends with the error brush.
                    if (!_sensorData.ObjectVisibleX)
                    {
                        lblXValue.Foreground = WindowSettings.MicroStudioBrushes.objectNotDetected;
                    }
                    if (_sensorData.ObjectVisibleX)
                    {
                        if ((_sensorData.MeasuredValueX > m_lowLimit) || (_sensorData.MeasuredValueX < m_highLimit))
                        {
                            lblXValue.Foreground = WindowSettings.MicroStudioBrushes.objectDetected;
                        }
                    }
                    if ((_sensorData.ObjectVisibleX) && (_sensorData.MeasuredValueX < m_lowLimit))
                    {
                        lblXValue.Foreground = WindowSettings.MicroStudioBrushes.errorBrush;
                    }
                    if ((_sensorData.ObjectVisibleX) && (_sensorData.MeasuredValueX > m_highLimit))
                    {
                        lblXValue.Foreground = WindowSettings.MicroStudioBrushes.errorBrush;
                    }

                    // Highlights the mode the sensor reports with this reading.
                    modeChooser.setActiveColor((int)_sensorData.Mode);

                    showValue(_sensorData.MeasuredValueX);

                    // The history drives the graph here, and later the auto limits and the zoom
                    // averages.
                    m_values.addValue(_sensorData.MeasuredValueX);
                    graphHistory1.drawValues(m_values.ValueField);

                }));
        }

        private void m_sensor_OnProfileRecieve(byte[] _profile)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    // Only the active pixel window is drawn. Profile bytes FirstActivePix up to
                    // FirstActivePix + NumActivePix - 1 are copied to the front of bValue; with 10
                    // and 500 that is bytes 10..509 into 0..499.
                    byte[] bValue = new byte[m_xmlConf.SIGNAL.NumActivePix];
                    int idx = 0;

                    for (int i = m_xmlConf.SIGNAL.FirstActivePix; i < m_xmlConf.SIGNAL.FirstActivePix + m_xmlConf.SIGNAL.NumActivePix; i++)
                    {
                        bValue[idx] = _profile[i];
                        idx++;
                    }
                    profileGraph.drawGraphValues(ref bValue);
                }));

        }

        private void m_sensor_OnTimeoutError()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    // The dialog is created first but shown only after the sensor is torn down and
                    // the Sensor tab is selected. ShowDialog keeps this Invoke open, so the
                    // calling sensor thread waits until the user closes it.
                    TimeoutWindow tw = new TimeoutWindow();

                    // The sensor that timed out is stopped and disconnected first; the reference
                    // is dropped after it, even when the cleanup fails.
                    disconnectedSensorDefaults();
                    m_sensor = null;

                    // Changing tabs raises tabControlMain_SelectionChanged, whose Sensor branch
                    // stops only a sensor that is not null.
                    if(tabControlMain.SelectedValue != tabItemSensor)
                    {
                        tabControlMain.SelectedValue = tabItemSensor;
                    }

                    tw.ShowDialog();
                }));

        }

        //**************** FUNCTIONS **************
        private void disableTabs()
        {
            // Disables the four tabs that need a sensor; the Sensor tab stays usable so a
            // connection can be made.
            tabItemXDistance.IsEnabled = false;
            tabItemProfile.IsEnabled = false;
            tabItemEeprom.IsEnabled = false;
            tabItemStream.IsEnabled = false;
        }

        private void enableTabs()
        {
            tabItemXDistance.IsEnabled = true;
            tabItemProfile.IsEnabled = true;
            tabItemEeprom.IsEnabled = true;
            tabItemStream.IsEnabled = true;
        }

        /// <summary>
        /// Restores the sentinels so the next reading becomes both minimum and maximum; called by
        /// the R key and by a mode change.
        /// </summary>
        private void resetMinMax()
        {
            MinX = int.MaxValue;
            MaxX = int.MinValue;
        }

        //**************** CUSTOM FUNCTIONS *************
        private void disconnectedSensorDefaults()
        {
            // Tears down any sensor and returns the Sensor tab to its unconnected state. All steps
            // share one try, so an exception from stopTimer or Disconnect skips the rest,
            // including the flag and button resets, and is swallowed.
            try
            {
                if (m_sensor != null)
                {
                    m_sensor.stopTimer();
                    m_sensor.Disconnect();
                }

                m_sensor = null;
                m_conData = null;

                m_connectedStatus = false;
                lblActiveConnection.Content = "-";
                disableTabs();
                xmlFileChooser.FWVersion = "-";
                xmlFileChooser.ButtonEnabled = true;
                serialConnector.ButtonEnabled = true;
                ethernetConnector.ButtonEnabled = true;
                ethernetConnector.ButtonContent = "Connect";
                serialConnector.ButtonContent = "Connect";
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Builds and opens the sensor from m_conData, then configures it from both XML files. The
        /// signal flag decides the Connect argument. Any exception goes back to the connect
        /// handler, which tears everything down, so tabs are enabled only after every step has
        /// succeeded, including the firmware query and the EEPROM read.
        /// </summary>
        private void connectionDefaults()
        {
            m_sensor = new SensorClass(m_conData);
            m_sensor.OnMeasuredDataRecieve += new SensorClass.onMeasuredDataRecieve(m_sensor_OnMeasuredDataRecieve);
            m_sensor.OnProfileRecieve += new SensorClass.onProfileRecieve(m_sensor_OnProfileRecieve);
            if (m_xmlConf.SIGNAL_READ)
            {
                m_sensor.Connect(true);
            }
            else
            {
                m_sensor.Connect(false);
            }

            m_sensor.set_Mode(m_xmlAppConf.DefaultMode);
            m_sensor.SignalLength = m_xmlConf.SIGNAL.Bytes;

            m_sensor.MainTimerInterval = m_xmlAppConf.MainTimerValue;
            m_sensor.ProfileTImerInterval = m_xmlAppConf.ProfileTimerValue;
            m_sensor.OnTimeoutError +=new SensorClass.onTimeoutErrorHandler(m_sensor_OnTimeoutError);

            // Locks the XML chooser for the connection and requests the current file again, now
            // with the firmware version shown.
            xmlFileChooser.ButtonEnabled = false;
            xmlFileChooser.FWVersion = m_sensor.get_FWVersion();
            xmlFileChooser.requestFileClick();
            m_connectedStatus = true;
            // Auto limits left on from a previous connection are switched off here: with
            // m_activeLimits true the call takes its off branch and resets the limits to the full
            // range.
            if (m_activeLimits)
            {
                btnLimitsStart_Click(null, null);
            }

            if (m_xmlConf.EEPROM_RW)
            {
                loadEEPROMParametters();
            }

            enableTabs();

        }
        //******************** TAB CONTROLS
        //Live Measure Tab
        private void setDefaultValuesFromAppXml()
        {
            // Creates the settings object from settings.xml and copies its defaults into the
            // connectors, offset editor and stream text boxes. It must run before the sensor XML
            // is loaded, because that load reads DefaultXML and DefaultMode from it.
            m_xmlAppConf = new WindowSettings.XMLAppConf(m_defaultAppXmlFile);
            ethernetConnector.SelectedIP = m_xmlAppConf.DefaultIP;
            serialConnector.DefaultComPort = m_xmlAppConf.DefaultCom;
            m_activeUnit = m_xmlAppConf.DefaultUnit;
            gridOffsetChanger.OffsetX = m_xmlAppConf.OffsetX;
            gridOffsetChanger.requestApply();
            // The stored offset is the whole pixel count that OffsetChanger_OnOffsetChange_1 writes.
            m_offsetX = Int32.Parse(m_xmlAppConf.OffsetX);

            tbStreamSampRate.Text = m_xmlAppConf.SamplingRate.ToString();
            tbStreamTime.Text = m_xmlAppConf.StreamTime.ToString();

            gridOffsetChanger.ActiveUnit = m_activeUnit;
        }

        /// <summary>
        /// Applies the current sensor XML to the UI: modes, baud rate, Ethernet and tab visibility,
        /// EEPROM editors, zoom step and graph scales. It runs at startup and each time a file is
        /// chosen, with or without a connected sensor; record lengths are updated only on a
        /// connected sensor.
        /// </summary>
        private void setDefaultValuesFromSensorXml()
        {
            modeChooser.processModes(m_xmlConf.Modes);
            // DefaultMode is used as an index into Modes, so it must be in range for the loaded
            // XML or this line throws.
            lblStreamMode.Content = m_xmlConf.Modes[m_xmlAppConf.DefaultMode].ShortName;
            serialConnector.BaudSpeed = m_xmlConf.BAUD_RATE;
            ethernetConnector.Port = PORT;
            if (!m_xmlConf.ETH_ENABLED)
            {
                ethernetConnector.Visibility = Visibility.Hidden;
            }
            else
            {
                ethernetConnector.Visibility = Visibility.Visible;
            }

            if (!m_xmlConf.SIGNAL_READ)
            {
                tabItemProfile.Visibility = Visibility.Collapsed;
            }
            else
            {
                tabItemProfile.Visibility = Visibility.Visible;
            }
            if (!m_xmlConf.EEPROM_RW)
            {
                tabItemEeprom.Visibility = Visibility.Collapsed;
            }
            else
            {
                tabItemEeprom.Visibility = Visibility.Visible;
            }

            if (m_sensor != null)
            {
                m_sensor.SignalLength = m_xmlConf.SIGNAL.Bytes;
                m_sensor.DataLength = m_xmlConf.DATA_BYTES;
            }


            //FOR EEPROM
            if (m_ePanels != null)
            {
                // Old editors are removed first, so applying a second XML does not stack two sets
                // on gridEEPROM.
                foreach (EEPanel oldPanel in m_ePanels)
                {
                    gridEEPROM.Children.Remove(oldPanel);
                }
            }
            m_ePanels = new List<EEPanel>();
            LaserSensorCore.Components.EEPanel panel;
            foreach (LaserSensorCore.Sensor.EEPROMPar eeprom in m_xmlConf.EEPROM_PARS)
            {
                panel = new EEPanel();
                panel.EEPROMParametter = eeprom;
                m_ePanels.Add(panel);
            }

            int y = 10;
            int x = 15;
            // Grid height is 40 plus 30 per panel, e.g. 190 for five panels. Panels sit at x 15
            // and y 10, 40, 70 and so on.
            gridEEPROM.Height = 40 + (m_ePanels.Count * 30);
            foreach (EEPanel panel2 in m_ePanels)
            {
                panel2.Margin = new Thickness(x, y, 0, 0);
                gridEEPROM.Children.Add(panel2);
                y += 30;
            }

            // Under units_toMM, 10 / SPIX_SIZE pixels is 0.01 mm; with SPIX_SIZE 14 it is about
            // 0.714 px.
            m_defaultOffsetJump = 10.0 / m_xmlConf.SPIX_SIZE;

            // The history graph spans the full pixel range, and its limits start at that full
            // range.
            graphHistory1.Max = m_xmlConf.SPIX_RANGE;
            profileGraph.Size = m_xmlConf.SIGNAL.NumActivePix;
            graphHistory1.ActiveUnit = m_activeUnit;
            graphHistory1.LowLimit = 0;
            graphHistory1.HighLimit = m_xmlConf.SPIX_RANGE;
            graphHistory1.XmlConf = m_xmlConf;

            // Removing before adding keeps a single subscription even though this method runs on
            // every XML change. A 10 ms tick over 101 steps makes an animation of about one
            // second.
            m_TimerAnimation.Interval = 10;
            m_TimerAnimation.Elapsed -= new System.Timers.ElapsedEventHandler(timer_animation_Elapsed);
            m_TimerAnimation.Elapsed += new System.Timers.ElapsedEventHandler(timer_animation_Elapsed);
        }

        /// <summary>
        /// Switches the sensor's polling to suit the selected tab: live data for the distance tab,
        /// profiles for the profile tab, and none for the EEPROM, stream and Sensor tabs. Each path
        /// stops the timer before starting another, so only one kind of request runs. Exceptions
        /// are swallowed.
        /// </summary>
        private void tabControlMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (tabControlMain.SelectedValue == tabItemXDistance)
                {
                    m_sensor.stopTimer();
                    m_sensor.startTimer(TimerType.DataRecieving);
                    // Entering the tab clears the history and the graph, and copies the graph's
                    // current limits into the live limits used for colouring.
                    m_values.deleteAll();
                    graphHistory1.resetGraph();
                    m_lowLimit = graphHistory1.LowLimit;
                    m_highLimit = graphHistory1.HighLimit;
                    showZoomInTextboxes();
                }
                else if (tabControlMain.SelectedValue == tabItemProfile)
                {
                    m_sensor.stopTimer();
                    // One threshold profile is read directly as the fixed reference graph, using
                    // the same active-pixel window as m_sensor_OnProfileRecieve.
                    byte[] profile = m_sensor.get_THRProfileX();
                    byte[] bValue = new byte[m_xmlConf.SIGNAL.NumActivePix];
                    int idx = 0;

                    for (int i = m_xmlConf.SIGNAL.FirstActivePix; i < m_xmlConf.SIGNAL.FirstActivePix + m_xmlConf.SIGNAL.NumActivePix; i++)
                    {
                        bValue[idx] = profile[i];
                        idx++;
                    }
                    profileGraph.BasicGraph = bValue;
                    m_sensor.startTimer(TimerType.ProfileXRecieving);
                }
                else if (tabControlMain.SelectedValue == tabItemEeprom)
                {
                    if (m_sensor != null)
                    {
                        m_sensor.stopTimer();
                    }
                }
                else if (tabControlMain.SelectedValue == tabItemStream)
                {
                    if (m_sensor != null)
                    {
                        m_sensor.stopTimer();
                    }
                }

                // The stream unit label is refreshed on every tab change, so a unit changed
                // elsewhere shows up on the stream tab.
                if (m_activeUnit == Units.Milimeters)
                {
                    lblStreamUnit.Content = "mm";
                }
                else if (m_activeUnit == Units.Inches)
                {
                    lblStreamUnit.Content = "in";
                }
                else if (m_activeUnit == Units.Pixels)
                {
                    lblStreamUnit.Content = "px";
                }

                if (tabControlMain.SelectedValue == tabItemSensor)
                {
                    if (m_sensor != null)
                    {
                        m_sensor.stopTimer();
                    }
                }
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Formats a reading and the running min and max in the active unit. In pixels, min and max
        /// are shown raw, so before any reading they show the int sentinels; in mm and inches they
        /// go through the same conversion as the value.
        /// </summary>
        private void showValue(int _value)
        {
            if (m_activeUnit == Units.Pixels)
            {
                lblXValue.Content = _value.numberToString_fixedZeros();
                lblXValueUnit.Content = "px";
                lblMinX.Content = MinX;
                lblMaxX.Content = MaxX;
            }
            else if (m_activeUnit == Units.Milimeters)
            {
                lblXValue.Content = (units_toMM(_value)).numberToThreeDecimals();
                lblXValueUnit.Content = "mm";
                lblMinX.Content = (units_toMM(MinX)).numberToThreeDecimals();
                lblMaxX.Content = (units_toMM(MaxX)).numberToThreeDecimals();
            }
            else if (m_activeUnit == Units.Inches)
            {
                lblXValue.Content = (units_toIN(_value)).numberToFourDecimals();
                lblXValueUnit.Content = "in";
                lblMinX.Content = (units_toIN(MinX)).numberToFourDecimals();
                lblMaxX.Content = (units_toIN(MaxX)).numberToFourDecimals();
            }

        }

        // **** EVENTS
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Index 0 is the Live Measure tab and index 4 is the Sensor tab, where C and E connect.
            if (tabControlMain.SelectedIndex == 0)
            {
                if (e.Key == Key.Add)
                {
                    btnLimitsZoomIn_Click(null, null);
                }
                if (e.Key == Key.OemPlus)
                {
                    btnLimitsZoomIn_Click(null, null);
                }
                if (e.Key == Key.Subtract)
                {
                    btnLimitsZoomOut_Click(null, null);
                }
                if (e.Key == Key.OemMinus)
                {
                    btnLimitsZoomOut_Click(null, null);
                }
                if (e.Key == Key.R)
                {
                    resetMinMax();
                }
                if (e.Key == Key.L)
                {
                    btnLimitsStart_Click(null, null);
                }
                if (e.Key == Key.U)
                {
                    lblXValueUnit_PreviewMouseLeftButtonDown(null, null);
                }
            }

            else if (tabControlMain.SelectedIndex == 4)
            {
                if (e.Key == Key.C)
                {
                    serialConnector.requestConnect();
                }
                if (e.Key == Key.E)
                {
                    ethernetConnector.requestConnect();
                }
            }

        }

        /// <summary>
        /// Pixels to millimetres: value / 1000 times SPIX_SIZE, so SPIX_SIZE acts as thousandths of
        /// a millimetre per pixel. With SPIX_SIZE 14, 500 px gives 7.0 mm, and 7.0 / 25.4 gives
        /// about 0.2756 in.
        /// </summary>
        private double units_toMM(int _value)
        {
            return (_value / 1000.0) * m_xmlConf.SPIX_SIZE;
        }

        private double units_toMM(double _value)
        {
            return (_value / 1000.0) * m_xmlConf.SPIX_SIZE;
        }

        private double units_toIN(int _value)
        {
            return units_toMM(_value) / 25.4;
        }

        private double units_toIN(double _value)
        {
            return units_toMM(_value) / 25.4;
        }

        /// <summary>
        /// Inverse of units_toMM, truncated toward zero. With SPIX_SIZE 14, 7.01 mm gives 500.7 and
        /// so 500 px, so a value converted back and forth can lose a fraction of a pixel.
        /// </summary>
        private int units_fromMM(double _value)
        {
            return (int)(_value * 1000.0 / m_xmlConf.SPIX_SIZE);
        }

        /// <summary>
        /// Inches go through millimetres at 25.4 mm per inch.
        /// </summary>
        private int units_fromIN(double _value)
        {
            return units_fromMM(_value * 25.4);
        }

        /// <summary>
        /// Pushes a new m_activeUnit to every place that shows units: the offset editor text, the
        /// history graph, the limit boxes and the saved default unit. settings.xml is written each
        /// time.
        /// </summary>
        private void afterUnitChange()
        {
            if (m_activeUnit == Units.Pixels)
            {
                gridOffsetChanger.OffsetX = this.m_offsetX.ToString();
                m_xmlAppConf.DefaultUnit = Units.Pixels;
            }
            else if (m_activeUnit == Units.Milimeters)
            {
                gridOffsetChanger.OffsetX = (units_toMM(this.m_offsetX)).numberToThreeDecimals();
                m_xmlAppConf.DefaultUnit = Units.Milimeters;
            }
            else if (m_activeUnit == Units.Inches)
            {
                gridOffsetChanger.OffsetX = (units_toIN(this.m_offsetX)).numberToFourDecimals();
                m_xmlAppConf.DefaultUnit = Units.Inches;
            }

            graphHistory1.ActiveUnit = m_activeUnit;
            gridOffsetChanger.ActiveUnit = this.m_activeUnit;
            showZoomInTextboxes();
            m_xmlAppConf.writeXML();
        }


        //MEASURE SAVE TAB
        private void btnMeasureExcelSave_Click(object sender, RoutedEventArgs e)
        {
            // Appends the displayed reading to a measurement workbook. The first click only opens
            // Excel with the header row; values are written from the next click on, starting at
            // row 2. If writing to the kept sheet throws, a new workbook is opened and the value
            // is written there. Any remaining failure turns the button red; the next click resets
            // it to white.
            btnMeasureExcelSave.Foreground = Brushes.White;
            try
            {
                if (!m_excelMeasureCreated)
                {
                    createMeasureExcel();
                }

                else
                {
                    try
                    {
                        handleMeasureExcel();
                    }
                    catch (Exception exp)
                    {
                        createMeasureExcel();
                        handleMeasureExcel();
                    }
                }

            }
            catch (Exception exp)
            {
                btnMeasureExcelSave.Foreground = Brushes.Red;
            }
        }

        /// <summary>
        /// Starts a visible Excel instance with one workbook. Headers go in A1 and B1, and rows
        /// restart at 2.
        /// </summary>
        private void createMeasureExcel()
        {
            m_excelM = new Microsoft.Office.Interop.Excel.Application();
            m_excelM.Visible = true;
            m_workbookM = m_excelM.Workbooks.Add();
            m_sheetsM = m_workbookM.Worksheets;
            m_activeSheetM = (Excel.Worksheet)m_sheetsM[1];
            m_activeSheetM.Range["A1"].Value2 = "X";
            m_activeSheetM.Range["B1"].Value2 = "Unit";
            m_excelMeasurePosition = 2;
            m_excelMeasureCreated = true;
        }

        private void handleMeasureExcel()
        {
            // The value as shown, in the active unit; "-" before the first reading fails to parse.
            m_rangeM = m_activeSheetM.Range["A" + m_excelMeasurePosition];
            m_rangeM.Value2 = Double.Parse(lblXValue.Content.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
            m_activeSheetM.Range["B" + m_excelMeasurePosition].Value2 = lblXValueUnit.Content.ToString();
            m_excelMeasurePosition++;
        }

        //LIVE MEASURE TAB
        private void lblXValueUnit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cycles the unit among those enabled in settings. Within each branch the later check
            // wins, so with all three enabled the order is pixels, millimetres, inches, pixels;
            // with only pixels and inches it alternates between them. When no other unit is
            // enabled the unit stays. The U key also calls this.
            if (m_activeUnit == Units.Pixels)
            {
                if (m_xmlAppConf.IN_ACTIVE)
                {
                    m_activeUnit = Units.Inches;
                }
                if (m_xmlAppConf.MM_ACTIVE)
                {
                    m_activeUnit = Units.Milimeters;
                }
            }
            else if (m_activeUnit == Units.Milimeters)
            {
                if (m_xmlAppConf.PX_ACTIVE)
                {
                    m_activeUnit = Units.Pixels;
                }
                if (m_xmlAppConf.IN_ACTIVE)
                {
                    m_activeUnit = Units.Inches;
                }
            }

            else if (m_activeUnit == Units.Inches)
            {
                if (m_xmlAppConf.MM_ACTIVE)
                {
                    m_activeUnit = Units.Milimeters;
                }
                if (m_xmlAppConf.PX_ACTIVE)
                {
                    m_activeUnit = Units.Pixels;
                }
            }

            afterUnitChange();

        }

        /// <summary>
        /// A click on the max label makes the next reading the new maximum.
        /// </summary>
        private void lblMaxX_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MaxX = int.MinValue;
        }

        /// <summary>
        /// A click on the min label does the same for the minimum.
        /// </summary>
        private void lblMinX_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MinX = int.MaxValue;
        }

        /// <summary>
        /// Toggles auto limits. Turning them on fits limits around the history: it skips the oldest
        /// readings, pads the min-max span, widens very small spans, clamps to 0..SPIX_RANGE, sets
        /// the live limits at once and animates the graph toward them. Polling is stopped during
        /// the scan and restarted after it.
        /// </summary>
        private void btnLimitsStart_Click(object sender, RoutedEventArgs e)
        {

            if (!m_activeLimits)
            {
                m_sensor.stopTimer();

                m_activeLimits = true;
                btnLimitsStart.Background = Brushes.Red;
                double minX = m_xmlConf.SPIX_RANGE;
                double maxX = 0;

                // The first IGNORED_VALUES history values are skipped, as in the graph, so old
                // readings do not widen the limits.
                for (int i = IGNORED_VALUES; i < m_values.ValueField.Count; i++)
                {
                    double val = m_values.ValueField.ElementAt(i);
                    if (val < minX)
                    {
                        minX = val;
                    }
                    if (val > maxX)
                    {
                        maxX = val;
                    }
                }

                // With history 400..480 the span of 80 gives a pad of 10 and limits 390..490.
                // minVal is 5 / SPIX_SIZE pixels, 0.005 mm, so a span below twice that is widened
                // by minVal on each side.
                double suplPix = ((maxX - minX) / 8);
                minX = minX - suplPix;
                maxX = maxX + suplPix;

                m_sensor.startTimer(TimerType.DataRecieving);

                double minVal = 5.0 / m_xmlConf.SPIX_SIZE;
                if (((maxX - minX) < (minVal * 2)))
                {
                    minX = minX - minVal;
                    maxX = maxX + minVal;
                }
                if (minX < 0)
                {
                    minX = 0;
                }
                if (maxX > m_xmlConf.SPIX_RANGE)
                {
                    maxX = m_xmlConf.SPIX_RANGE;
                }

                // Each of the 101 animation steps raises the low graph limit by minX / 100 and
                // lowers the high one by (SPIX_RANGE - maxX) / 100. With SPIX_RANGE 1000 and
                // limits 390..490 the steps are 3.9 and 5.1, reaching 390 and 490 at step 100.
                m_animation_min = minX / 100.0;
                m_animation_max = (m_xmlConf.SPIX_RANGE - maxX) / 100.0;
                m_lowLimit = (int)minX;
                m_highLimit = (int)maxX;

                showZoomInTextboxes();

                m_TimerAnimation.Start();
                m_timerAnimationRunning = true;
            }
            else if (m_activeLimits)
            {
                // Turning limits off stops the animation and restores the full range on both the
                // graph and the live limits at once.
                m_TimerAnimation.Stop();
                m_animation_i = 0;
                m_activeLimits = false;

                btnLimitsStart.Background = new SolidColorBrush(Color.FromArgb(255, 44, 44, 44));
                this.graphHistory1.LowLimit = 0;
                this.graphHistory1.HighLimit = m_xmlConf.SPIX_RANGE;
                this.m_lowLimit = 0;
                this.m_highLimit = m_xmlConf.SPIX_RANGE;

            }
        }

        /// <summary>
        /// Runs on a timer thread and marshals each step to the UI. Steps 0 to 100 are applied; the
        /// tick that finds step 101 stops the timer and resets the counter.
        /// </summary>
        private void timer_animation_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    if (m_animation_i == 101)
                    {
                        m_TimerAnimation.Stop();
                        m_timerAnimationRunning = false;
                        m_animation_i = 0;
                        return;
                    }
                    if (m_timerAnimationRunning)
                    {
                        graphHistory1.LowLimit = 0 + (int)(m_animation_i * m_animation_min);
                        graphHistory1.HighLimit = (int)(m_xmlConf.SPIX_RANGE - m_animation_i * m_animation_max);
                        m_animation_i++;
                    }

                }));

        }

        /// <summary>
        /// Recentres the live and graph limits on the mean of the history and narrows them. The
        /// half span is the current span halved with integer division. Both ends move in by
        /// m_defaultOffsetJump when they stay ordered, then get the same minimum-span and range
        /// rules as auto limits. Example: limits 390..490 and mean 450 give 400..500, then with a
        /// 0.714 px step 400.7..499.3, stored truncated as 400..499.
        /// </summary>
        private void btnLimitsZoomIn_Click(object sender, RoutedEventArgs e)
        {

            double min = m_lowLimit;
            double max = m_highLimit;

            double suplPix = (m_highLimit - m_lowLimit) / 2;
            double avg_value = 0;
            foreach (double value in m_values.ValueField)
            {
                avg_value += value;
            }
            // An empty history has no average to centre on, so the limits stay as they are.
            if (m_values.ValueField.Count == 0)
            {
                return;
            }
            avg_value = avg_value / m_values.ValueField.Count;

            max = avg_value + suplPix;
            min = avg_value - suplPix;

            if (max - m_defaultOffsetJump > min + m_defaultOffsetJump)
            {
                min = min + m_defaultOffsetJump;
                max = max - m_defaultOffsetJump;
            }

            double minVal = 5.0 / m_xmlConf.SPIX_SIZE;
            if (((max - min) < (minVal * 2)))
            {
                min = min - minVal;
                max = max + minVal;
            }
            if (min < 0)
            {
                min = 0;
            }
            if (max > m_xmlConf.SPIX_RANGE)
            {
                max = m_xmlConf.SPIX_RANGE;
            }

            this.graphHistory1.LowLimit = (int)min;
            this.graphHistory1.HighLimit = (int)max;
            m_lowLimit = (int)min;
            m_highLimit = (int)max;
            showZoomInTextboxes();
        }

        /// <summary>
        /// Mirror of zoom in: it recentres on the history mean, moves each end out by
        /// m_defaultOffsetJump, clamps to 0..SPIX_RANGE and truncates both ends to whole pixels.
        /// </summary>
        private void btnLimitsZoomOut_Click(object sender, RoutedEventArgs e)
        {
            double min = m_lowLimit;
            double max = m_highLimit;

            double suplPix = (m_highLimit - m_lowLimit) / 2;
            double avg_value = 0;
            foreach (double value in m_values.ValueField)
            {
                avg_value += value;
            }
            if (m_values.ValueField.Count == 0)
            {
                return;
            }
            avg_value = avg_value / m_values.ValueField.Count;

            max = avg_value + suplPix;
            min = avg_value - suplPix;

            min -= m_defaultOffsetJump;
            max += m_defaultOffsetJump;

            if (min < 0)
            {
                min = 0;
            }
            if (max > m_xmlConf.SPIX_RANGE)
            {
                max = m_xmlConf.SPIX_RANGE;
            }
            this.graphHistory1.LowLimit = (int)min;
            this.graphHistory1.HighLimit = (int)max;
            m_lowLimit = (int)min;
            m_highLimit = (int)max;
            showZoomInTextboxes();
        }

        /// <summary>
        /// Enter in either box applies both boxes, so the low box reuses the high box handler.
        /// </summary>
        private void tbLimitsLow_KeyDown(object sender, KeyEventArgs e)
        {
            tbLimitsHigh_KeyDown(sender, e);
        }

        /// <summary>
        /// On Enter, parses both boxes in the active unit, converts them to pixels and applies them
        /// only when high exceeds low after conversion; high is capped at SPIX_RANGE and low raised
        /// to 0. Accepted values are written back in the unit's format. Rejected pairs are written
        /// back from the converted values and coloured as errors, as is text that fails to parse.
        /// Focus then moves to the value label.
        /// </summary>
        private void tbLimitsHigh_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Return)
            {
                try
                {
                    if (m_activeUnit == Units.Pixels)
                    {
                        int min = Int32.Parse(tbLimitsLow.Text);
                        int max = Int32.Parse(tbLimitsHigh.Text);

                        if (max > min)
                        {

                            if (max > m_xmlConf.SPIX_RANGE)
                            {
                                max = m_xmlConf.SPIX_RANGE;
                            }
                            if (min < 0)
                            {
                                min = 0;
                            }
                            graphHistory1.HighLimit = max;
                            graphHistory1.LowLimit = min;
                            m_highLimit = max;
                            m_lowLimit = min;
                            tbLimitsHigh.Text = m_highLimit.numberToString_fixedZeros();
                            tbLimitsLow.Text = m_lowLimit.numberToString_fixedZeros();

                            tbLimitsLow.Foreground = m_limitsNoErrorBrush;
                            tbLimitsHigh.Foreground = m_limitsNoErrorBrush;

                        }
                        else
                        {
                            tbLimitsLow.Foreground = m_limitsErrorBrush;
                            tbLimitsHigh.Foreground = m_limitsErrorBrush;

                            tbLimitsHigh.Text = max.numberToString_fixedZeros();
                            tbLimitsLow.Text = min.numberToString_fixedZeros();

                        }
                    }
                    else if (m_activeUnit == Units.Milimeters)
                    {
                        // Millimetre text is read with the invariant culture, so the decimal
                        // separator is '.', and truncated to whole pixels; two values less than a
                        // pixel apart can become equal and be rejected.
                        int max = units_fromMM(Double.Parse(tbLimitsHigh.Text, CultureInfo.InvariantCulture));
                        int min = units_fromMM(Double.Parse(tbLimitsLow.Text, CultureInfo.InvariantCulture));

                        if (max > min)
                        {

                            if (max > m_xmlConf.SPIX_RANGE)
                            {
                                max = m_xmlConf.SPIX_RANGE;
                            }
                            if (min < 0)
                            {
                                min = 0;
                            }
                            graphHistory1.HighLimit = max;
                            graphHistory1.LowLimit = min;
                            m_highLimit = max;
                            m_lowLimit = min;
                            tbLimitsHigh.Text = (units_toMM(m_highLimit)).numberToThreeDecimals();
                            tbLimitsLow.Text = (units_toMM(m_lowLimit)).numberToThreeDecimals();
                            tbLimitsLow.Foreground = m_limitsNoErrorBrush;
                            tbLimitsHigh.Foreground = m_limitsNoErrorBrush;

                        }
                        else
                        {
                            tbLimitsLow.Foreground = m_limitsErrorBrush;
                            tbLimitsHigh.Foreground = m_limitsErrorBrush;

                            tbLimitsLow.Text = (units_toMM(min)).numberToThreeDecimals();
                            tbLimitsHigh.Text = (units_toMM(max)).numberToThreeDecimals();

                        }

                    }
                    else if (m_activeUnit == Units.Inches)
                    {
                        int max = units_fromIN(Double.Parse(tbLimitsHigh.Text, CultureInfo.InvariantCulture));
                        int min = units_fromIN(Double.Parse(tbLimitsLow.Text, CultureInfo.InvariantCulture));

                        if (max > min)
                        {

                            if (max > m_xmlConf.SPIX_RANGE)
                            {
                                max = m_xmlConf.SPIX_RANGE;
                            }
                            if (min < 0)
                            {
                                min = 0;
                            }
                            graphHistory1.HighLimit = max;
                            graphHistory1.LowLimit = min;
                            m_highLimit = max;
                            m_lowLimit = min;
                            tbLimitsHigh.Text = (units_toIN(m_highLimit)).numberToFourDecimals();
                            tbLimitsLow.Text = (units_toIN(m_lowLimit)).numberToFourDecimals();
                            tbLimitsLow.Foreground = m_limitsNoErrorBrush;
                            tbLimitsHigh.Foreground = m_limitsNoErrorBrush;

                        }
                        else
                        {
                            tbLimitsLow.Foreground = m_limitsErrorBrush;
                            tbLimitsHigh.Foreground = m_limitsErrorBrush;

                            tbLimitsHigh.Text = (units_toIN(max)).numberToFourDecimals();
                            tbLimitsLow.Text = (units_toIN(min)).numberToFourDecimals();

                        }

                    }

                }
                catch (Exception exp)
                {
                    tbLimitsLow.Foreground = m_limitsErrorBrush;
                    tbLimitsHigh.Foreground = m_limitsErrorBrush;
                }
                Keyboard.ClearFocus();
                Keyboard.Focus(lblXValue);
            }
        }

        /// <summary>
        /// Writes the live limits into the limit boxes in the active unit and clears any error
        /// colouring.
        /// </summary>
        private void showZoomInTextboxes()
        {
            if (m_activeUnit == Units.Pixels)
            {
                tbLimitsLow.Text = m_lowLimit.numberToString_fixedZeros();
                tbLimitsHigh.Text = m_highLimit.numberToString_fixedZeros();
            }
            else if (m_activeUnit == Units.Milimeters)
            {
                tbLimitsLow.Text = (units_toMM(m_lowLimit)).numberToThreeDecimals();
                tbLimitsHigh.Text = (units_toMM(m_highLimit)).numberToThreeDecimals();
            }
            else if (m_activeUnit == Units.Inches)
            {
                tbLimitsLow.Text = (units_toIN(m_lowLimit)).numberToFourDecimals();
                tbLimitsHigh.Text = (units_toIN(m_highLimit)).numberToFourDecimals();
            }

            tbLimitsLow.Foreground = Brushes.White;
            tbLimitsHigh.Foreground = Brushes.White;
        }

        //MODE TAB
        private void modeChooser_onModeClick(LaserSensorCore.Sensor.Mode _mode)
        {
            // Changes the sensor mode and starts the live view fresh: history, graph and min-max
            // are cleared, and forcing m_activeLimits true makes the next call take its off
            // branch, which resets the limits to the full range. The mode is then saved as the
            // default. If set_Mode throws, none of the rest happens and the error is swallowed.
            try
            {
                m_sensor.set_Mode(_mode.ModeNumber);

                m_values.deleteAll();
                graphHistory1.resetGraph();
                resetMinMax();
                m_activeLimits = true;
                btnLimitsStart_Click(null, null);

                m_xmlAppConf.DefaultMode = _mode.ModeNumber;
                m_xmlAppConf.writeXML();
                lblStreamMode.Content = _mode.ShortName;
            }
            catch (Exception exp)
            {

            }
        }

        //PROFILE WRITE TAB
        private void btnSaveProfile_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current profiles to the Profiles folder as a JPEG drawing and a text file,
            // both named with a timestamp in the yyyyMMdd_HHmmss pattern, so saves in different
            // seconds get different names. Profile polling is stopped while the two profiles are
            // read and the files are written, then restarted.
            btnSaveProfile.Foreground = Brushes.White;
            try
            {
                m_sensor.stopTimer();
                btnSaveProfile.IsEnabled = false;
                String fileName = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + "_" + DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00");
                string dir = "Profiles";

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                string strImgPath = dir + "\\profile_" + fileName + ".jpg";
                string strDataPath = dir + "\\data_" + fileName + ".txt";

                byte[] thrProfile = m_sensor.get_THRProfileX();
                byte[] ccdProfile = m_sensor.get_CCDProfileX();

                int width = 800;
                int height = 600;

                // The generator gets the byte maximum as its value ceiling and a 1600 by 1200
                // drawing size. The canvas is then measured and arranged at 800 by 600 and
                // rendered at its own Width and Height at 96 dpi.
                WindowSettings.ProfileGenerator pg = new WindowSettings.ProfileGenerator(Byte.MaxValue, m_xmlConf.SIGNAL.Bytes, width * 2, height * 2);
                Canvas cnvs = pg.drawProfile(thrProfile, ccdProfile);

                System.Windows.Size size = new System.Windows.Size(width, height);
                cnvs.Measure(size);
                cnvs.Arrange(new Rect(size));

                RenderTargetBitmap rtb = new RenderTargetBitmap((int)cnvs.Width, (int)cnvs.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
                rtb.Render(cnvs);

                using (FileStream fs = new FileStream(strImgPath, System.IO.FileMode.Create))
                {
                    JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
                    jpgEncoder.Frames.Add(BitmapFrame.Create(rtb));
                    jpgEncoder.Save(fs);
                }

                // Text layout: a THR header line, the threshold bytes separated by spaces, a blank
                // line, then the CCD header and its bytes.
                using (StreamWriter str = new StreamWriter(strDataPath))
                {
                    str.WriteLine("THR Profile:");
                    foreach (byte val in thrProfile)
                    {
                        str.Write(val.ToString() + " ");
                    }
                    str.WriteLine();
                    str.WriteLine();
                    str.WriteLine("CCD Profile:");
                    foreach (byte val in ccdProfile)
                    {
                        str.Write(val.ToString() + " ");
                    }
                }

                btnSaveProfile.IsEnabled = true;

                m_sensor.startTimer(TimerType.ProfileXRecieving);

            }
            catch (Exception exp)
            {
                // A failed save turns the button red and leaves it usable; the profile timer
                // starts again unless the sensor was disconnected.
                btnSaveProfile.Foreground = Brushes.Red;
                btnSaveProfile.IsEnabled = true;
                if (m_sensor != null)
                {
                    m_sensor.startTimer(TimerType.ProfileXRecieving);
                }
            }
        }

        // EEPROM TAB
        private void loadEEPROMParametters()
        {
            // Reads each parameter's bytes from the sensor at its address and size into its
            // editor. Called on connect when the XML allows EEPROM access, and by the load button.
            foreach (LaserSensorCore.Components.EEPanel panel in m_ePanels)
            {
                panel.Value = m_sensor.get_EEPROMData(panel.EEPROMParametter.Address, panel.EEPROMParametter.Size);
            }
        }

        /// <summary>
        /// Writes back only the editors whose isCorrect returns true; the others are skipped
        /// without any message.
        /// </summary>
        private void saveEEPROMParametters()
        {
            foreach (LaserSensorCore.Components.EEPanel panel in m_ePanels)
            {
                if (panel.isCorrect())
                    m_sensor.set_EEPROMData(panel.EEPROMParametter.Address, panel.Value);
            }
        }

        private void btnSaveEEPROMData_Click(object sender, RoutedEventArgs e)
        {
            saveEEPROMParametters();
        }

        private void btnLoadEEPROMData_Click(object sender, RoutedEventArgs e)
        {
            loadEEPROMParametters();
        }

        // STREAM TAB

        private void stream_refreshValues()
        {
            // Called from the stream timer thread and at stop. It marshals to the UI thread to
            // update the count and, when a sheet is active, appends the rows added since the last
            // call. Example: a first call with 5 values writes rows 2..6 and sets the counter to
            // 6; a later call with 9 values writes rows 7..10 for indices 5..8. Time is index
            // times m_streamMulConstant, so at 1250 per second index 5 is 0.004 s.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                      () =>
                      {
                          try
                          {
                              lblStreamValuesCount.Content = m_streamValuesX.Count;
                              if (m_activeSheet != null)
                              {
                                  // Row 1 is the header, so value i goes to row i + 2 and
                                  // m_streamCounter is the last row written.
                                  int[] xValues = m_streamValuesX.getValuesA();
                                  if (xValues.Length >= m_streamCounter)
                                  {
                                      for (int i = m_streamCounter - 1; i < xValues.Length; i++)
                                      {
                                          m_range = m_activeSheet.Range["A" + (i + 2)];
                                          m_range.Value2 = i * m_streamMulConstant;
                                          m_activeSheet.Range["B" + (i + 2)].Value2 = xValues[i];
                                      }
                                      // calculateExcel receives the last row written, so its
                                      // formulas span B2 to that row.
                                      m_streamCounter = xValues.Length + 1;
                                      calculateExcel(m_streamCounter);
                                  }
                              }
                          }
                          catch (ArgumentException exp)
                          {

                          }
                      }));

        }



        /// <summary>
        /// The timer is stopped during the refresh and restarted after it, so the next interval
        /// counts from the end of this one.
        /// </summary>
        private void m_streamTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_streamTimer.Stop();
            stream_refreshValues();
            m_streamTimer.Start();
        }

        /// <summary>
        /// Computes the mean and standard deviation of the stored values on the timer thread. Then,
        /// on the UI thread, it redraws the stream graph unless the count has reached
        /// STREAM_VALUES_SIZE, and shows the statistics in the active unit. The deviation divides
        /// by the count, while the sheet's STDEV divides by count minus one; values 2 and 4 give
        /// mean 3 and deviation 1 here.
        /// </summary>
        private void stream_refreshExcel()
        {
            try
            {
                int[] xValues = m_streamValuesX.getValuesA();

                if (xValues.Length != 0)
                {
                    double avgX = xValues.Average();
                    double sumX = xValues.Select(val => (val - avgX) * (val - avgX)).Sum();
                    double stdX = Math.Sqrt(sumX / xValues.Length);

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        () =>
                        {
                            if (m_streamValuesX.Count < STREAM_VALUES_SIZE)
                            {
                                processStreamValues();
                            }
                            else
                            {
                                lblStreamTooLarge.Visibility = Visibility.Visible;
                            }
                            if (m_activeUnit == Units.Pixels)
                            {
                                lblStreamAvgValueX.Content = avgX.ToString("#0.0", CultureInfo.InvariantCulture);
                                lblStreamStdValueX.Content = stdX.ToString("#0.0", CultureInfo.InvariantCulture);
                            }
                            else if (m_activeUnit == Units.Milimeters)
                            {
                                lblStreamAvgValueX.Content = (units_toMM(avgX)).numberToThreeDecimals();
                                lblStreamStdValueX.Content = (units_toMM(stdX)).numberToThreeDecimals();
                            }
                            else if (m_activeUnit == Units.Inches)
                            {
                                lblStreamAvgValueX.Content = (units_toIN(avgX)).numberToFourDecimals();
                                lblStreamStdValueX.Content = (units_toIN(stdX)).numberToFourDecimals();
                            }
                        }));
                }
            }
            catch (ArgumentException exp)
            {

            }


        }

        private void m_streamTimer_graph_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_streamTimer_graph.Stop();
            stream_refreshExcel();
            m_streamTimer_graph.Start();
        }

        /// <summary>
        /// Writes labels in column E and formulas in column F over B2 to the given row, plus that
        /// row number in F15. The formulas are rewritten on every refresh, so they follow the
        /// growing data.
        /// </summary>
        private void calculateExcel(int _count)
        {
            string count = "" + _count;
            m_activeSheet.Range["E2"].Value2 = "X MIN";
            m_activeSheet.Range["F2"].Formula = "=MIN(B2:B" + count + ")";

            m_activeSheet.Range["E3"].Value2 = "X MAX";
            m_activeSheet.Range["F3"].Formula = "=MAX(B2:B" + count + ")";

            m_activeSheet.Range["E4"].Value2 = "X AVERAGE";
            m_activeSheet.Range["F4"].Formula = "=AVERAGE(B2:B" + count + ")";

            m_activeSheet.Range["E5"].Value2 = "X STDEV";
            m_activeSheet.Range["F5"].Formula = "=STDEV(B2:B" + count + ")";

            m_activeSheet.Range["E15"].Value2 = "COUNT";
            m_activeSheet.Range["F15"].Value2 = _count;

        }

        //**************** STREAM BackGroundWorker

        private void bwStream_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reads stream records on the worker thread until m_StreamActive is cleared, decodes
            // each into m_xData and stores the selected ones in m_streamValuesX. It can end the
            // stream itself by setting done and calling the stop handler through the dispatcher.
            m_processingDone = false;
            byte[] readMeasureData = new byte[m_xmlConf.DATA_BYTES];
            while (m_StreamActive)
            {
                // Until a whole record is buffered the loop goes round again, so a stop is seen
                // even when the sensor sends nothing more.
                if (m_sensor.BytesAvailable < m_xmlConf.DATA_BYTES) continue;

                readMeasureData = m_sensor.get1StreamData();

                // Records are read big-endian from all but their last byte: with 3 bytes the first
                // two, so 1 and 44 give 300; with 4 bytes the first three. The offset is added
                // before the zero check below.
                if (m_xmlConf.DATA_BYTES == 3)
                {
                    m_xData = (readMeasureData[0] * 256 + readMeasureData[1]) + m_offsetX;
                }
                if (m_xmlConf.DATA_BYTES == 4)
                {
                    m_xData = (readMeasureData[0] * 256 * 256 + readMeasureData[1] * 256 + readMeasureData[2]) + m_offsetX;
                }
                // Storage starts at the first nonzero value. From then on each record increments
                // m_streamOmmitCount until it equals m_streamOmmit, and that record and every
                // later one are stored; with m_streamOmmit 100, the first 99 records after input
                // begins are dropped.
                if (m_xData != 0)
                {
                    m_streamActiveInput = true;
                }
                if (m_streamActiveInput)
                {
                    if (m_streamOmmitCount == m_streamOmmit)
                    {
                        m_streamValuesX.addValue(m_xData);

                        // Reaching m_streamTimeMax ends the stream. Done is set first, then the
                        // stop handler runs on the UI thread and clears m_StreamActive, so the
                        // loop exits.
                        if (m_streamValuesX.Count == m_streamTimeMax)
                        {
                            m_processingDone = true;
                            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(
                              () =>
                              {
                                  btnStreamStop_Click(null, null);

                              }));
                        }
                        // A zero value after input began also ends the stream, after every whole
                        // record still buffered is read and discarded.
                        if (m_xData == 0)
                        {
                            while (m_sensor.BytesAvailable >= m_xmlConf.DATA_BYTES)
                            {
                                readMeasureData = m_sensor.get1StreamData();
                            }
                            m_processingDone = true;
                            this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(
                              () =>
                              {
                                  btnStreamStop_Click(null, null);

                              }));
                        }
                    }

                    else
                    {
                        m_streamOmmitCount++;
                    }
                }

            }

            // After a 100 ms pause, whole records still buffered are read and discarded, and only
            // then is done set.
            Thread.Sleep(100);

            while (m_sensor.BytesAvailable >= m_xmlConf.DATA_BYTES)
            {
                readMeasureData = m_sensor.get1StreamData();
            }

            m_processingDone = true;
        }

        //**************** CREATE EXCELS **************

        private void createExcel()
        {
            // Opens Excel and a workbook on first use; later calls add a new sheet to the kept
            // workbook, and if that throws, a new instance and workbook are made. Each path that
            // opens Excel switches the stream timer to the Excel interval.
            if (!m_excelStreamCreated)
            {

                m_streamTimer.Interval = TIMER_STREAM_INTERVAL_EXCEL;
                m_excel = new Microsoft.Office.Interop.Excel.Application();
                m_excel.Visible = true;
                m_workbook = m_excel.Workbooks.Add();
                handleStreamSheets();
                m_excelStreamCreated = true;
            }

            else
            {
                try
                {
                    handleStreamSheets();
                }
                catch (Exception exp)
                {
                    m_streamTimer.Interval = TIMER_STREAM_INTERVAL_EXCEL;
                    m_excel = new Microsoft.Office.Interop.Excel.Application();
                    m_excel.Visible = true;
                    m_workbook = m_excel.Workbooks.Add();
                    handleStreamSheets();
                    m_excelStreamCreated = true;
                }
            }
        }

        /// <summary>
        /// Adds a sheet after the last one, names it Stream N, writes the headers and restarts row
        /// tracking at 1 so the first value goes to row 2.
        /// </summary>
        private void handleStreamSheets()
        {
            m_sheets = m_workbook.Worksheets;
            m_activeSheet = (Excel.Worksheet)m_sheets.Add(After: m_sheets[m_sheets.Count]);
            m_activeSheet.Name = "Stream " + m_sheetCounter;
            m_sheetCounter++;
            m_activeSheet.Range["A1"].Value2 = "Time [s]";
            m_activeSheet.Range["B1"].Value2 = "X [px]";
            m_streamCounter = 1;
        }
        //**************** EVENTS *****************

        private void btnStreamStart_Click(object sender, RoutedEventArgs e)
        {
            // Validates the stream time and rate, saves them, sets up sampling and the value
            // store, starts the sensor stream and the worker, then starts the refresh timers and
            // locks the UI. A bad entry colours the rate box and is rethrown to the outer catch,
            // which swallows it, so nothing is started.
            lblStreamTooLarge.Visibility = Visibility.Hidden;
            int sampleRate = SAMPLE_RATE;
            try
            {
                int timeSeconds;
                int roundedSampleRate;

                try
                {
                    // Sample Rate Calculations
                    timeSeconds = Int32.Parse(tbStreamTime.Text);

                    m_xmlAppConf.StreamTime = timeSeconds;
                    m_xmlAppConf.writeXML();

                    sampleRate = Int32.Parse(tbStreamSampRate.Text);

                    if ((sampleRate > SAMPLE_RATE) || (sampleRate < 1))
                    {
                        throw new Exception();
                    }

                    // Rate example: 1000 gives a ratio of 2.5, whose integer part 2 yields 2500 /
                    // 2 = 1250 as the used rate; 300 gives 8.33 and so 312. The box shows the used
                    // rate, and the stored-sample limit is that rate times the seconds, 12500 for
                    // 10 s at 1250.
                    m_streamSamplRate = SAMPLE_RATE / (double)sampleRate;
                    roundedSampleRate = SAMPLE_RATE / (int)m_streamSamplRate;
                    m_streamMulConstant = 1.0 / roundedSampleRate;
                    tbStreamSampRate.Text = roundedSampleRate.ToString();

                    m_xmlAppConf.SamplingRate = roundedSampleRate;
                    m_xmlAppConf.writeXML();

                    m_streamTimeMax = roundedSampleRate * timeSeconds;


                    // The skip count uses the typed rate, not the rounded one: 1000 gives 100, and
                    // rates below 10 give 1, which stores from the first record.
                    m_streamOmmit = sampleRate / 10;
                    if (m_streamOmmit == 0)
                    {
                        m_streamOmmit = 1;
                    }
                    m_streamOmmitCount = 1;
                }
                catch (Exception exp)
                {
                    tbStreamSampRate.Foreground = Brushes.Red;
                    throw;
                }

                tbStreamSampRate.Foreground = Brushes.White;

                // StreamValues receives the averaging choice and the ratio; the worker uses this
                // new instance from its first record.
                m_streamValuesX = new WindowSettings.StreamValues((bool)chbStreamAvgActive.IsChecked, m_streamSamplRate);

                m_sensor.StartStream();

                m_StreamActive = true;

                m_streamActiveInput = false;
                bwStream.RunWorkerAsync();


                //********** MAIN TIMER FOR REFREASH

                if (chbStreamExcelEnabled.IsChecked == true)
                {
                    // A sheet is created at start only when both Excel and the graph are checked.
                    // With Excel checked and the graph not, the stop handler creates the sheet and
                    // fills it in one pass.
                    if (chbGraphEnabled.IsChecked == true)
                    {
                        createExcel();
                    }
                }
                else
                {
                    m_streamTimer.Interval = TIMER_STREAM_INTERVAL_NOEXCEL;
                }
                m_streamTimer.Start();

                if ((bool)chbGraphEnabled.IsChecked)
                {
                    m_streamTimer_graph.Start();
                }

                //************ HANDLE UI
                btnStreamStart.IsEnabled = false;
                btnStreamStop.IsEnabled = true;

                tbStreamSampRate.IsEnabled = false;
                chbStreamAvgActive.IsEnabled = false;
                chbStreamExcelEnabled.IsEnabled = false;

                // All tabs are disabled during the stream, the Stream tab included; the stop
                // handler enables them again.
                foreach (TabItem item in this.tabControlMain.Items)
                {
                    item.IsEnabled = false;
                }
            }
            catch (Exception exp)
            {
            }
        }

        /// <summary>
        /// Runs from the button or, through the dispatcher, from the worker. Timers stop first,
        /// then the sensor stream. When the graph option was off, it is checked for the duration
        /// and an Excel sheet is created if Excel was enabled, so the final stream_refreshValues
        /// writes every value. The graph option is restored at the end.
        /// </summary>
        private void btnStreamStop_Click(object sender, RoutedEventArgs e)
        {
            bool GraphAlreadyEnabled = false;

            if ((bool)chbGraphEnabled.IsChecked)
            {
                GraphAlreadyEnabled = true;
            }

            m_streamTimer.Stop();
            m_streamTimer_graph.Stop();

            m_sensor.StopStream();

            if (!GraphAlreadyEnabled)
            {
                chbGraphEnabled.IsChecked = true;
                if ((bool)chbStreamExcelEnabled.IsChecked)
                {
                    createExcel();
                }
            }

            stream_refreshValues();
            stream_refreshExcel();

            // The spin below waits until the worker has drained the stream and set done; when the
            // worker itself called this stop, it set done before the call.
            m_StreamActive = false;
            // With no active sheet, later value refreshes skip Excel until createExcel adds a new
            // one.
            m_activeSheet = null;
            while (!m_processingDone) ;
            lblStreamTooLarge.Visibility = Visibility.Hidden;
            // Final redraw after the worker has finished, made whatever the value count.
            processStreamValues();
            //***************** HANDLE UI
            btnStreamStart.IsEnabled = true;
            btnStreamStop.IsEnabled = false;


            tbStreamSampRate.IsEnabled = true;
            chbStreamExcelEnabled.IsEnabled = true;
            chbStreamAvgActive.IsEnabled = true;

            foreach (TabItem item in this.tabControlMain.Items)
            {
                item.IsEnabled = true;
            }

            if (!GraphAlreadyEnabled)
            {
                chbGraphEnabled.IsChecked = false;
            }
        }

        //**************** DRAWS **************

        private void drawGrid_stream()
        {
            // Three horizontal lines at 0, 1/3 and 2/3 of the height and four vertical lines at 0,
            // 1/4, 1/2 and 3/4 of the width; the frame covers the far edges.
            int sizeY = 3;
            int sizeX = 4;
            for (int i = 0; i < sizeY; i++)
            {
                Line l = new Line();
                l.StrokeThickness = 1;
                l.Stroke = Brushes.Gray;
                l.X1 = 0;
                l.X2 = gridStreamValues.Width;
                l.Y1 = i * gridStreamValues.Height / sizeY;
                l.Y2 = i * gridStreamValues.Height / sizeY;

                gridStreamValues.Children.Add(l);
            }

            for (int i = 0; i < sizeX; i++)
            {
                Line l = new Line();
                l.StrokeThickness = 1;
                l.Stroke = Brushes.Gray;
                l.X1 = i * gridStreamValues.Width / sizeX;
                l.X2 = i * gridStreamValues.Width / sizeX;
                l.Y1 = 0;
                l.Y2 = gridStreamValues.Height;

                gridStreamValues.Children.Add(l);
            }
        }

        /// <summary>
        /// Redraws the stream graph from scratch: it clears the grid, pads the min-max of the
        /// values by a quarter of the span on each side with integer division, clamps to
        /// 0..SPIX_RANGE, labels the range in the active unit, then draws the grid, index labels,
        /// frame and value line. Values 400..480 give a span of 80, a pad of 20 and a scale of
        /// 380..500.
        /// </summary>
        private void processStreamValues()
        {
            gridStreamValues.Children.Clear();
            int[] values = null;

            try
            {
                values = m_streamValuesX.getValuesA();

                if (values.Length != 0)
                {

                    // Find Min - Max

                    int min = int.MaxValue;
                    int max = int.MinValue;
                    foreach (int value in values)
                    {
                        if (value < min)
                        {
                            min = value;
                        }
                        if (value > max)
                        {
                            max = value;
                        }
                    }
                    int suplPix = ((max - min) / 4);
                    min = min - suplPix;
                    max = max + suplPix;

                    if (min < 0)
                    {
                        min = 0;
                    }
                    if (max > m_xmlConf.SPIX_RANGE)
                    {
                        max = m_xmlConf.SPIX_RANGE;
                    }

                    if (m_activeUnit == Units.Pixels)
                    {
                        lblMinStreamValue.Content = min.numberToString_fixedZeros();
                        lblMaxStreamValue.Content = max.numberToString_fixedZeros();
                    }
                    else if (m_activeUnit == Units.Milimeters)
                    {
                        lblMinStreamValue.Content = (units_toMM(min)).numberToThreeDecimals();
                        lblMaxStreamValue.Content = (units_toMM(max)).numberToThreeDecimals();
                    }
                    else if (m_activeUnit == Units.Inches)
                    {
                        lblMinStreamValue.Content = (units_toIN(min)).numberToFourDecimals();
                        lblMaxStreamValue.Content = (units_toIN(max)).numberToFourDecimals();
                    }

                    // The scaled minimum maps to the bottom and the maximum to the top. When every
                    // value is equal the span stays 0, the multiplier is 0, and the line lies flat
                    // along the bottom.
                    double height_multiplier;
                    if (max - min != 0)
                    {
                        height_multiplier = gridStreamValues.Height / (max - min);
                    }
                    else
                    {
                        height_multiplier = 0;
                    }
                    //Draw Poligon
                    Polyline pRimMain = new Polyline();
                    PointCollection pCollectionMain = new PointCollection();

                    pRimMain.Stroke = Brushes.White;
                    pRimMain.StrokeThickness = 1;

                    pCollectionMain.Add(new Point(0, 0));
                    pCollectionMain.Add(new Point(gridStreamValues.Width, 0));
                    pCollectionMain.Add(new Point(gridStreamValues.Width, gridStreamValues.Height));
                    pCollectionMain.Add(new Point(0, gridStreamValues.Height));
                    pCollectionMain.Add(new Point(0, 0));

                    pRimMain.Points = pCollectionMain;

                    drawGrid_stream();

                    // Labels at each quarter of the width show the sample index there, e.g. 0,
                    // 250, 500 and 750 for 1000 values.
                    for (int i = 0; i < 4; i++)
                    {
                        double valueX = i * gridStreamValues.Width / 4.0;
                        Label lblHorizontalInterval = new Label();
                        lblHorizontalInterval.Content = i * values.Length / 4;
                        lblHorizontalInterval.Foreground = Brushes.White;
                        lblHorizontalInterval.Margin = new Thickness(valueX + 10, gridStreamValues.Height - 30, 0, 0);
                        gridStreamValues.Children.Add(lblHorizontalInterval);
                    }

                    gridStreamValues.Children.Add(pRimMain);

                    // Width over Length gives a double step per sample, so the points cover the
                    // width; the last point sits one step short of the right edge.
                    double widthMulti = gridStreamValues.Width / values.Length;

                    //Draw Graph
                    Polyline pLine = new Polyline();
                    pLine.MinHeight = 0;
                    pLine.MaxHeight = gridStreamValues.Height;
                    pLine.Stroke = Brushes.Wheat;
                    pLine.StrokeThickness = 2;
                    PointCollection pCollection = new PointCollection();
                    double width = 0;
                    for (int i = 0; i < values.Length; i++)
                    {
                        pCollection.Add(new Point(width, gridStreamValues.Height - ((values.ElementAt(i) - min) * height_multiplier)));
                        width += widthMulti;
                    }

                    pLine.Points = pCollection;

                    gridStreamValues.Children.Add(pLine);
                }

            }
            catch (ArgumentException exp)
            {

            }
        }

        /// <summary>
        /// Enter normalises the typed rate to the one Start would use, e.g. 1000 becomes 1250;
        /// values above SAMPLE_RATE become SAMPLE_RATE.
        /// </summary>
        private void tbStreamSampRate_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                int sampleRate;
                // Text that is not a whole number stays as typed; Start then marks it red.
                if (!Int32.TryParse(tbStreamSampRate.Text, out sampleRate))
                {
                    return;
                }
                if (sampleRate > SAMPLE_RATE)
                {
                    sampleRate = SAMPLE_RATE;
                }
                if (sampleRate < 0)
                {
                    sampleRate = 0;
                }

                m_streamSamplRate = SAMPLE_RATE / (double)sampleRate;
                int roundedSampleRate = SAMPLE_RATE / (int)m_streamSamplRate;
                tbStreamSampRate.Text = roundedSampleRate.ToString();
            }
        }

        /// <summary>
        /// Same normalisation as the Enter handler, applied when the box loses focus.
        /// </summary>
        private void tbStreamSampRate_LostFocus(object sender, RoutedEventArgs e)
        {
            int sampleRate;
            if (!Int32.TryParse(tbStreamSampRate.Text, out sampleRate))
            {
                return;
            }
            if (sampleRate > SAMPLE_RATE)
            {
                sampleRate = SAMPLE_RATE;
            }
            if (sampleRate < 0)
            {
                sampleRate = 0;
            }

            m_streamSamplRate = SAMPLE_RATE / (double)sampleRate;
            int roundedSampleRate = SAMPLE_RATE / (int)m_streamSamplRate;
            tbStreamSampRate.Text = roundedSampleRate.ToString();


        }

        /// <summary>
        /// Applies the chosen sensor XML and saves it as the default without the four-character XML
        /// folder prefix. If loading the file throws, the previous configuration stays in use and
        /// the error is swallowed.
        /// </summary>
        private void XMLFileChooser_onFileChooserClick_1(string _selectedValue)
        {

            try
            {
                m_xmlConf = new LaserSensorCore.Sensor.XMLConfigurations(xmlFileChooser.SelectedFile);
                setDefaultValuesFromSensorXml();
                m_xmlAppConf.DefaultXML = xmlFileChooser.SelectedFile.Remove(0, 4);
                m_xmlAppConf.writeXML();
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Only previews the highlighted file in the chooser; m_xmlConf is unchanged until a file
        /// is chosen.
        /// </summary>
        private void XMLFileChooser_onFileChooserSelectionChanged_1(string _selectedValue)
        {
            try
            {
                LaserSensorCore.Sensor.XMLConfigurations _xmlConf = new LaserSensorCore.Sensor.XMLConfigurations(xmlFileChooser.SelectedFile);

                xmlFileChooser.XMLValues = _xmlConf;

            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Refreshes the port list each time the combo box is clicked, so ports added after startup
        /// appear.
        /// </summary>
        private void serialConnector_onComboBoxClick()
        {
            serialConnector.ComPorts = SerialPort.GetPortNames();
        }

        /// <summary>
        /// Connect and disconnect toggle on m_connectedStatus. On success the Ethernet button is
        /// locked and the port is saved as the default.
        /// </summary>
        private void serialConnector_onSerialConnectButtonClick(ConnectionData _connection)
        {
            if (!m_connectedStatus)
            {
                try
                {
                    m_conData = _connection;
                    connectionDefaults();
                    ethernetConnector.ButtonEnabled = false;
                    serialConnector.ButtonContent = "Disconnected";
                    lblActiveConnection.Content = serialConnector.SelectedComPort;
                    m_xmlAppConf.DefaultCom = serialConnector.SelectedComPort;
                    m_xmlAppConf.writeXML();
                }
                catch (Exception e)
                {
                    // A connection that failed partway is stopped and the Sensor tab reset.
                    disconnectedSensorDefaults();
                }
            }
            else
            {
                disconnectedSensorDefaults();
            }
        }

        /// <summary>
        /// Ethernet counterpart of the serial handler. The connection label shows the IP and PORT,
        /// and a failure also tints the IP box with the error brush.
        /// </summary>
        private void ethernetConnector_onEthernetConnectButtonClick(ConnectionData _connection)
        {
            if (!m_connectedStatus)
            {
                try
                {
                    m_conData = _connection;
                    connectionDefaults();
                    serialConnector.ButtonEnabled = false;
                    ethernetConnector.ButtonContent = "Disconnect";
                    lblActiveConnection.Content = ethernetConnector.SelectedIP + ":" + PORT;
                    m_xmlAppConf.DefaultIP = ethernetConnector.SelectedIP;
                    m_xmlAppConf.writeXML();
                }
                catch (Exception ex)
                {
                    disconnectedSensorDefaults();
                    ethernetConnector.TextBoxBrush = WindowSettings.MicroStudioBrushes.errorBrush;
                }
            }
            else
            {
                disconnectedSensorDefaults();
            }
        }

        /// <summary>
        /// Converts an offset typed in the editor's unit to whole pixels, truncating, and saves it;
        /// 0.5 mm with SPIX_SIZE 14 gives 35.7 and so 35 px. The Y value is not used, and readings
        /// received after this carry the new offset.
        /// </summary>
        private void OffsetChanger_OnOffsetChange_1(double _offsetX, double _offsetY)
        {
            if (gridOffsetChanger.ActiveUnit == Units.Pixels)
            {
                m_offsetX = (int)_offsetX;
            }
            else if (gridOffsetChanger.ActiveUnit == Units.Milimeters)
            {
                m_offsetX = units_fromMM(_offsetX);
            }
            else if (gridOffsetChanger.ActiveUnit == Units.Inches)
            {
                m_offsetX = units_fromIN(_offsetX);
            }

            m_xmlAppConf.OffsetX = m_offsetX.ToString();
            m_xmlAppConf.writeXML();
        }

        /// <summary>
        /// The editor's unit choice becomes the window unit for every display.
        /// </summary>
        private void gridOffsetChanger_OnUnitChange(Units _unit)
        {
            m_activeUnit = _unit;
            afterUnitChange();
        }
    }
}
