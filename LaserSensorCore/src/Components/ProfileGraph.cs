/*
 * Stacks two 940x640 graph layers on one canvas: a red live intensity profile and a backdrop with
 * grid, axes, threshold line and legend. Size and MaxValue are forwarded to both layers so their
 * scales match, and each draw method refreshes one layer.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;


namespace LaserSensorCore.Components
{
    public class ProfileGraph : Canvas
    {
        private static int WIDTH = 940;
        private static int HEIGHT = 640;
        private SensorProfileGraph m_mainGraph;
        private SensorProfileGraphBasic m_basicGraph;
        private Canvas m_mainCanvas;

        public ProfileGraph()
        {
            this.Width = WIDTH;
            this.Height = HEIGHT;
            m_mainGraph = new SensorProfileGraph();
            m_basicGraph = new SensorProfileGraphBasic();
            this.Children.Add(m_mainGraph);
            this.Children.Add(m_basicGraph);
        }

        public int Size
        {
            get { return m_mainGraph.Size; }
            // Setting Size on the backdrop layer also replaces its BasicGraph with a zeroed array
            // of that length.
            set { m_mainGraph.Size = value; m_basicGraph.Size = value; }
        }
        public int MaxValue
        {
            get { return m_mainGraph.MaxValue; }
            set { m_mainGraph.MaxValue = value; m_basicGraph.MaxValue = value; }
        }

        public void drawGraphValues(ref byte[] _values)
        {
            // Removing and re-adding the layer moves it to the end of Children, so it is drawn
            // above the other layer.
            this.Children.Remove(m_mainGraph);
            m_mainGraph.drawValues(ref _values);
            this.Children.Add(m_mainGraph);
        }

        public byte[] BasicGraph
        {
            get{ return m_basicGraph.BasicGraph; }
            set { m_basicGraph.BasicGraph = value; }
        }

        public void drawBasicGraphValues()
        {
            this.Children.Remove(m_basicGraph);
            m_basicGraph.drawBasicGraph();
            this.Children.Add(m_basicGraph);
        }
    }
}
