using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LaserSensorCore.Sensor;

namespace LaserSensorCore.Components
{
    /// <summary>
    /// Interaction logic for ModeUnit.xaml
    /// </summary>
    public partial class ModeUnit : Grid
    {
        public delegate void OnModeUnitClickHandler(Mode _mode);
        public event OnModeUnitClickHandler onModeUnitClick;
        Mode m_mode;

        public Mode Mode
        {
            get
            {
                return m_mode;
            }
            set
            {
                m_mode = value;
            }
        }

        public Brush ModeLabelColor 
        {
            get
            {
                return lblModeName.Foreground;
            }
            set
            {
                lblModeName.Foreground = value;
            }
        }

        public ModeUnit(Mode _mode)
        {
            InitializeComponent();
            m_mode = _mode;
            lblModeName.Content = _mode.LongName;
        }

        /// <summary>
        /// Both the grid and the label raise the click; with preview events the grid handler runs
        /// first and marks the event handled, so the label's handler does not notify a second time.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (onModeUnitClick != null)
            {
                onModeUnitClick(m_mode);
            }
            e.Handled = true;
        }

        private void lblModeName_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (onModeUnitClick != null)
            {
                onModeUnitClick(m_mode);
            }
        }
    }
}
