/*
 * Abstract sensor link: subclasses implement connecting, testing, command exchange and
 * disconnecting, and raise TimeoutError through OnTimeoutError.
 */
using System;

namespace LaserSensorCore.Connections
{
    public abstract class Connection
    {
        public abstract bool TestConnection();
        public abstract bool Connect();
        public abstract bool Disconnect();
        public abstract int BytesAvailable{get;}
        public abstract byte[] ExecuteCommand(byte _command, byte[] _data, int _respondSize);


        public event EventHandler TimeoutError;

        protected virtual void OnTimeoutError(EventArgs e)
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list even if a handler unsubscribes in between.
            EventHandler handler = TimeoutError;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
