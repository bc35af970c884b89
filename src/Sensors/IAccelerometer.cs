/*
 * Defines an accelerometer source that is started and stopped and reports X, Y and Z readings
 * through an event.
 */
using System;

namespace SYDENOR.Common.Sensors
{
	public class AccelerometerReading
	{
		public float X;
		public float Y;
		public float Z;
	}
	
	public interface IAccelerometer: IDisposable
	{
		event Action<AccelerometerReading> CurrentValueChanged;

		void Start();

		void Stop();
	}
}
