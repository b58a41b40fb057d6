/*
 * Builds a chart of two byte profiles, a blue threshold line and a red intensity line, plotted by
 * index on a black canvas that is sized at construction. The constructor fixes the vertical scale
 * from the maximum value and the horizontal step from the point count. drawBasis then lays down a
 * 4 by 4 grid and a small axis glyph labelled INTENSITY and PIXEL. Each drawProfile call clears
 * and rebuilds the same canvas and returns it, so callers receive one object that is reused across
 * calls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MicroStudio.WindowSettings
{
    public class ProfileGenerator
    {
        private Canvas canvas;
        private int m_numPoints;
        private int m_maxValue;

        private Polyline l1;
        private PointCollection points1;
        private Polyline l2;
        private PointCollection points2;

        private double maxMultplicator;
        private double multiplicatorX;
        private double shift;

        public ProfileGenerator(int _maxValue, int _numPoints, int _width, int _height)
        {
            this.canvas = new Canvas();
            this.canvas.Width = _width;
            this.canvas.Height = _height;
            this.canvas.Background = Brushes.Black;
            this.m_maxValue = _maxValue;
            this.m_numPoints = _numPoints;
            // The canvas size is a double, so both divisions are floating point: a 300 high canvas
            // with max 255 scales each unit by about 1.176, and an 800 wide canvas with 400 points
            // steps 2 units per point.
            this.maxMultplicator = this.canvas.Height / this.m_maxValue;
            this.multiplicatorX = this.canvas.Width / this.m_numPoints;

            this.drawBasis();
        }

        private void drawLine(double _X1, double _X2, double _Y1, double _Y2)
        {
            Line line = new Line();
            line.Stroke = Brushes.White;
            line.StrokeThickness = 0.25;
            line.X1 = _X1;
            line.X2 = _X2;
            line.Y1 = _Y1;
            line.Y2 = _Y2;
            this.canvas.Children.Add(line);
        }

        private void labelBasis(int _X1, int _Y1, int _X2, int _Y2)
        {
            Line line = new Line();
            line.X1 = _X1;
            line.Y1 = _Y1;
            line.X2 = _X2;
            line.Y2 = _Y2;
            line.Stroke = Brushes.Gray;
            line.StrokeThickness = 1;
            this.canvas.Children.Add(line);


        }

        private void drawBasis()
        {
            //Draw basis
            int numRowDivisions = 4;
            int numColumnDivisions = 4;

            for (int i = 0; i < numRowDivisions + 1; i++)
            {
                this.drawLine(0, canvas.Width, canvas.Height*1.0 / numRowDivisions * i, canvas.Height * 1.0 / numRowDivisions * i);
            }
            for (int i = 0; i < numColumnDivisions + 1; i++)
            {
                this.drawLine(canvas.Width / numColumnDivisions * i, canvas.Width / numColumnDivisions * i, 0, canvas.Height);
            }

            // Labels
            int px = (int)(canvas.Width / 40);
            int line1posY = (int)(canvas.Height - px);
            int line1posX = px;
            int linex = px / 4;
            int lenghtl = (int)(canvas.Height / 10);

            // The two axes come first, then two strokes meeting at the top of the vertical axis
            // and two at the end of the horizontal axis form the arrowheads.
            labelBasis(line1posX, line1posY, line1posX+lenghtl, line1posY);
            labelBasis(line1posX, line1posY,line1posX , line1posY - lenghtl);
            labelBasis(line1posX - linex, line1posY + linex - lenghtl, line1posX, line1posY - lenghtl);
            labelBasis(line1posX + linex, line1posY + linex - lenghtl, line1posX, line1posY - lenghtl);
            labelBasis(line1posX + lenghtl-linex, line1posY-linex, line1posX + lenghtl, line1posY);
            labelBasis(line1posX + lenghtl - linex, line1posY + linex, line1posX + lenghtl, line1posY);

            Label vert = new Label();
            vert.Content = "INTENSITY";
            vert.FontSize = canvas.Width / 60;
            vert.Margin = new Thickness(line1posX-vert.FontSize, line1posY-lenghtl-line1posX/2, 0,0);
            vert.Foreground = Brushes.Gray;
            // The render transform turns the label about its top-left corner, so its text reads
            // bottom to top beside the vertical axis.
            vert.RenderTransform = new RotateTransform(-90.0);
            Label hor = new Label();
            hor.Content = "PIXEL";
            hor.FontSize = canvas.Width / 60;
            hor.Margin = new Thickness(line1posX+lenghtl + line1posX / 2, line1posY-vert.FontSize, 0, 0);
            hor.Foreground = Brushes.Gray;
            this.canvas.Children.Add(hor);
            this.canvas.Children.Add(vert);
            

        }

        /// <summary>
        /// Legend colours match the polylines in drawProfile: blue for threshold, red for
        /// intensity.
        /// </summary>
        private void drawLabels()
        {
            Label lblThreshold = new Label();
            Label lblProfile = new Label();
            lblThreshold.Content = "Threshold";
            lblProfile.Content = "Intensity Profile";
            lblThreshold.Foreground = Brushes.DodgerBlue;
            lblProfile.Foreground = Brushes.Red;
            double px = canvas.Width / 60;
            lblThreshold.FontSize = px;
            lblProfile.FontSize = px;
            lblThreshold.Margin = new Thickness(px, px * 2, 0, 0);
            lblProfile.Margin = new Thickness(px, px*0.5, 0, 0);
            this.canvas.Children.Add(lblThreshold);
            this.canvas.Children.Add(lblProfile);

        }

        public Canvas drawProfile(byte[] _thrProfile, byte[] _ccdProfile)
        {
            this.canvas.Children.Clear(); //Reset
            this.drawBasis();     //Canvas basis
            this.shift = 0;

            this.l1 = new Polyline();
            this.points1 = new PointCollection();
            l1.Stroke = Brushes.DodgerBlue;
            l1.StrokeThickness = 1;

            this.l2 = new Polyline();
            this.points2 = new PointCollection();
            l2.Stroke = Brushes.Red;
            l2.StrokeThickness = 1;
            

            // The loop length comes from _thrProfile only, so _ccdProfile must hold at least as
            // many bytes; both points of an index share one x.
            for (int i = 0; i < _thrProfile.Length; i++)
            {
                // A byte of 0 sits on the bottom edge and a byte equal to the constructor's
                // maximum on the top edge; larger bytes fall above the canvas.
                this.points1.Add(new Point(this.shift, canvas.Height - _thrProfile[i] * this.maxMultplicator));
                this.points2.Add(new Point(this.shift, canvas.Height - _ccdProfile[i] * this.maxMultplicator));
                this.shift += this.multiplicatorX;
            }

            this.l1.Points = this.points1;
            this.canvas.Children.Add(l1);
            this.l1 = null;
            this.points1 = null;
            this.l2.Points = this.points2;
            this.canvas.Children.Add(l2);
            this.l2 = null;
            this.points2 = null;

            // Edge lines and the legend are added last so they draw above both profiles.
            this.drawLine(0, 0, 0, canvas.Height);
            this.drawLine(canvas.Width, canvas.Width, 0, canvas.Height);
            this.drawLabels();

            return this.canvas;
        }
    }
}
