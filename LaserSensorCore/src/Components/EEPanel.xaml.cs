/*
 * An editor panel for one EEPROMPar value held as 1, 2 or 4 bytes and edited as text. The Value
 * setter turns bytes into text: a plain number, a big-endian 16-bit number, or dotted four-part
 * form. The Value getter turns the text back into bytes, choosing the form by the parameter's
 * Size. EEPROMParametter has to be set before Value is read or isCorrect is called, because both
 * read its Size. Call isCorrect first, because it runs the same parses without throwing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LaserSensorCore.Sensor;
using System.Net;

namespace LaserSensorCore.Components
{
    /// <summary>
    /// Interaction logic for EEPanel.xaml
    /// </summary>
    public partial class EEPanel : Grid
    {
        /// <summary>
        /// The minimum and maximum fields are declared but not read by any code here.
        /// </summary>
        int m_minValue, m_maxValue;
        EEPROMPar m_ePar;
        Byte[] m_value;

        public EEPanel()
        {
            InitializeComponent();
        }

        public EEPROMPar EEPROMParametter 
        {
            get
            {
                return m_ePar;
            }
            set
            {
                m_ePar = value;
                lblMain.Content = m_ePar.Name;
            }
        }

        /// <summary>
        /// The setter picks the form from the array's length, while the getter picks it from the
        /// parameter's Size, so the two agree only when they match.
        /// </summary>
        public Byte[] Value 
        {
            get
            {
                return processOutput();
            }
            set
            {
                processInput(value);
            }
        }
        
        private void processInput(Byte[] _value)
        {
            // An array of any length other than 1, 2 or 4 leaves the text box unchanged.
            if (_value.Length == 1)
            {
                tbMain.Text = _value[0].ToString();
            }

            if (_value.Length == 2)
            {
                // The first byte is the high byte, for example {1, 44} gives 1*256+44 = 300.
                tbMain.Text = (_value[0] * 256 + _value[1]).ToString();
            }

            if (_value.Length == 4)
            {
                tbMain.Text = _value[0] + "." + _value[1] + "." + _value[2] + "." + _value[3];
            }
        }

        /// <summary>
        /// Parse failures are not caught here and reach the caller of Value. A Size other than 1, 2
        /// or 4 returns null.
        /// </summary>
        private Byte[] processOutput()
        {
            Byte[] value = null;
            if (m_ePar.Size == 1)
            {
                value = new byte[1];
                value[0] = Byte.Parse(tbMain.Text);
            }
            else if (m_ePar.Size == 2)
            {
                value = new byte[2];
                // Parsing as UInt16 takes the whole range that processInput shows, 0..65535.
                int tmp = UInt16.Parse(tbMain.Text);
                // This reverses processInput, for example 300 gives 300/256 = 1 and 300%256 = 44,
                // which is {1, 44}.
                value[0] = (Byte)(tmp / 256);
                value[1] = (Byte)(tmp % 256);
            }
            else if (m_ePar.Size == 4)
            {
                IPAddress idAddr = IPAddress.Parse(tbMain.Text);
                value = idAddr.GetAddressBytes();
            }
            return value;
        }

        /// <summary>
        /// This method has a side effect: it paints gridError red when the text does not parse, and
        /// clears the background when it does.
        /// </summary>
        public Boolean isCorrect()
        {
            bool correct = false;
            if (m_ePar.Size == 1)
            {
                try
                {
                    Byte.Parse(tbMain.Text);
                    correct = true;
                }
                catch (Exception) { correct = false; }
            }
            
            if (m_ePar.Size == 2)
            {
                try
                {
                    UInt16.Parse(tbMain.Text);
                    correct = true;
                }
                catch (Exception) { correct = false; }
            }

            // A Size other than 1, 2 or 4 matches none of these checks, so the result stays false
            // and the panel is marked red.
            if (m_ePar.Size == 4)
            {
                try
                {
                    IPAddress.Parse(tbMain.Text);
                    correct = true;
                }
                catch (Exception) { correct = false; }
            }

            if (!correct)
            {
                gridError.Background = Brushes.Red;
            }
            else
            {
                gridError.Background = null;
            }

            return correct;
        }
    }
}
