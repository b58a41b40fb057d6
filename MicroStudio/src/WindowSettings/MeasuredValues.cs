/*
 * Keeps a rolling window of the latest measured values in arrival order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MicroStudio.WindowSettings
{
    class MeasuredValues
    {
        private const int SIZE = 457;
        
        public void addValue(double _value)
        {
            m_valueQueue.Enqueue(_value);
            // Trimming runs after the enqueue once Count reaches 457, so at most 456 values
            // remain, and the oldest is dropped first.
            if(SIZE <= m_valueQueue.Count)
                m_valueQueue.Dequeue();
        }
        public Queue<double> ValueField
        {
            get { return m_valueQueue; }
        }
        public void deleteAll()
        {
            m_valueQueue.Clear();
        }

        private Queue<double> m_valueQueue = new Queue<double>();
    }
}
