/*
 * A horizontal row of ModeUnit controls, built from a list of Mode objects. It forwards each
 * unit's click to onModeClick, and setActiveColor highlights the unit whose ModeNumber matches.
 * Call processModes before setActiveColor, because the cast there expects every child to be a
 * ModeUnit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using LaserSensorCore.Sensor;

namespace LaserSensorCore.Components
{
    /// <summary>
    /// Interaction logic for ModeChooser.xaml
    /// </summary>
    public partial class ModeChooser : Grid
    {
        public delegate void OnModeClickHandler(Mode _mode);
        public event OnModeClickHandler onModeClick;
        SolidColorBrush brushActive = Brushes.White;
        SolidColorBrush brushNonActive = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,95,95,95));
        
        private static int HEIGHT = 50;

        public ModeChooser()
        {
            InitializeComponent();
        }

        public void setActiveColor(int _modeNum)
        {
            foreach (UIElement element in Children)
            {
                // The only children processModes adds are ModeUnits, so this cast holds as long as
                // nothing else adds children.
                ModeUnit mode = (ModeUnit)element;
                if (mode.Mode.ModeNumber == _modeNum)
                {
                    mode.ModeLabelColor = brushActive;
                }
                else
                {
                    mode.ModeLabelColor = brushNonActive;
                }
            }
        }

        /// <summary>
        /// Clearing the children removes the old units together with their click subscriptions
        /// before the new row is built.
        /// </summary>
        public void processModes(List<Mode> _modes)
        {
            Children.Clear();

            int width = (int)Width/_modes.Count;

            for (int i = 0; i < _modes.Count; i++)
            {
                ModeUnit mode = new ModeUnit(_modes.ElementAt(i));
                mode.Width = width;
                mode.Height = HEIGHT;
                // The left margin is width*2*i minus (900 - width). For example, Width 1800 with 3
                // modes gives width 600 and margins -300, 900 and 2100.
                mode.Margin = new Thickness(width * i * 2 - ((1800 / 2) - width), 0, 0, 0);
                mode.onModeUnitClick += new ModeUnit.OnModeUnitClickHandler(modeUnit_onModeUnitClick);
                Children.Add(mode);
            }
        }

        void modeUnit_onModeUnitClick(Mode _mode)
        {
            if (onModeClick != null)
            {
                onModeClick(_mode);
            }
        }
    }
}
