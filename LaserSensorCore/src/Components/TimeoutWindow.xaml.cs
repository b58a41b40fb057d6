/*
 * A dialog window closed by its close button or by pressing Enter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace LaserSensorCore.Components
{
    public partial class TimeoutWindow : Window
    {
        public TimeoutWindow()
        {
            InitializeComponent();
        }

        private void btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Keys other than Enter are not passed on to the base OnKeyDown handling.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnCloseWindow_Click(null, null);
            }
        }

    }
}
