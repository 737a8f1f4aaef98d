// Replacement of the Xamarin.Essentials package: connectivity as this machine's network reports it.
using System;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    /// <summary>
    /// How far the network reaches.
    /// </summary>
    public enum NetworkAccess
    {
        None,
        Internet,
    }

    /// <summary>
    /// Tells of the network access after a change.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess networkAccess)
        {
            this.NetworkAccess = networkAccess;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    /// <summary>
    /// The network state of this machine: Internet access while a network interface other than
    /// the loopback is up. A change of the machine's network addresses raises
    /// <see cref="ConnectivityChanged"/>.
    /// </summary>
    public static class Connectivity
    {
        private static readonly object Gate = new object();

        private static EventHandler<ConnectivityChangedEventArgs> connectivityChanged;

        public static NetworkAccess NetworkAccess => NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (Gate)
                {
                    if (connectivityChanged == null)
                    {
                        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                    }

                    connectivityChanged += value;
                }
            }

            remove
            {
                lock (Gate)
                {
                    connectivityChanged -= value;
                    if (connectivityChanged == null)
                    {
                        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                    }
                }
            }
        }

        private static void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            connectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
        }
    }
}
