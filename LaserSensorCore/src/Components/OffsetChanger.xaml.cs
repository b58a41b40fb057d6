/*
 * A panel for X/Y offsets and a choice of three units. Clicks on the unit grids raise OnUnitChange
 * and highlight the chosen one. An apply from the button, the Return key or requestApply parses
 * both offset boxes and raises OnOffsetChange. YActive shows or hides the Y box and moves the X
 * controls to match. ActiveUnit sets the highlight from code without raising any event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LaserSensorCore.Sensor;

namespace LaserSensorCore.Components
{
    /// <summary>
    /// Interaction logic for OffsetChanger.xaml
    /// </summary>
    public partial class OffsetChanger : Grid
    {
        public delegate void onUnitChangeHandler(Units _unit);
        public delegate void onOffsetChangeHandler(double _offsetX, double _offsetY);
        public event onUnitChangeHandler OnUnitChange;
        public event onOffsetChangeHandler OnOffsetChange;
        /// <summary>
        /// The Y box starts with this flag false, but its visibility and the X margins change only
        /// when the YActive setter runs.
        /// </summary>
        bool m_yActive = false;
        Units m_activeUnit;

        public OffsetChanger()
        {
            InitializeComponent();
        }

        public Boolean YActive 
        {
            get
            {
                return m_yActive;
            }
            set
            {
                if (value)
                {
                    m_yActive = true;
                    lblYOffset.Visibility = Visibility.Visible;
                    tbYOffset.Visibility = Visibility.Visible;
                    // With Y shown, the X label and box move left to 320/400 to make room. With Y
                    // hidden, they sit at 560/640.
                    lblXOffset.Margin = new Thickness(320,0,0,0);
                    tbXOffset.Margin = new Thickness(400, 0, 0, 0);
                }
                else
                {
                    m_yActive = false;
                    lblYOffset.Visibility = Visibility.Collapsed;
                    tbYOffset.Visibility = Visibility.Collapsed;
                    lblXOffset.Margin = new Thickness(560, 0, 0, 0);
                    tbXOffset.Margin = new Thickness(640, 0, 0, 0);
                }
            }
        }

        public Units ActiveUnit
        {
            get
            {
                return m_activeUnit;
            }
            set
            {
                m_activeUnit = value;

                // A value outside these three cases is still stored, but it leaves every highlight
                // as it was.
                switch(value)
                {
                    case Units.Pixels : 
                        {
                            gridPX.setActiveColor();
                            gridMM.setNonActiveColor();
                            gridIN.setNonActiveColor();
                        }
                        break;
                    case Units.Milimeters:
                        {
                            gridPX.setNonActiveColor();
                            gridMM.setActiveColor();
                            gridIN.setNonActiveColor();
                        }
                        break;
                    case Units.Inches:
                        {
                            gridPX.setNonActiveColor();
                            gridMM.setNonActiveColor();
                            gridIN.setActiveColor();
                        }
                        break;
                }
            }
        }

        public String OffsetX 
        {
            get
            {
                return tbXOffset.Text;
            }
            set
            {
                tbXOffset.Text = value;
            }
        }

        public String OffsetY
        {
            get
            {
                return tbYOffset.Text;
            }
            set
            {
                tbYOffset.Text = value;
            }
        }

        /// <summary>
        /// Each unit handler stores a fixed unit, passes the received _unit to subscribers, and
        /// repaints the highlight only after the subscribers return.
        /// </summary>
        private void gridPX_OnUnitClick(Units _unit)
        {
            m_activeUnit = Units.Pixels;
            if (OnUnitChange != null)
            {
                OnUnitChange(_unit);
            }
            gridPX.setActiveColor();
            gridMM.setNonActiveColor();
            gridIN.setNonActiveColor();
        }

        private void gridMM_OnUnitClick(Units _unit)
        {
            m_activeUnit = Units.Milimeters;
            if (OnUnitChange != null)
            {
                OnUnitChange(_unit);
            }
            gridPX.setNonActiveColor();
            gridMM.setActiveColor();
            gridIN.setNonActiveColor();
        }

        private void gridIN_OnUnitClick(Units _unit)
        {
            m_activeUnit = Units.Inches;
            if (OnUnitChange != null)
            {
                OnUnitChange(_unit);
            }
            gridPX.setNonActiveColor();
            gridMM.setNonActiveColor();
            gridIN.setActiveColor();
        }

        /// <summary>
        /// The handler ignores its sender and args, so a null call from code behaves the same as a
        /// real click.
        /// </summary>
        public void requestApply()
        {
            btnApplyOffsets_PreviewMouseLeftButtonDown(null, null);
        }

        private void tbXOffset_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnApplyOffsets_PreviewMouseLeftButtonDown(null, null);
            }
        }

        private void tbYOffset_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnApplyOffsets_PreviewMouseLeftButtonDown(null, null);
            }
        }

        /// <summary>
        /// The Y text is parsed even when YActive is false, so the hidden box must still hold a
        /// number. Otherwise the apply fails and both boxes turn red. Double.Parse reads the text
        /// using the current culture's number format.
        /// </summary>
        private void btnApplyOffsets_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                double offsetX = Double.Parse(tbXOffset.Text);
                double offsetY = Double.Parse(tbYOffset.Text);
                // Both boxes turn white before subscribers run. An exception thrown by a
                // subscriber is caught below, and both boxes are turned red again.
                tbXOffset.Foreground = Brushes.White;
                tbYOffset.Foreground = Brushes.White;
                if (OnOffsetChange != null)
                {
                    OnOffsetChange(offsetX, offsetY);
                }
            }
            catch (Exception ex)
            {
                // The X and Y boxes are marked together, so a bad value in one box turns both red.
                tbXOffset.Foreground = Brushes.Red;
                tbYOffset.Foreground = Brushes.Red;
            }
        }
    }
}
