/*
 * A clickable label that shows the abbreviation of one measuring unit and reports that unit when
 * clicked. The owner sets ActtiveUnit to pick the unit and its text, subscribes to OnUnitClick,
 * and calls setActiveColor or setNonActiveColor to highlight it; it starts in the non-active gray.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using LaserSensorCore.Sensor;

namespace LaserSensorCore.Components
{
    /// <summary>
    /// Interaction logic for OffsetChangerItem.xaml
    /// </summary>
    public partial class OffsetChangerItem : Grid
    {
        /// <summary>
        /// Subscribers receive the unit this item stands for, not the label text.
        /// </summary>
        public delegate void onUnitCLickHandler(Units _unit);
        public event onUnitCLickHandler OnUnitClick;

        private SolidColorBrush brushActive = Brushes.White;
        /// <summary>
        /// Opaque dark gray (equal red, green and blue), shown while the item is not highlighted.
        /// </summary>
        private SolidColorBrush brushNonActive = new SolidColorBrush(Color.FromArgb(255, 95, 95, 95));

        public OffsetChangerItem()
        {
            InitializeComponent();
            lblUnit.Foreground = brushNonActive;
        }
        private Units m_acttiveUnit;

        public Units ActtiveUnit
        {
            get { return m_acttiveUnit; }
            set 
            { 
                m_acttiveUnit = value;
                // Only Pixels, Milimeters and Inches change the label; any other Units value is
                // stored but leaves the previous text in place.
                if (m_acttiveUnit == Units.Pixels)
                {
                    lblUnit.Content = "px";
                }
                else if (m_acttiveUnit == Units.Milimeters)
                {
                    lblUnit.Content = "mm";
                }
                else if (m_acttiveUnit == Units.Inches)
                {
                    lblUnit.Content = "in";
                }
            }
        }

        public void setActiveColor()
        {
            lblUnit.Foreground = brushActive;
        }
        public void setNonActiveColor()
        {
            lblUnit.Foreground = brushNonActive;
        }

        /// <summary>
        /// Both mouse handlers raise OnUnitClick with the stored unit, and only when something has
        /// subscribed.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (OnUnitClick != null)
            {
                OnUnitClick(m_acttiveUnit);
            }
        }

        private void lblUnit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnUnitClick != null)
            {
                OnUnitClick(m_acttiveUnit);
            }
        }
    }
}
