/*
 * A window whose label shows the text passed to its constructor, set once the XAML components are
 * loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LaserSensorCore.Components
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow(String _text)
        {
            InitializeComponent();
            lblText.Content = _text;
        }
    }
}
