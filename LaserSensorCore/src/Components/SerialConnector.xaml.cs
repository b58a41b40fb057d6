/*
 * Serial connection panel with a combo box of port names and a connect button. Clicking the
 * button, pressing Enter in the combo box, or calling requestConnect all raise
 * onSerialConnectButtonClick with a serial ConnectionData built from the selected port and
 * BaudSpeed. Opening the drop-down raises onComboBoxClick, where a subscriber can refresh
 * ComPorts.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using LaserSensorCore.Connections;

namespace LaserSensorCore.Components
{
    public partial class SerialConnector : Grid
    {
        public delegate void OnComboBoxClickHandler();
        public event OnComboBoxClickHandler onComboBoxClick;

        public delegate void OnSerialConnectButtonClickHandler(ConnectionData _connection);
        public event OnSerialConnectButtonClickHandler onSerialConnectButtonClick;
        public string[] ComPorts  
        {
            get { return (string[])cbComPort.ItemsSource; }
            set { cbComPort.ItemsSource = value; }
        }

        public string DefaultComPort
        {
            get { return cbComPort.Text; }
            set { cbComPort.Text = value; }
        }

        public string SelectedComPort
        {
            // Null when no port is selected, and that null is passed on in the ConnectionData.
            get { return (string)cbComPort.SelectedValue; }
        }

        private int m_baudSpeed;
        /// <summary>
        /// Held only to be passed into ConnectionData on the next connect request.
        /// </summary>
        public int BaudSpeed
        {
            get { return m_baudSpeed; }
            set { m_baudSpeed = value; }
        }

        public bool ButtonEnabled
        {
            get { return btnSerialConnect.IsEnabled; }
            set { btnSerialConnect.IsEnabled = value; }
        }

        public string ButtonContent
        {
            get { return btnSerialConnect.Content.ToString(); }
            set { btnSerialConnect.Content = value; }
        }

        public SerialConnector()
        {
            InitializeComponent();
        }

        public void requestConnect()
        {
            // The click handler ignores its sender and arguments, so passing null for both is
            // enough to run it.
            btnSerialConnect_Click(null, null);
        }

        private void btnSerialConnect_Click(object sender, RoutedEventArgs e)
        {
                if (onSerialConnectButtonClick != null)
                {
                    onSerialConnectButtonClick(new ConnectionData(ConnectionType.Type_SERIAL, SelectedComPort, m_baudSpeed));
                }
        }

        private void cbComPort_DropDownOpened(object sender, EventArgs e)
        {
            if (onComboBoxClick != null)
            {
                onComboBoxClick();
            }
        }

        private void cbComPort_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSerialConnect_Click(null,null);
            }
        }

    }
}
