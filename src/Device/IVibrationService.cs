/*
 * Contract for vibrating the device for a given duration and cancelling it.
 */
using System;

namespace SYDENOR.Common.Device
{
    public interface IVibrationService
    {
        void Vibrate(TimeSpan time);
        void CancelVibration();
    }
}
