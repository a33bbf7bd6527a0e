// Stand-in for the phone's accelerometer (Microsoft.Devices.Sensors): there is no sensor here. Start() and
// Stop() succeed, and readings arrive only when a test calls SimulateReading.
using System;
using System.Collections.Generic;

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReadingEventArgs : EventArgs
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public AccelerometerReadingEventArgs(double X, double Y, double Z)
        {
            this.X = X;
            this.Y = Y;
            this.Z = Z;
        }
    }

    public class Accelerometer
    {
        private static List<Accelerometer> _Started = new List<Accelerometer>();

        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public void Start()
        {
            if (!_Started.Contains(this)) _Started.Add(this);
        }

        public void Stop()
        {
            _Started.Remove(this);
        }

        /// <summary>
        /// Delivers a reading to every started accelerometer.
        /// </summary>
        public static void SimulateReading(double X, double Y, double Z)
        {
            foreach (Accelerometer Started in _Started.ToArray())
                if (Started.ReadingChanged != null) Started.ReadingChanged(Started, new AccelerometerReadingEventArgs(X, Y, Z));
        }
    }
}
