/*
 * Pairs a connection kind with a speed flag; ToString adds "Fast" or "Slow" only for Cellular, for
 * example "Cellular Slow", and prints any other kind as its bare name.
 */
using Core.Network;

namespace SYDENOR.Common.Network
{
    public struct NetworkConnectionInfo
    {
        public readonly NetworkConnection NetworkConnection;

        public readonly bool IsFast;

        public NetworkConnectionInfo(NetworkConnection networkConnection, bool isFast)
        {
            NetworkConnection = networkConnection;
            IsFast = isFast;
        }

        public override string ToString()
        {
            return NetworkConnection == NetworkConnection.Cellular ? string.Format("{0} {1}", NetworkConnection, IsFast ? "Fast" : "Slow") : NetworkConnection.ToString();
        }
    }
}
