/*
 * Collects a stream of integer readings and keeps the latest value plus the running minimum and
 * maximum of every reading. Its queue gets one entry per block of averageSize readings: the
 * block's integer mean when averaging is on, otherwise the block's last reading. Nothing here
 * removes entries from the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MicroStudio.WindowSettings
{
    public class StreamValues
    {
        private Queue<int> m_values;
        private bool m_averageActive;
        private double m_averageSize;
        private int m_counter;
        private List<int> m_avgArray;
        private int m_actualData;
        private int m_minValue;
        private int m_maxValue;

        public StreamValues(bool _avgActive, double _averageSize)
        {
            this.m_averageActive = _avgActive;
            this.m_averageSize = _averageSize;
            this.m_counter = 0;
            this.m_values = new Queue<int>();
            this.m_avgArray = new List<int>();
            // Until the first reading, Min reads Int32.MaxValue and Max reads Int32.MinValue.
            this.m_minValue = Int32.MaxValue;
            this.m_maxValue = Int32.MinValue;
        }

        public void addValue(int _value)
        {
            m_counter++;
            if (m_averageActive)
                m_avgArray.Add(_value);

            this.m_actualData = _value;
            if (_value < this.m_minValue)
                this.m_minValue = _value;
            if (_value > this.m_maxValue)
                this.m_maxValue = _value;

            // The size is truncated to int, so 2.7 closes a block every 2 readings, and a size
            // below 1 makes this modulo divide by zero.
            if (m_counter % (int)m_averageSize == 0)
            {
                if (m_averageActive)
                {
                    //Calculate avg
                    int sum = 0;
                    foreach (int i in m_avgArray)
                        sum += i;

                    // Integer sum and division truncate: readings 3 and 4 enqueue 3.
                    m_values.Enqueue(sum / m_avgArray.Count);
                    m_avgArray.Clear();
                }

                else
                    m_values.Enqueue(_value);
            }
        }

        /// <summary>
        /// Returns the live queue, while getValuesA returns a copy.
        /// </summary>
        public Queue<int> getValues()
        {
            return this.m_values;
        }
        public int[] getValuesA()
        {
            return this.m_values.ToArray();
        }

        public int Count
        {
            get { return m_values.Count; }
        }
        public int ActualData
        {
            get { return m_actualData; }
        }
        public int Min
        {
            get { return m_minValue; }
        }
        public int Max
        {
            get { return m_maxValue; }
        }
    }
}
