/*
 * Draws one intensity profile as a red polyline on a transparent 940x640 canvas. Size and MaxValue
 * set the horizontal step and vertical scale, so both must be set before drawValues, which
 * replaces whatever was drawn before.
 */
namespace LaserSensorCore.Components
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class SensorProfileGraph : Canvas
    {
        private static int WIDTH = 940;
        private static int HEIGHT = 640;
        private int m_size;
        public int Size
        {
            get { return m_size; }
            set
            {
                m_size = value;
                // Horizontal units per sample: with Size 470 each sample sits 940 / 470 = 2 units
                // right of the previous one.
                multiplicatorX = this.Width / m_size;
            }
        }

        private int m_maxValue;
        public int MaxValue
        {
            get { return m_maxValue; }
            set
            {
                m_maxValue = value;
                // Vertical scale: with MaxValue 255, a byte of 255 maps to 255 * (640 / 255) = 640
                // units, the full height.
                maxMultplicator = this.Height / m_maxValue;
            }
        }
     
        public SensorProfileGraph()
        {
            this.Width = WIDTH;
            this.Height = HEIGHT;
            this.Background = null;
            maxMultplicator = this.Height / m_maxValue;
            multiplicatorX = this.Width / m_size;
        }

        private double maxMultplicator;
        private double multiplicatorX;
        private double shift;
        private Polyline l;
        private PointCollection points;
        public void drawValues(ref byte[] _values)
        {
            this.Children.Clear();
            shift = 0;
            l = new Polyline();
            points = new PointCollection();
            l.Stroke = Brushes.Red;
            l.StrokeThickness = 1;
            for(int i=0;i<_values.Length;i++)
            {
                // Canvas Y grows downward, so the value is subtracted from the height: 0 lands on
                // the bottom edge (y = 640) and larger values rise toward the top.
                points.Add(new Point(shift, HEIGHT - (_values[i] * maxMultplicator)));
                shift += multiplicatorX;
            }
            l.Points = points;
            this.Children.Add(l);
            l = null;
            points = null;
        }

    }
}
