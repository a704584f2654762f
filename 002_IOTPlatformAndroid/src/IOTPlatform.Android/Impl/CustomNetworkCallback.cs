/*
 * Adapts a ConnectivityManager.NetworkCallback into a C# event. Available, losing and lost all
 * raise the same NetworkUnvalidd event, with the affected Network as both sender and event data.
 * Unavailability raises nothing, so subscribers cannot tell from the arguments alone which
 * transition occurred.
 */
using Android.Net;
using System;

namespace IOTPlatform.Droid.Impl
{
    /// <summary>
    /// Event data holding the Network the callback reported; it is read-only after construction.
    /// </summary>
    public class NetworkStateEventArgs : EventArgs
    {
        readonly Network m_net;

        public Network Network
        {
            get
            {
                return m_net;
            }
        }


        public NetworkStateEventArgs(Network net)
        {
            m_net = net;
        }
    }

    public class CustomNetworkCallback : ConnectivityManager.NetworkCallback
    {
        public event EventHandler<NetworkStateEventArgs> NetworkUnvalidd;

        public override void OnAvailable(Network network)
        {
            base.OnAvailable(network);
            // The null-conditional invoke skips raising when nobody has subscribed.
            NetworkUnvalidd?.Invoke(network, new NetworkStateEventArgs(network));
        }

        public override void OnLosing(Network network, int maxMsToLive)
        {
            base.OnLosing(network, maxMsToLive);
            NetworkUnvalidd?.Invoke(network, new NetworkStateEventArgs(network));
        }

        public override void OnLost(Network network)
        {
            base.OnLost(network);
            NetworkUnvalidd?.Invoke(network, new NetworkStateEventArgs(network));
        }

        public override void OnUnavailable()
        {
            // The system supplies no Network here, so no event is raised.
            base.OnUnavailable();
        }
    }
}
