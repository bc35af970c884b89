/*
 * Contract for watching network connectivity. CheckConnection asks for a check. Changed passes the
 * previous and current connection info, and ProxyChanged passes a proxy host and port.
 */
namespace SYDENOR.Common.Network
{
    public interface INetworkConnectionManager
    {
        event NetworkConnectionChangedDelegate Changed;
        event ProxyChangedDelegate ProxyChanged;

        NetworkConnectionInfo LastSucceededConnectionInfo { get; }
        NetworkConnectionInfo ConnectionInfo { get; }

        void CheckConnection();
    }

    public delegate void NetworkConnectionChangedDelegate(NetworkConnectionInfo previous, NetworkConnectionInfo current);
    public delegate void ProxyChangedDelegate(string host, int port);
}
