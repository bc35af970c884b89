/*
 * Satisfies IAccelerometer with Start, Stop and Dispose calls that do nothing, and it raises no
 * readings.
 */
using System;

namespace SYDENOR.Common.Sensors
{
	public class AccelerometerStub: IAccelerometer
	{
		public event Action<AccelerometerReading> CurrentValueChanged;

		public void Start()
		{

		}

		public void Stop()
		{

		}

		public void Dispose()
		{

		}
	}
}
