/*
 * Draws a fixed 900 by 300 canvas that plots a history of values in queue order, with a light
 * grid, two white limit lines with labels and a faint green band between them. Each drawValues
 * call clears the canvas and redraws the grid. It then scales the view around the current LowLimit
 * and HighLimit, calls drawLimits, and adds the value polyline, the band and the edge lines.
 * LowLimit, HighLimit, Max, ActiveUnit and XmlConf are shared state read during drawing, so they
 * need setting before drawValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LaserSensorCore.Sensor;
using MicroStudio.WindowSettings;

namespace MicroStudio.Components
{
    //Class to show values in graph value vs mesure time
    class GraphHistory : Canvas
    {
        //MAIN VARS
        private int m_maxValue;
        private int m_lowLimit = Int32.MinValue;
        private int m_highLimit = Int32.MaxValue;
        private Units m_activeUnit;
        private XMLConfigurations m_xmlConf;

        private static int WIDTH = 900;
        private static int HEIGHT = 300;
        /// <summary>
        /// drawValues skips this many entries at the head of the queue, so they never reach the
        /// plot.
        /// </summary>
        private static int IGNORED_VALUES = 5; //Number of values to ignore

        //LOCALS
        private Polyline l;
        private PointCollection points;

        //OPTIONAL
        public int LowLimit{
            get {return m_lowLimit;}
            set { m_lowLimit = value; }
        }
        public int HighLimit{
            get { return m_highLimit; }
            set { m_highLimit = value; }
        }
        public Units ActiveUnit
        {
            get { return m_activeUnit; }
            set { m_activeUnit = value; }
        }

        public GraphHistory()
        {
            this.Width = WIDTH;
            this.Height = HEIGHT;

            this.MinHeight = 0;
            this.MinWidth = 0;
            this.MaxWidth = WIDTH;
            this.MaxHeight = HEIGHT;

            // m_maxValue is still 0 here, so this replaces the Int32.MaxValue initializer and
            // HighLimit reads 0 until it is set.
            this.m_highLimit = this.m_maxValue;
            this.drawBasis();
        }

        public int Max 
        {
            get { return m_maxValue; }
            // The setter stores one more than given, so Max = 1000 reads back 1001, and 1001 is
            // the cap drawValues uses for the top of the view.
            set { m_maxValue = value + 1; }
        }
        public XMLConfigurations XmlConf
        {
            get { return m_xmlConf; }
            set { m_xmlConf = value; }
        }

        private void drawLine(double _X1, double _X2, double _Y1, double _Y2)
        {
            Line line = new Line();
            line.Stroke = Brushes.LightGray;
            line.StrokeThickness = 0.25;
            line.X1 = _X1;
            line.X2 = _X2;
            line.Y1 = _Y1;
            line.Y2 = _Y2;
            this.Children.Add(line);
        }

        private void drawBasis()
        {
            //Draw basis
            int numRowDivisions = 4;
            int numColumnDivisions = 3;

            for (int i = 0; i < numRowDivisions + 1; i++)
            {
                // Integer division puts rows every 300 / 4 = 75 units (0, 75, 150, 225, 300) and
                // columns every 900 / 3 = 300 units (0, 300, 600, 900), so the last line of each
                // set lies on the far edge.
                this.drawLine(0, WIDTH, HEIGHT / numRowDivisions * i, HEIGHT / numRowDivisions * i);
            }
            for (int i = 0; i < numColumnDivisions + 1; i++)
            {
                this.drawLine(WIDTH / numColumnDivisions * i, WIDTH / numColumnDivisions * i, 0, HEIGHT);
            }
        }

        public void resetGraph()
        {
            this.Children.Clear();
            this.drawBasis();
        }

        //F: Draw limits in values upper and lower. 
        public void drawLimits(double _multiplicator, double _lowLimitPos, double _highLimitPos)
        {
            Line lowLine = new Line();
            Line highLine = new Line();
            Label lowLabel = new Label();
            Label highLabel = new Label();
            
            
            //Lables
            lowLabel.Foreground = Brushes.White;
            highLabel.Foreground = Brushes.White;

            // Any unit other than the three handled here leaves both labels empty.
            if(this.m_activeUnit == Units.Pixels){
                lowLabel.Content = m_lowLimit.numberToString_fixedZeros()+"  px"; 
                highLabel.Content = m_highLimit.numberToString_fixedZeros() + "  px";
            }
            else if (this.m_activeUnit == Units.Milimeters)
            {
                // Millimetres are the limit times XmlConf.SPIX_SIZE over 1000, so XmlConf must be
                // set for this branch and the inch one; limit 500 with SPIX_SIZE 14 gives 7.000
                // mm, and the inch branch turns that into 0.2756 in.
                double low = m_lowLimit * m_xmlConf.SPIX_SIZE / 1000.0;
                double high = m_highLimit * m_xmlConf.SPIX_SIZE / 1000.0;
                lowLabel.Content = low.numberToThreeDecimals() + "  mm";
                highLabel.Content = high.numberToThreeDecimals() + "  mm";
            }
            else if (this.m_activeUnit == Units.Inches)
            {
                double low = m_lowLimit * m_xmlConf.SPIX_SIZE / 1000.0 / 25.4;
                double high = m_highLimit * m_xmlConf.SPIX_SIZE / 1000.0 / 25.4;
                lowLabel.Content = low.numberToFourDecimals() + "  in";
                highLabel.Content = high.numberToFourDecimals() + "  in";
            }

            // The low label starts 30 units above its line and the high label starts at its line,
            // so both texts sit between the two lines when the band is tall enough.
            lowLabel.Margin = new Thickness(10, _lowLimitPos - 30, 0, 0);
            highLabel.Margin = new Thickness(10, _highLimitPos, 0, 0);

            this.Children.Add(lowLabel);
            this.Children.Add(highLabel);


            //Lines
            lowLine.X1 = 0;
            lowLine.X2 = WIDTH;
            lowLine.Y1 = _lowLimitPos;
            lowLine.Y2 = _lowLimitPos;

            highLine.X1 = 0;
            highLine.X2 = WIDTH;
            highLine.Y1 = _highLimitPos;
            highLine.Y2 = _highLimitPos;

            lowLine.Stroke = Brushes.White;
            highLine.Stroke = Brushes.White;

            lowLine.StrokeThickness = 1;
            highLine.StrokeThickness = 1;

            this.Children.Add(lowLine);
            this.Children.Add(highLine);
            
        }

        //F: Draw the values in graph.
        public void drawValues(Queue<double> _values)
        {
            this.Children.Clear(); //Reset
            drawBasis();     //Canvas basis
            

            //Graph parameters
            double shift = 0;
            // The view reaches half the limit span past each limit, using integer division: low
            // 100 and high 200 give max 250 and min 50, before max is capped at Max and min at 0.
            double max = m_highLimit + ((m_highLimit - m_lowLimit) / 2);
            if(max > m_maxValue)
                max = m_maxValue;
            double min = m_lowLimit - ((m_highLimit - m_lowLimit) / 2);
            if(min < 0)
                min = 0;
            // Equal limits leave no range to divide by, so the view is one unit high instead.
            if(max == min)
                max = min + 1;
            // Units per value step; for the 50 to 250 view, 300 / 200 = 1.5.
            double multiplicator = this.Height / (max - min);
            // Canvas y grows downward, so values are measured up from the bottom: low 100 lands at
            // 300 - 50 * 1.5 = 225 and high 200 at 300 - 150 * 1.5 = 75.
            double lowLimitPos = HEIGHT - (m_lowLimit-min)*multiplicator;
            double highLimitPos = HEIGHT - (m_highLimit-min)*multiplicator;

            //Draw limits
            this.drawLimits(multiplicator, lowLimitPos, highLimitPos);
            this.l = new Polyline();
            this.points = new PointCollection();
            l.Stroke = Brushes.White;
            l.StrokeThickness = 2;

            this.l.MinHeight = 0;
            this.l.MaxHeight = HEIGHT;

            //Add all points to polyline
            for (int i = IGNORED_VALUES; i < _values.Count; i++)
            {
                // Values outside the view are clamped to the top or bottom edge, and y is
                // truncated to whole units.
                double pos = HEIGHT - (_values.ElementAt(i) - min)*multiplicator;
                if(pos > HEIGHT)
                    pos = HEIGHT;
                if (pos < 0)
                    pos = 0;
                // Points run right to left, 2 units apart, from the right edge; 456 values, the
                // most MeasuredValues keeps, give 451 points ending exactly at x = 0.
                points.Add(new Point(this.Width - shift, (int)pos));
                shift += 2;
            }

            this.l.Points = this.points;
            this.Children.Add(l);
            this.points = null;
            this.l = null;

            //Limit space
            Rectangle r = new Rectangle();
            r.Width = WIDTH;
            // In the example the band spans from y 75 down to y 225, so it is 150 units tall.
            r.Height = lowLimitPos - highLimitPos;
            r.Margin = new Thickness(0,highLimitPos,0,0);
            r.Stroke = Brushes.Green;
            r.Fill = Brushes.Green;
            r.Opacity = 0.1;
            this.Children.Add(r);

            // Edge lines are added last so they draw above the band and the value line.
            this.drawLine(0, 0, 0, HEIGHT);
            this.drawLine(WIDTH, WIDTH, 0, HEIGHT);
        }

    }
}
