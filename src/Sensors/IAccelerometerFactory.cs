/*
 * Contract that creates an accelerometer asynchronously.
 */
using System.Threading.Tasks;

namespace SYDENOR.Common.Sensors
{
    public interface IAccelerometerFactory
    {
        Task<IAccelerometer> Create();
    }
}
