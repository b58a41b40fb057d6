/*
 * Draws the backdrop of the profile display on a black 940x640 canvas: a 4 by 4 grid, a small axis
 * indicator with INTENSITY and PIXEL captions, a blue threshold polyline built from BasicGraph,
 * and a legend. Size and MaxValue set the same scale factors SensorProfileGraph uses, so the
 * threshold line matches the red profile drawn there. Each drawBasicGraph call clears the canvas
 * and rebuilds all of it, and assigning BasicGraph triggers that redraw at once.
 */
namespace LaserSensorCore.Components
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;


    using LaserSensorCore.Sensor;

    public class SensorProfileGraphBasic : Canvas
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
                multiplicatorX = this.Width / m_size;
                // Changing Size discards earlier threshold data for a zero-filled array of the new
                // length, which draws as a flat line along the bottom edge.
                basicGraph = new byte[m_size];
            }
        }

        private byte[] basicGraph;
        public byte[] BasicGraph
        {
            get { return basicGraph; }
            set 
            { 
                basicGraph = value;
                // The redraw runs immediately, so Size and MaxValue should already be set; a null
                // array throws when its Length is read.
                drawBasicGraph();
            }
        }

        private int m_maxValue;
        public int MaxValue
        {
            get { return m_maxValue; }
            set
            {
                m_maxValue = value;
                maxMultplicator = this.Height / m_maxValue;
            }
        }

        public SensorProfileGraphBasic()
        {
            this.Width = WIDTH;
            this.Height = HEIGHT;
            this.Background = Brushes.Black;
            maxMultplicator = this.Height / m_maxValue;
            multiplicatorX = this.Width / m_size;
            // Only the grid and axis indicator are drawn here; the legend and threshold line first
            // appear in drawBasicGraph.
            drawBasis();
        }

        private void drawLine(double _X1, double _X2, double _Y1, double _Y2)
        {
            Line l = new Line();
            l.Stroke = Brushes.White;
            l.StrokeThickness = 0.25;
            l.X1 = _X1;
            l.X2 = _X2;
            l.Y1 = _Y1;
            l.Y2 = _Y2;

            this.Children.Add(l);
        }

        /// <summary>
        /// Draws one solid gray stroke of the axis indicator, heavier than the faint white grid
        /// lines from drawLine.
        /// </summary>
        private void labelBasis(int _X1, int _Y1, int _X2, int _Y2)
        {
            Line l = new Line();
            l.X1 = _X1;
            l.Y1 = _Y1;
            l.X2 = _X2;
            l.Y2 = _Y2;
            l.Stroke = Brushes.Gray;
            l.StrokeThickness = 1;
            this.Children.Add(l);
        }

        private void drawBasis()
        {
            int vertikalCount = 4;
            int horizontalCount = 4;

            // Integer division puts rows at y = 0, 160, 320, 480 and 640; count + 1 lines include
            // both outer edges. Columns land at x = 0, 235, 470, 705 and 940.
            for (int i = 0; i < vertikalCount + 1; i++)
            {
                drawLine(0, WIDTH, (HEIGHT / vertikalCount * i), (HEIGHT / vertikalCount * i));
            }

            for(int i=0;i<horizontalCount+1;i++)
            {
                drawLine((WIDTH / horizontalCount * i), (WIDTH / horizontalCount * i), 0, HEIGHT); 
            }

            int originY = HEIGHT-20;
            int originX = 20;
            int arrowSize = 5;
            int armLength = 30;
            // The indicator starts at (20, 620): a 30-unit arm to the right and one upward, each
            // tipped by two 5-unit strokes forming an arrowhead.
            labelBasis(originX, originY, originX + armLength, originY);
            labelBasis(originX, originY, originX, originY - armLength);
            labelBasis(originX - arrowSize, originY + arrowSize - armLength, originX, originY - armLength);
            labelBasis(originX + arrowSize, originY + arrowSize - armLength, originX, originY - armLength);
            labelBasis(originX + armLength - arrowSize, originY - arrowSize, originX + armLength, originY);
            labelBasis(originX + armLength - arrowSize, originY + arrowSize, originX + armLength, originY);
            Label lblInt = new Label();
            lblInt.Content = "INTENSITY";
            lblInt.Margin = new Thickness(originX-15, originY-40, 0, 0);
            lblInt.Foreground = Brushes.Gray;
            // Rotating by -90 degrees makes the caption read bottom-to-top beside the upward arm.
            lblInt.RenderTransform = new RotateTransform(-90);


            Label lblX = new Label();
            lblX.Content = "PIXEL";
            lblX.Margin = new Thickness(originX+40, originY-15, 0,0);
            lblX.Foreground = Brushes.Gray;

            this.Children.Add(lblX);
            this.Children.Add(lblInt);

        }

        private void drawLabels()
        {
            Label lblThreshold = new Label();
            Label lblProfile = new Label();
            lblThreshold.Content = "Threshold";
            lblProfile.Content = "Intensity Profile";
            // Legend colors match the lines: DodgerBlue for the threshold here, red for the
            // profile in SensorProfileGraph.
            lblThreshold.Foreground = Brushes.DodgerBlue;
            lblProfile.Foreground = Brushes.Red;
            lblThreshold.FontSize = 15;
            lblProfile.FontSize = 15;
            lblThreshold.Margin = new Thickness(20, 50, 0, 0);
            lblProfile.Margin = new Thickness(20, 20, 0, 0);

            this.Children.Add(lblThreshold);
            this.Children.Add(lblProfile);

        }

        public void drawBasicGraph()
        {

            // Clearing also removes the earlier threshold line and legend, so the grid is redrawn
            // before the new line.
            this.Children.Clear();
            drawBasis();
            shift = 0;
            l = new Polyline();
            points = new PointCollection();
            l.Stroke = Brushes.DodgerBlue;
            l.StrokeThickness = 0.5;
            for (int i = 0; i < basicGraph.Length; i++)
            {
                points.Add(new Point(shift, HEIGHT - (basicGraph[i] * maxMultplicator)));
                shift += multiplicatorX;
            }
            l.Points = points;
            this.Children.Add(l);
            l = null;
            points = null;
            // These repeat the grid's outer vertical edges so they sit above the threshold line.
            drawLine(0, 0, 0, HEIGHT);
            drawLine(WIDTH , WIDTH  , 0, HEIGHT);
            drawLabels();
        }

        private double maxMultplicator;
        private double multiplicatorX;
        private double shift;
        private Polyline l;
        private PointCollection points;
    }
}
