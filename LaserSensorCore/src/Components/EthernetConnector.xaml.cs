/*
 * A connect bar that turns the typed IP address and the stored Port into a LAN ConnectionData and
 * passes it to subscribers of onEthernetConnectButtonClick. A connect can start from a button
 * click, the Return key in the address box, or requestConnect. The address text turns white after
 * a successful raise and red when parsing or a subscriber throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Net;
using LaserSensorCore.Connections;

namespace LaserSensorCore.Components
{
    /// <summary>
    /// Interaction logic for EthernetConnector.xaml
    /// </summary>
    public partial class EthernetConnector : Grid
    {
        public delegate void OnEthernetConnectButtonClickHandler(ConnectionData _connection);
        public event OnEthernetConnectButtonClickHandler onEthernetConnectButtonClick;
        /// <summary>
        /// Port is 0 until the Port property is set, and that value goes into every ConnectionData
        /// made here.
        /// </summary>
        int m_port;

        public string SelectedIP 
        {
            get
            {
                return tbIPAddress.Text;
            }
            set
            {
                tbIPAddress.Text = value;
            }
        }

        public Boolean ButtonEnabled
        {
            get
            {
                return btnEthernetConnect.IsEnabled;
            }
            set
            {
                btnEthernetConnect.IsEnabled = value;
            }
        }

        public String ButtonContent 
        {
            get
            {
                return btnEthernetConnect.Content.ToString();
            }
            set
            {
                btnEthernetConnect.Content = value;
            }
        }

        public int Port 
        {
            get
            {
                return m_port;
            }
            set
            {
                m_port = value;
            }
        }

        public EthernetConnector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler does not read its sender or event args, so passing null is enough to run a
        /// connect from code.
        /// </summary>
        public void requestConnect()
        {
            btnEthernetConnect_Click(null, null);
        }
        
        public System.Windows.Media.Brush TextBoxBrush
        {
            set
            {
                tbIPAddress.Foreground = value;
            }
        }

        /// <summary>
        /// If IPAddress.Parse throws, the event is not raised. An exception from a subscriber is
        /// caught here too, so it also shows as a red address.
        /// </summary>
        private void btnEthernetConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (onEthernetConnectButtonClick != null)
                {
                    onEthernetConnectButtonClick(new ConnectionData(ConnectionType.Type_LAN, IPAddress.Parse(tbIPAddress.Text), m_port));
                }
                // The address turns white only after the event and its subscribers return without
                // an exception.
                tbIPAddress.Foreground = Brushes.White;
            }
            catch (Exception ex)
            {
                tbIPAddress.Foreground = Brushes.Red;
            }
        }

        private void tbIPAddress_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnEthernetConnect_Click(null, null);
            }
        }
    }
}
