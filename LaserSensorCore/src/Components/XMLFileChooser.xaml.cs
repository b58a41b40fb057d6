/*
 * Panel for choosing a configuration file from a combo box and showing its parsed values and
 * version strings. The owner fills Files, subscribes to onFileChooserClick (raised by the apply
 * button or requestFileClick) and onFileChooserSelectionChanged (raised on each selection change),
 * and assigns XMLValues to fill the detail labels; both events carry the selected file name.
 */
using System.Windows;
using System.Windows.Controls;

using LaserSensorCore.Sensor;

namespace LaserSensorCore.Components
{
    public partial class XMLFileChooser : Grid
    {
        public delegate void OnFileChooserClickHandler(string _selectedValue);
        public event OnFileChooserClickHandler onFileChooserClick;
        public delegate void OnFileChooserSelectionChanged(string _selectedValue);
        public event OnFileChooserSelectionChanged onFileChooserSelectionChanged;


        public XMLFileChooser()
        {
            InitializeComponent();
       
        }

        public bool ButtonEnabled
        {
            get { return btnApplyFile.IsEnabled; }
            set { btnApplyFile.IsEnabled = value; }
        }
 
        public string[] Files
        {
            get { return (string[])cbFileChooser.ItemsSource; }
            set { cbFileChooser.ItemsSource = value; }
        }

        public string SelectedFile
        {
            get { return (string)cbFileChooser.SelectedValue; }
            // Assigning a different value changes the selection, which also raises
            // onFileChooserSelectionChanged.
            set { cbFileChooser.SelectedValue = value; }
        }

        public string FWVersion
        {
            // Reading throws if the label's Content is null.
            get {return lblFWVersion.Content.ToString(); }
            set { lblFWVersion.Content = value; }
        }
        public string SWVersion
        {
            get { return lblSWVersion.Content.ToString(); }
            set { lblSWVersion.Content = value; }
        }

        public XMLConfigurations XMLValues
        {
            get 
            {
                return null;
            }
            set
            {
                // The assigned value must not be null, since every label reads a field from it;
                // the user range is joined into one "From: x  To: y" text.
                lblXmlSensorList.Content = value.SENSOR_LIST_string;
                lblXmlSignalRead.Content = value.SIGNAL_READ;
                lblXmlEthActive.Content = value.ETH_ENABLED;
                lblXmlDataBytes.Content = value.DATA_BYTES;
                lblXmlSignal.Content = value.SIGNAL_string;
                lblXmlMode.Content = value.MODE_LIST_string;
                lblXmlPixelSize.Content = value.SPIX_SIZE;
                lblXmlPixelRange.Content = value.SPIX_RANGE;
                lblXmlBaudSpeed.Content = value.BAUD_RATE;
                lblXmlEepromRW.Content = value.EEPROM_RW;
                lblXmlEepromPar.Content = value.EEPROM_PAR_string;
                lblXmlEepromUser.Content = "From: " + value.USER_LOW + "  To: " + value.USER_HIGH;
            }
        }

        public void requestFileClick()
        {
            // Null sender and arguments are enough because the handler reads only SelectedFile.
            btnApplyFile_Click(null, null);
        }

        private void btnApplyFile_Click(object sender, RoutedEventArgs e)
        {
            if (onFileChooserClick != null)
            {
                onFileChooserClick(SelectedFile);
            }
        }

        private void cbFileChooser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (onFileChooserSelectionChanged != null)
            {
                onFileChooserSelectionChanged(SelectedFile);
            }
        }
    }
}
