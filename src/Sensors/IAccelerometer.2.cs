using System;

namespace SYDENOR.Common.Sensors
{
    public interface IAccelerometer : IDisposable
    {
        /// <summary>
        /// Readings arrive through CurrentValueChanged only between Start and Stop.
        /// </summary>
        void Start();
        void Stop();
        event Action<AccelerometerReading> CurrentValueChanged;
    }
}
